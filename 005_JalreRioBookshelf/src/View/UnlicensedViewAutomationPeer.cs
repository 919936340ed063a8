/*
 * Gives UnlicensedView a UI Automation peer that reports the class name UnlicensedView and the
 * Pane control type.
 */
using System.Windows.Automation.Peers;

namespace JalreRio.Bookshelf.View
{
    public class UnlicensedViewAutomationPeer : FrameworkElementAutomationPeer
    {
        public UnlicensedViewAutomationPeer(UnlicensedView control)
            : base(control)
        {
        }

        protected override string GetClassNameCore()
        {
            return "UnlicensedView";
        }

        protected override AutomationControlType GetAutomationControlTypeCore()
        {
            return  AutomationControlType.Pane ;
        }

        protected override bool IsContentElementCore()
        {
            return false;
        }

        /// <summary>
        /// Returning false here and from IsContentElementCore keeps this element out of both the
        /// control view and the content view of the automation tree.
        /// </summary>
        protected override bool IsControlElementCore()
        {
            return false;
        }
    }
}
