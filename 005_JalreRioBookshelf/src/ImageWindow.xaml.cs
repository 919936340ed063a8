/*
 * Shows one image in its own window, backed by an ImageContentViewModel built either from a book
 * and figure or from a source string flagged as a URL or not. The command and menu handlers fetch
 * that view model from DataContext and do nothing when it is absent. The keyboard handler maps the
 * minus and plus keys to its zoom commands. The window registers with FullScreen after
 * initialization, unregisters only when a close is not cancelled, and drops its DataContext once
 * closed.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using JalreRio.Bookshelf.Base;
using JalreRio.Bookshelf.View;
using JalreRio.Bookshelf.ViewModel;
using JalreRio.Controls;

namespace JalreRio.Bookshelf
{
	/// <summary>
	/// Interaction logic for ImageWindow.xaml
	/// </summary>
	public partial class ImageWindow : ContentWindow
	{
		PersistState				fStateInfo;

		/// <summary>
		/// Shared setup for both public constructors, which chain here before setting DataContext.
		/// </summary>
		protected ImageWindow()
		{
			InitializeComponent();
			Loaded += OnLoaded;
			fStateInfo = new PersistState(this, "ImageWindow");
		}

		public ImageWindow(MLormeFen inBook, MFigure inFigure) : this()
		{
			this.DataContext = new ImageContentViewModel(inBook, inFigure);
		}

		public ImageWindow(string src, bool isURL) : this()
		{
			this.DataContext = new ImageContentViewModel(src, isURL);
		}

		void OnLoaded( object sender, RoutedEventArgs e )
		{
			ViewManager.CheckRenderMode(this);
		}

        void OnRecentSubmenuOpening(object sender, RoutedEventArgs e)
        {
            ViewManager.PopulateRecentMenu(e.Source as MenuItem);
            e.Handled = true;
        }

        #region Command Handlers
        /// <summary>
        /// Copy is enabled only when the data context is an ImageContentViewModel whose Image is
        /// non-null.
        /// </summary>
        private
        void CopyCanExecute( object sender, CanExecuteRoutedEventArgs e )
        {
            bool bEnable = false;

            ImageContentViewModel dc = this.DataContext as ImageContentViewModel;
            if ( dc != null )
            {
                bEnable = (dc.Image != null);
            }

            e.CanExecute = bEnable;
        }

		private
		void ApplicationCommandsCopy( object sender, ExecutedRoutedEventArgs e )
		{
			ImageContentViewModel dataContext = this.DataContext as ImageContentViewModel;
			if ( dataContext != null )
			{
				dataContext.CopyImageToClipboard();
			}
		}

		private
		void ViewToolbarExecute( object sender, ExecutedRoutedEventArgs e )
		{
			ImageContentViewModel dataContext = this.DataContext as ImageContentViewModel;
			if ( dataContext != null )
			{
				dataContext.ShowToolbar = !dataContext.ShowToolbar;
			}
		}
        #endregion

        #region Window UI
		private
		void OnWindowSubmenuOpened( object sender, RoutedEventArgs e )
		{
			MenuItem parent = e.Source as MenuItem;
			ViewManager.PopulateWindowMenu(parent);
			e.Handled = true;
		}

		private
		void ShowBookshelfExecute( object sender, ExecutedRoutedEventArgs e )
		{
			ViewManager.ShowBookshelf();
			e.Handled = true;
		}

		private
		void ShowQuickLookupExecute( object sender, ExecutedRoutedEventArgs e )
		{
			ViewManager.ShowQuickLookup();
			e.Handled = true;
		}
        #endregion

		protected override void OnInitialized( EventArgs e )
		{
			base.OnInitialized( e );
			FullScreen.Instance.StartMonitor( this );
		}

		/// <summary>
		/// StopMonitor runs only if no handler cancelled the close, because a cancelled close
		/// leaves the window open and still monitored.
		/// </summary>
		protected override void OnClosing( System.ComponentModel.CancelEventArgs e )
		{
			base.OnClosing( e );
			if ( ! e.Cancel )
				FullScreen.Instance.StopMonitor( this );
		}

		protected override void OnClosed( EventArgs e )
		{
			base.OnClosed(e);
			// Clearing DataContext drops the window's reference to the view model and its image
			// before the forced collection.
			DataContext = null;
			GC.Collect();
		}

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            base.OnPreviewKeyDown(e);

            ImageContentViewModel ivm = DataContext as ImageContentViewModel;
            if (ivm == null)
                return;

            // Minus on the main keyboard or the numpad zooms out.
            if (e.Key == Key.OemMinus || e.Key == Key.Subtract)
            {
                ivm.ZoomOutCommand.Execute(null);
                e.Handled = true;
            }
            else if ((e.Key == Key.OemPlus && e.KeyboardDevice.Modifiers == ModifierKeys.Shift ) || e.Key == Key.Add)
            {
                // Shift with OemPlus, or numpad Add, zooms in; this test must come before the
                // plain OemPlus branch below, which would otherwise also catch the shifted key.
                ivm.ZoomInCommand.Execute(null);
                e.Handled = true;
            }
            else if (e.Key == Key.OemPlus)
            {
                // OemPlus with any modifier state other than exactly Shift resets the image to
                // actual size.
                ivm.ZoomActualCommand.Execute(null);
                e.Handled = true;
            }
        }

 	}
}
