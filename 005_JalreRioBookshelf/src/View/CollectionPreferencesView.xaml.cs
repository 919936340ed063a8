/*
 * WPF user-control code-behind that builds its XAML content when constructed and gives UI
 * automation clients its own automation peer.
 */
namespace JalreRio.Bookshelf.View
{
    using System.Diagnostics.CodeAnalysis;
    using System.Windows.Automation.Peers;
    using System.Windows.Controls;

    public partial class CollectionPreferencesView : UserControl
    {
        public CollectionPreferencesView()
        {
            // Loads the XAML-declared elements; named elements are null until this call runs.
            InitializeComponent();
        }

        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return new CollectionPreferencesViewAutomationPeer(this);
        }

    }
}
