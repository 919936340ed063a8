/*
 * Shows the data context's Description as wrapped text and ties the control's own visibility to
 * DRMInEffect.
 */
using System;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Data;

namespace JalreRio.Bookshelf.View
{
	/// <summary>
	/// The book's copy and print rights notice (DRMNotifyViewModel), shown while they apply.
	/// </summary>
	public class DRMNotifyView : UserControl
	{
		public DRMNotifyView()
		{
			TextBlock text = new TextBlock { TextWrapping = TextWrapping.Wrap, Margin = new Thickness(4) };
			text.SetBinding(TextBlock.TextProperty, new Binding("Description"));
			// BooleanToVisibilityConverter turns false into Collapsed, so while no limit applies
			// the notice takes no layout space at all.
			SetBinding(VisibilityProperty, new Binding("DRMInEffect") { Converter = new BooleanToVisibilityConverter() });
			Content = text;
		}

		protected override AutomationPeer OnCreateAutomationPeer()
		{
			return new DRMNotifyViewAutomationPeer(this);
		}
	}
}
