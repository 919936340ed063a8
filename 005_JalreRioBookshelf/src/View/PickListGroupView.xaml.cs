/*
 * Code-behind for a user control that builds its XAML-defined content when constructed and hands
 * UI Automation a custom peer for itself.
 */
using System.Windows.Automation.Peers;
using System.Windows.Controls;
namespace JalreRio.Bookshelf.View {

    /// <summary>
    /// Code Behind for PickListGroupView.xaml
    /// </summary>
    public partial class PickListGroupView : UserControl {
        public PickListGroupView() {
            InitializeComponent();
        }

        /// <summary>
        /// UI Automation calls this when it needs a peer, so the control is exposed through
        /// PickListGroupViewAutomationPeer rather than the base UserControl's peer.
        /// </summary>
        protected override AutomationPeer OnCreateAutomationPeer() {
            return new PickListGroupViewAutomationPeer(this);
        }
    }
}
