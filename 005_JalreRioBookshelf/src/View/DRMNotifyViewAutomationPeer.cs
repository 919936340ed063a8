/*
 * Supplies the UI Automation peer for DRMNotifyView: it reports the class name "DRMNotifyView" and
 * the Pane control type, and answers false to both content-element and control-element, so the
 * view is left out of the content and control views of the automation tree.
 */
#region Using Directives
using System.Windows;
using System.Windows.Automation.Peers;
#endregion

namespace JalreRio.Bookshelf.View
{
    public class DRMNotifyViewAutomationPeer : FrameworkElementAutomationPeer
    {
        public DRMNotifyViewAutomationPeer(DRMNotifyView control)
            : base(control)
        {
        }

        protected override string GetClassNameCore()
        {
            return "DRMNotifyView";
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
