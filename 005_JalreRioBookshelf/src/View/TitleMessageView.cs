/*
 * A plain user control whose only custom behaviour is providing its own automation peer for
 * accessibility and UI automation clients.
 */
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;

namespace JalreRio.Bookshelf.View
{
    public partial class TitleMessageView : UserControl
    {
        public TitleMessageView()
        {
            InitializeComponent();
        }

        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return new TitleMessageViewAutomationPeer(this);
        }
    }
}
