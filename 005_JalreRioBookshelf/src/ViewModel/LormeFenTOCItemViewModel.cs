using System;
using System.Diagnostics;

using JalreRio.Bookshelf.Base;

namespace JalreRio.Bookshelf.ViewModel
{
	/// <summary>
	/// Contents entry of a text book, over one node of the book's navigation tree; children load
	/// on first expansion.
	/// </summary>
	public class LormeFenTOCItemViewModel : TableOfContentsItemViewModel
	{
		public LormeFenTOCItemViewModel(MNavTreeItem inItem, TreeItemViewModel parent) : base(parent)
		{
			AllowDrag = true;
			fItem = inItem;
			fImage = ImageResource.Instance.GetImage(inItem.HasChildren ? NavTreeIcon.ChapterIcon : NavTreeIcon.PageIcon, IconSize.SMALL);
			if (inItem.HasChildren)
				fChildren.Add(TreeItemViewModel.Placeholder);
		}

		public MNavTreeItem Data { get { return fItem; } }

		/// <summary>
		/// Read from the node each time, so it follows the book's outline-number setting.
		/// </summary>
		public override string Title
		{
			get { return fItem.Title ?? string.Empty; }
		}

		public override int Location { get { return fItem.ElementID; } }

		public override void LoadChildren()
		{
			try
			{
				fChildren.Clear();
				foreach (MNavTreeItem child in fItem.Items)
				{
					LormeFenTOCItemViewModel item = new LormeFenTOCItemViewModel(child, this);
					item.ShowPage = ShowPage;
					item.IsExpandedChanged += NotifyIsExpandedChanged;
					fChildren.Add(item);
				}
			}
			catch (Exception e)
			{
				Trace.WriteLine("LoadChildren error: " + e.ToString());
			}
		}

		private readonly MNavTreeItem fItem;
	}
}
