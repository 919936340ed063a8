/*
 * WPF user control whose content comes from its XAML, exposed to UI Automation clients through a
 * custom peer built on ViewAutomationPeer.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using JalreRio.Bookshelf.ViewModel;
using System.Windows.Automation.Peers;

namespace JalreRio.Bookshelf.View
{
    public partial class MyHighlighterView : UserControl
    {
        public MyHighlighterView()
        {
            // Loads the XAML-defined content; without this call the control shows nothing.
            this.InitializeComponent();
        }

        protected override AutomationPeer OnCreateAutomationPeer()
        {
            // Replaces the default UserControl peer whenever WPF asks for this control's
            // automation peer.
            return new MyHighlighterViewAutomationPeer(this);
        }

    }


}

namespace JalreRio.Bookshelf.View
{
    public class MyHighlighterViewAutomationPeer : ViewAutomationPeer
    {
        /// <summary>
        /// Passes the fixed string "MyHighlighterView" to the base peer.
        /// </summary>
        public MyHighlighterViewAutomationPeer(MyHighlighterView view) : base(view, "MyHighlighterView") { }
    }
}
