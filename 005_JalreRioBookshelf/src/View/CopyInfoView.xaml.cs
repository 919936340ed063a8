/*
 * Builds a WPF user control from its XAML markup and gives UI automation a dedicated peer, which
 * hands the view and a fixed string to ViewAutomationPeer.
 */
namespace JalreRio.Bookshelf.View
{
    using System.Windows.Automation.Peers;
    using System.Windows.Controls;

    public partial class CopyInfoView : UserControl
    {
        /// <exclude />
        public CopyInfoView()
        {
            InitializeComponent();
        }

        protected override AutomationPeer OnCreateAutomationPeer()
        {
            // WPF calls this when automation asks for the control's peer, so clients get this peer
            // instead of the default one.
            return new CopyInfoViewAutomationPeer(this);
        }
    }
}

namespace JalreRio.Bookshelf.View
{
    public class CopyInfoViewAutomationPeer : ViewAutomationPeer
    {
        public CopyInfoViewAutomationPeer(CopyInfoView view) : base(view, "CopyInfoView") { }
    }
}
