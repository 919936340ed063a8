/*
 * Gives the syncing preferences view its own UI Automation peer, which reports the class name
 * "SyncingPreferencesView" and a Pane control type to accessibility and test clients.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Automation.Peers;

using JalreRio.Bookshelf.ViewModel;

namespace JalreRio.Bookshelf.View
{
    public class SyncingPreferencesViewAutomationPeer : FrameworkElementAutomationPeer
    {
        public SyncingPreferencesViewAutomationPeer(SyncingPreferencesView control) : base(control)
        {
        }

        protected override string GetClassNameCore()
        {
            return "SyncingPreferencesView";
        }

        protected override AutomationControlType GetAutomationControlTypeCore()
        {
            return AutomationControlType.Pane;
        }

        protected override bool IsContentElementCore()
        {
            return false;
        }

        /// <summary>
        /// Returning false here and in IsContentElementCore keeps the pane out of both the control
        /// and content views of the automation tree.
        /// </summary>
        protected override bool IsControlElementCore()
        {
            return false;
        }
    }
}
