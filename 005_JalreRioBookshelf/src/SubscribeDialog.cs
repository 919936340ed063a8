using System;
using System.Windows.Controls;

using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Windows;

using System.ComponentModel;

using System.Windows.Media.Animation;
using JalreRio.Bookshelf;
using JalreRio.Bookshelf.Base;
using JalreRio.Bookshelf.ViewModel;
using JalreRio.Mvvm;

namespace JalreRio.Bookshelf
{
    /// <summary>
    /// Interaction logic for SubscribeDialog.xaml
    /// </summary>
    public partial class SubscribeDialog : Window
    {

        private PersistState fStateInfo;

        public SubscribeDialog()
        {
            InitializeComponent();

            this.Loaded += new RoutedEventHandler(OnLoaded);
            this.fStateInfo = new PersistState(this, "SubscribeDialog", false);
            // Listen out for event from the view model that dialog wants to close:
            SubscribeViewModel vm = new SubscribeViewModel();
            // Subscribed before DataContext is set so the view model's signal always reaches
            // OnSubscribeDone.
            vm.SubscribeDone += OnSubscribeDone;
            this.DataContext = vm;
        }

        void OnLoaded(object sender, RoutedEventArgs e)
        {
            ViewManager.CheckRenderMode(this);
        }

        /// <summary>
        /// The dialog can signal that it wants to close.
        /// NOTE: ALL close/cancel requests from the dialog should come here. Set the DialogResult
        /// as needed and make one call to close. Do not close the dialog elsewhere, or in more than one place.
        /// </summary>
        void OnSubscribeDone(Object sender, EventArgs e)
        {
        	SubscribeViewModel vm = this.DataContext as SubscribeViewModel;
        	if (vm != null)  {
        		try  {
        			// WPF throws InvalidOperationException when DialogResult is set on a window
        			// not shown with ShowDialog. It is logged, and the window still closes below.
        			this.DialogResult = vm.SubscribeSuccess;
        		}
        		catch (InvalidOperationException ioe)  {
					Trace.WriteLineIf(Constants.TSwitch.TraceError, ioe.ToString() +"\n"+ ioe.StackTrace, Constants.Exceptions);
        		}
        	}
            Close();
        }

        protected override void OnActivated(System.EventArgs e)
        {
           base.OnActivated(e);
           // Focus returns to the text box every time the window is activated, not only on first
           // show.
           this.fTextBox.Focus();
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            // Base runs first so its handlers can cancel. Cleanup happens only when the close
            // really goes ahead.
            base.OnClosing(e);
            if (!e.Cancel)
            {
                SubscribeViewModel vm = this.DataContext as SubscribeViewModel;
                if (vm != null)
                {
                	// Detaching before cancelling means a SubscribeDone raised during cancellation
                	// no longer reaches this window.
                	vm.SubscribeDone -= OnSubscribeDone;
                    if (vm.Busy) {
                        vm.CancelSubscribeCommand.Execute(null);
                    }
                }
            }
        }
    }
}
