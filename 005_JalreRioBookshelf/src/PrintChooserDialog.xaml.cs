/*
 * A WPF dialog in which the user picks a page range to print. The public constructor works out the
 * printable page size in printer pixels from the current printer and page settings, passes it to
 * the MPrintRangeChooser, sets that chooser's default range and wraps it in a
 * PrintChooserViewModel as DataContext. It also routes text validation from the from-page and
 * to-page controls to that view model. Closing detaches those handlers and sets fClosed, which
 * stops OnContinueClick from acting again.
 */
using System;
using System.Windows;
using System.ComponentModel;

using JalreRio.Controls;
using JalreRio.Bookshelf.ViewModel;
using JalreRio.Bookshelf.Base;
using System.Drawing.Printing;
using System.Windows.Controls;

namespace JalreRio.Bookshelf
{
	/// <summary>
	/// Interaction logic for PrintChooserDialog.xaml
	/// </summary>
	public partial class PrintChooserDialog : Window
	{


		#region Protected Constructors ---------------------------------------


		/// <summary>
		/// Initializes a new instance of the PrintChooserDialog class
		/// </summary>
		protected PrintChooserDialog()
		{
			InitializeComponent();

            Loaded += OnLoaded;

			fStateInfo = new PersistState (this, "PrintChooserDialog");

            fClosed = false;
		}


        // Method called to handle the Window's Loaded event
        void OnLoaded(Object sender, RoutedEventArgs e)
        {
            ViewManager.CheckRenderMode(this);
        }

		
		protected override void OnClosing (CancelEventArgs e)
		{
			base.OnClosing (e);
            // Handlers are detached only when the close goes ahead, so a cancelled close leaves
            // page validation working.
            if (!e.Cancel)
            {

                fToPageUD.TextValidation -= OnToPageTextValidation;
                fFromPageUD.TextValidation -= OnFromPageTextValidation;

                fClosed = true;
            }
		}

		#endregion
		#region Public Constructors -------------------------------------------

		/// <summary>
		/// Initializes a new instance of the PrintChooserDialog class
		/// </summary>
		public PrintChooserDialog (MPrintRangeChooser prc) : this()
		{
			SetupPageRect (prc);

			// This runs after SetupPageRect, so the chooser already holds the page size when its
			// default range is set.
			prc.SetDefaultRange();  
			
			DataContext = new PrintChooserViewModel (prc);

            fToPageUD.TextValidation += OnToPageTextValidation;
            fFromPageUD.TextValidation += OnFromPageTextValidation;
		}

        void OnToPageTextValidation(object sender, TextValidationEventArgs e)
        {
            PrintChooserViewModel vm = DataContext as PrintChooserViewModel;
            if (vm != null)
            {
                // HasError takes the view model's answer as is; if DataContext is not a
                // PrintChooserViewModel, HasError is left unchanged.
                e.HasError = vm.ValidateToPage(e.Value);
            }
        }

        void OnFromPageTextValidation(object sender, TextValidationEventArgs e)
        {
            PrintChooserViewModel vm = DataContext as PrintChooserViewModel;
            if (vm != null)
            {
                e.HasError = vm.ValidateFromPage(e.Value);
            }
        }



        #endregion

	    void SetupPageRect(MPrintRangeChooser prc)
	    {
	        var ps = PrintManager.PrintDoc.PrinterSettings;
	        var pageSettings = PrintManager.PageSetupDlg.PageSettings;

	        // The measurement graphics supplies the printer's dots per inch for the page settings
	        // chosen in the page setup dialog.
	        var graphics = ps.CreateMeasurementGraphics(pageSettings);

	        // Margins and Bounds are in hundredths of an inch, so DPI/100 gives device pixels per
	        // unit: at 600 DPI a one-inch margin of 100 becomes 100*6 = 600 pixels.
	        var dpiX = graphics.DpiX/100d;
	        var dpiY = graphics.DpiY/100d;
	        var margins = pageSettings.Margins;

	        var left = (int) Math.Round(margins.Left*dpiX);
	        var top = (int) Math.Round(margins.Top*dpiY);
	        var right = (int) Math.Round(margins.Right*dpiX);
	        var bottom = (int) Math.Round(margins.Bottom*dpiY);

	        var width = (int) Math.Round(pageSettings.Bounds.Width*dpiX);
	        var height = (int) Math.Round(pageSettings.Bounds.Height*dpiY);

	        prc.SetPageRect(width, height, left, top, right, bottom);
	    }

        private void OnContinueClick(object sender, RoutedEventArgs e)
        {
            // fClosed is set in OnClosing, so a second Continue after the first has closed the
            // window neither sets DialogResult nor calls Close again.
            if (IsLoaded && IsVisible && !fClosed)          // protect from Enter key getting through twice
            {
	            DialogResult = true;
	            Close();
            }
        }

        private bool fClosed;

        #region Private Data --------------------------------------------------
		private PersistState			fStateInfo;





		#endregion








	}
}
