using System;
using System.Globalization;

// Members the application calls on the preference, colour, highlighter and bookshelf wrappers.
namespace JalreRio.Bookshelf.Base
{
	public partial class MViewerPrefs
	{
		/// <summary>
		/// A book's place is kept as "section,item" (its element IDs).
		/// </summary>
		public void SetValue(string inKey, MDashBookmark inValue)
		{
			if (inValue != null && inValue.IsValid())
				SetValue(inKey, inValue.SectionElementID + "," + inValue.ItemElementID);
		}

		/// <summary>
		/// A PDF place is kept as "page,x,y".
		/// </summary>
		public void SetValue(string inKey, MPDFLocation inValue)
		{
			if (inValue != null && !inValue.IsEmpty())
				SetValue(inKey, string.Format(CultureInfo.InvariantCulture, "{0},{1},{2}", inValue.Page, inValue.PositionX, inValue.PositionY));
		}

		private string[] GetParts(string inKey, int inCount)
		{
			string[] parts = (GetStringValue(inKey, null) ?? string.Empty).Split(',');
			return parts.Length == inCount ? parts : null;
		}

		/// <summary>
		/// An empty bookmark (not valid) when none is stored.
		/// </summary>
		public unsafe MDashBookmark GetDashBookmark(string inKey)
		{
			string[] p = GetParts(inKey, 2);
			int section, item;
			if (p == null || !int.TryParse(p[0], out section) || !int.TryParse(p[1], out item))
				return new MDashBookmark(null);
			JalreRioNative.DashBookmark* b = Module1.NewBookmark(section, item);
			try { return new MDashBookmark(b); } finally { NativeHeap.Free(b); }
		}

		/// <summary>
		/// Null when no PDF place is stored.
		/// </summary>
		public MPDFLocation GetPDFBookmark(string inKey)
		{
			string[] p = GetParts(inKey, 3);
			int page;
			float x, y;
			if (p == null || !int.TryParse(p[0], out page) || !float.TryParse(p[1], NumberStyles.Float, CultureInfo.InvariantCulture, out x) || !float.TryParse(p[2], NumberStyles.Float, CultureInfo.InvariantCulture, out y))
				return null;
			MPDFLocation l = MPDFLocation.ForPage(page);
			l.PositionX = x;
			l.PositionY = y;
			return l;
		}
	}

	public sealed partial class MColor
	{
		/// <summary>
		/// Sets a colour the book views draw with; a change tells the PreferencesObserver.
		/// </summary>
		static void SetViewColor(string inKey, MColor inColor) { Module1.SetViewColor(inKey, inColor.R, inColor.G, inColor.B); }

		public static void SetBookTextColor(MColor inColor) { SetViewColor("BookTextColor", inColor); }
		public static void SetBookBackColor(MColor inColor) { SetViewColor("BookBackgroundColor", inColor); }
		public static void SetLinkTextColor(MColor inColor) { SetViewColor("LinkTextColor", inColor); }
		public static void SetFigureBackColor(MColor inColor) { SetViewColor("FigureBackColor", inColor); }
		public static void SetFigureBorderColor(MColor inColor) { SetViewColor("FigureBorderColor", inColor); }
		public static void SetBlockBackColor(MColor inColor) { SetViewColor("BlockBackColor", inColor); }
		public static void SetBlockBorderColor(MColor inColor) { SetViewColor("BlockBorderColor", inColor); }
		public static void SetBoxBackColor(MColor inColor) { SetViewColor("BoxBackColor", inColor); }
		public static void SetBoxBorderColor(MColor inColor) { SetViewColor("BoxBorderColor", inColor); }
	}

	public partial class MMarker
	{
		public System.Drawing.Image GetColorBox(int inWidth, int inHeight, int inLeftMargin, int inTopMargin)
		{
			return MarkerColor.GetColorBox(inWidth, inHeight, inLeftMargin, inTopMargin, HighlightColor, false);
		}
	}

	public partial class MToolTip
	{
		internal unsafe MToolTip(ToolTip_Info* inInfo) { fInfo = new ToolTipInfoHandle(inInfo); }
	}

	public partial class MNavTreeItem
	{
		/// <summary>
		/// The item's tip, for showing within inBounds; UpdateLayout sizes it.
		/// </summary>
		public unsafe MToolTip CreateToolTip(System.Drawing.Rectangle inBounds) { return new MToolTip(Module1.NavToolTip(Node)); }
	}

	public unsafe partial class MBookListManager
	{
		private MSearchTerms fSearchTerms;

		/// <summary>
		/// BookList keeps the books whose title or author holds the title/author terms.
		/// </summary>
		public MSearchTerms SearchTerms
		{
			get { return fSearchTerms; }
			set
			{
				fSearchTerms = value;
				if (fManager.HasRef())
					Module1.SetBookListTerms(BookListManagerRef.op_MemberSelection(fManager), value == null ? null : value.TitleAuthor);
			}
		}
	}
}
