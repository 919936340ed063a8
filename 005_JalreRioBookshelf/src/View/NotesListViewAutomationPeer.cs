/*
 * An automation peer for NotesListView that reports the class name "NotesListView" and the Pane
 * control type to UI Automation clients.
 */
using System.Windows.Controls;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;

namespace JalreRio.Bookshelf.View
{
	public class NotesListViewAutomationPeer : FrameworkElementAutomationPeer
	{
		public NotesListViewAutomationPeer(NotesListView control) : base(control)
		{
			
		}

		protected override string GetClassNameCore()
		{
			return "NotesListView";
		}

		protected override AutomationControlType GetAutomationControlTypeCore()
		{
			return AutomationControlType.Pane;
		}

		/// <summary>
		/// Returning false here and in IsControlElementCore keeps this peer out of the content and
		/// control views, so clients see it only in the raw tree.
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
