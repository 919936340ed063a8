/*
 * Shows copy text in an embedded browser, either the view model's default HTML when no custom file
 * is set or the custom file loaded as a URI. The browser itself may only navigate to that custom
 * file, to about:blank or without a URI. Any other link is cancelled there and its address handed
 * to the application's Navigate method.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Automation.Peers;
using JalreRio.Bookshelf.ViewModel;

using System.Windows.Navigation;

namespace JalreRio.Bookshelf.View
{
    public partial class CopyContentView : UserControl
    {
        public CopyContentView()
        {
            InitializeComponent();
            this.DataContextChanged += new DependencyPropertyChangedEventHandler(OnDataContextChanged);
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            CopyContentViewModel vm = this.DataContext as CopyContentViewModel;
            if(vm == null)
            {
                return;
            }

            // An empty CustomTextFile selects the built-in HTML; any other value goes to the Uri
            // constructor, so it must parse as an absolute URI.
            if (vm.CustomTextFile.Equals(string.Empty))
            {
                fBrowser.NavigateToString(vm.DefaultHTML);
            }
            else
            {
                fBrowser.Navigate(new Uri(vm.CustomTextFile));
            }
        }

        private void OnBrowserNavigate(object sender, NavigatingCancelEventArgs e)
        {
            // Without a view model there is no custom file to compare against, so every navigation
            // is cancelled.
            CopyContentViewModel vm = this.DataContext as CopyContentViewModel;
            if (vm == null)
            {
                e.Cancel = true;
                return;
            }

            // Here cancel being true means the browser may carry on; false marks a link to be
            // redirected.
            bool cancel = false;
            if (e.Uri == null)
            {
                cancel = true;
            }
            else if (e.Uri.AbsoluteUri.Equals(vm.CustomTextFile))
            {
                cancel = true;
            }
            else if (e.Uri.AbsoluteUri.Equals("about:blank"))
            {
                cancel = true;
            }

            if (cancel == false)
            {
                // The browser stays on its page and the link, such as a clicked web link in the
                // copy text, opens through the application instead.
                e.Cancel = true;
                ((App)Application.Current).Navigate(e.Uri.ToString());
            }
        }


#region AutomationPeerOverriding
        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return new CopyContentViewAutomationPeer(this);
        }
#endregion AutomationPeerOverriding
    }

    /// <summary>
    /// Exposes the view as an automation pane outside the control and content views.
    /// </summary>
    public class CopyContentViewAutomationPeer : FrameworkElementAutomationPeer
    {
        public CopyContentViewAutomationPeer(CopyContentView control)
            : base(control)
        {
            //no-op
        }

        protected override string GetClassNameCore()
        {
            return "CopyContentView";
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
