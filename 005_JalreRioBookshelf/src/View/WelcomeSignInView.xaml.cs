/*
 * Hosts the welcome sign-in view and connects it to a SignInViewModel supplied as its data
 * context. When the data context becomes a SignInViewModel, the view listens for its SignInDone
 * event, and a successful sign-in then asks the App to update the license. Focus moves to the
 * nested sign-in view's text box once the control is loaded. A companion automation peer exposes
 * the view as a Pane with the class name "WelcomeSignInView".
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Automation.Peers;

using JalreRio.Bookshelf.ViewModel;

namespace JalreRio.Bookshelf.View
{
    public partial class WelcomeSignInView : UserControl
    {
        public WelcomeSignInView()
        {
            this.InitializeComponent();
            
            // Both handlers are wired in the constructor, so they are in place before the data
            // context is assigned or the control is loaded.
            this.DataContextChanged += this.OnDataContextChanged;
            this.Loaded += this.OnViewLoaded;
        }

        private void OnViewLoaded(object sender, RoutedEventArgs e)
        {
            fSignInView.SetFocusedTextbox();
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            SignInViewModel viewModel = this.DataContext as SignInViewModel;
            
            if (viewModel != null)
            {
                viewModel.SignInDone += this.OnSignInDone;
            }
        }

        private void OnSignInDone(object sender, EventArgs e)
        {
            SignInViewModel viewModel = this.DataContext as SignInViewModel;
            
            if (viewModel != null)
            {
                // Comparing with true means only a confirmed success updates the license; any
                // other value of SignInSuccess leaves it untouched.
                if (viewModel.SignInSuccess == true)
                {
                    ((App)App.Current).UpdateLicense(true);
                }
            }
        }

        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return new WelcomeSignInViewAutomationPeer(this);
        }
    }
    
    public class WelcomeSignInViewAutomationPeer : FrameworkElementAutomationPeer
    {
        public WelcomeSignInViewAutomationPeer(WelcomeSignInView control) : base(control)
        {
        }
        
        protected override string GetClassNameCore()
        {
            return "WelcomeSignInView";
        }

        protected override AutomationControlType GetAutomationControlTypeCore()
        {
            return AutomationControlType.Pane;
        }

        protected override bool IsContentElementCore()
        {
            return false;
        }

        protected override bool IsControlElementCore()
        {
            return false;
        }
    }
}
