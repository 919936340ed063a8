/*
 * Runs the sign-in flow in a window around a SignInViewModel supplied as its data context. Once
 * the view model raises SignInDone, the window takes SignInSuccess as its dialog result and
 * closes. Closing also detaches that handler and cancels a sign-in that is still busy.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Diagnostics;

using JalreRio.Bookshelf.Base;
using JalreRio.Bookshelf.ViewModel;

namespace JalreRio.Bookshelf
{
    public partial class SignInDialog : Window
    {
        private PersistState fStateInfo;
    
        public SignInDialog()
        {
            this.InitializeComponent();

            this.Loaded += this.OnLoaded;
    
            fStateInfo = new PersistState(this, "SignInDialog", false);
            this.DataContextChanged += this.OnDataContextChanged;
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            SignInViewModel viewModel = this.DataContext as SignInViewModel;
            
            if (viewModel != null)
            {
                viewModel.SignInDone += this.OnSignInDone;
            }
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            ViewManager.CheckRenderMode(this);
        }

        private void OnSignInDone(object sender, EventArgs e)
        {
            SignInViewModel viewModel = this.DataContext as SignInViewModel;
            
            if (viewModel != null)
            {
                try
                {
                    // Setting DialogResult throws InvalidOperationException unless the window was
                    // opened with ShowDialog; the error is traced and the window is still closed
                    // below.
                    this.DialogResult = viewModel.SignInSuccess;
                }
                catch (System.InvalidOperationException err)
                {
                    Trace.WriteLineIf(Constants.TSwitch.TraceError, err.ToString() + "\n" + err.StackTrace, Constants.Exceptions);
                }
            }

            this.Close();
        }
        
        protected override void OnActivated(EventArgs e)
        {
            base.OnActivated(e);
            // Runs on every activation, so returning to the window puts focus back in the sign-in
            // text box.
            fSignInView.SetFocusedTextbox();
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            base.OnClosing(e);

            if (! e.Cancel)
            {
                SignInViewModel viewModel = this.DataContext as SignInViewModel;
                
                if (viewModel != null)
                {
                    viewModel.SignInDone -= this.OnSignInDone;

                    if (viewModel.IsBusy)
                    {
                        // A close that happens before SignInDone arrives reaches this point while
                        // IsBusy is still true.
                        viewModel.CancelSignInCommand.Execute(null);
                    }
                }
            }
        }
    }
}
