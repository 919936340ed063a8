using System.Windows;
using System.Windows.Automation.Peers;

namespace JalreRio.Bookshelf.View
{
	/// <summary>
	/// Peer of a bookshelf view or control: reports a fixed class name and control type, and by
	/// default a pane that is in neither the content nor the control view, so clients reach its
	/// children.
	/// </summary>
	public class ViewAutomationPeer : FrameworkElementAutomationPeer
	{
		private readonly string fClassName;
		private readonly AutomationControlType fType;
		private readonly bool fIsElement;

		public ViewAutomationPeer(FrameworkElement owner, string className, AutomationControlType type = AutomationControlType.Pane, bool isElement = false)
			: base(owner)
		{
			fClassName = className;
			fType = type;
			fIsElement = isElement;
		}

		protected override string GetClassNameCore() { return fClassName; }
		protected override AutomationControlType GetAutomationControlTypeCore() { return fType; }
		protected override bool IsContentElementCore() { return fIsElement; }
		protected override bool IsControlElementCore() { return fIsElement; }
	}

	public class CollectionPreferencesViewAutomationPeer : ViewAutomationPeer
	{
		public CollectionPreferencesViewAutomationPeer(CollectionPreferencesView view) : base(view, "CollectionPreferencesView") { }
	}

	public class ColorPreferencesViewAutomationPeer : ViewAutomationPeer
	{
		public ColorPreferencesViewAutomationPeer(ColorPreferencesView view) : base(view, "ColorPreferencesView") { }
	}

	public class PickListGroupViewAutomationPeer : ViewAutomationPeer
	{
		public PickListGroupViewAutomationPeer(PickListGroupView view) : base(view, "PickListGroupView", AutomationControlType.Group, true) { }
	}
}

