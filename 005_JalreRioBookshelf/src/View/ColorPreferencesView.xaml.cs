/*
 * Hosts the color preferences user control: the constructor loads its markup, and UI automation
 * clients get a custom automation peer for it.
 */
namespace JalreRio.Bookshelf.View
{
    public partial class ColorPreferencesView : System.Windows.Controls.UserControl
    {
        public ColorPreferencesView()
        {
            this.InitializeComponent();
        }

        protected override System.Windows.Automation.Peers.AutomationPeer OnCreateAutomationPeer()
        {
            return new ColorPreferencesViewAutomationPeer( this );
        }
    }
}
