/*
 * Exposes BookContentView to UI Automation as a pane reported under the class name
 * BookContentView.
 */
namespace JalreRio.Bookshelf.View
{
	using System.Windows;
	using System.Windows.Automation.Peers;

	public class BookContentViewAutomationPeer
		: FrameworkElementAutomationPeer
	{
		public BookContentViewAutomationPeer(BookContentView control)
			: base(control)
		{
			// no-op
		}

		protected override string GetClassNameCore()
		{
			return "BookContentView";
		}

		protected override AutomationControlType GetAutomationControlTypeCore()
		{
			return AutomationControlType.Pane;
		}

		/// <summary>
		/// Together with IsControlElementCore returning false, this keeps the peer out of both the
		/// content and control views, leaving it only in the raw view.
		/// </summary>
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
