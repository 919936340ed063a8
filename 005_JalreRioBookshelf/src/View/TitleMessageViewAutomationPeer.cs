/*
 * Describes the title message view to UI Automation as a pane named "TitleMessageView". It is
 * neither a content nor a control element, so it shows only in the raw automation tree.
 */
using System.Windows.Automation.Peers;

using JalreRio.Bookshelf.View;

namespace JalreRio.Bookshelf.View {
	public class TitleMessageViewAutomationPeer : FrameworkElementAutomationPeer {
		public TitleMessageViewAutomationPeer(TitleMessageView control) : base(control) {
			}

		protected override string GetClassNameCore() {
			return( "TitleMessageView");
			}

		protected override AutomationControlType GetAutomationControlTypeCore() {
			return( AutomationControlType.Pane);
			}

		protected override bool IsContentElementCore() {
			return( false);
			}

		protected override bool IsControlElementCore() {
			return( false);
			}
		}
	}
