/*
 * Supplies the UI Automation peer for SignInView. It reports the class name "SignInView" and the
 * Pane control type. It answers false to both content-element and control-element, so automation
 * clients do not see the view in the content or control views of the tree.
 */
#region Using Directives
using System.Windows.Automation.Peers;
#endregion Using Directives

namespace JalreRio.Bookshelf.View
{
    public class SignInViewAutomationPeer : FrameworkElementAutomationPeer
    {
        /// <param name="control">The element associated with this automation peer.</param>
        public SignInViewAutomationPeer(SignInView control)
            : base(control)
        {}

        protected override string GetClassNameCore()
        {
            return "SignInView";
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
