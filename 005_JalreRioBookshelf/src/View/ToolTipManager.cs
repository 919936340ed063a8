using System;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace JalreRio.Bookshelf.View
{
	/// <summary>
	/// Shows the tooltip a book host asks for (a link target, a note) at the mouse; empty text
	/// hides it.
	/// </summary>
	public class ToolTipManager
	{
		public ToolTipManager()
		{
			fTip = new ToolTip();
			fTip.Placement = PlacementMode.Mouse;
		}

		public string Text
		{
			get { return fTip.Content as string ?? string.Empty; }
			set
			{
				if (string.IsNullOrEmpty(value))
				{
					Hide();
					return;
				}
				fTip.Content = value;
				fTip.IsOpen = true;
			}
		}

		public void Hide()
		{
			fTip.IsOpen = false;
			fTip.Content = null;
		}

		private readonly ToolTip fTip;
	}
}
