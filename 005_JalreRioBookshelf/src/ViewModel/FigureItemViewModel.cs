using System;

using JalreRio.Mvvm;
using JalreRio.Bookshelf.Base;

namespace JalreRio.Bookshelf.ViewModel
{
	/// <summary>
	/// One figure (image, table, movie) of a book's figures list, by its index in the figure
	/// manager. The figure is made on first use and released with ReleaseFigure.
	/// </summary>
	public class FigureItemViewModel : ViewModelBase
	{
		public FigureItemViewModel(MFigureManager inMgr, int inIndex, MSearchTerms inTerms)
		{
			fMgr = inMgr;
			fIndex = inIndex;
			fTerms = inTerms;
		}

		public int ItemIndex { get { return fIndex; } }

		public MSearchTerms SearchTerms { get { return fTerms; } }

		public string Title
		{
			get
			{
				MFigure fig = Figure;
				return fig == null ? string.Empty : fig.Title;
			}
		}

		public MFigure Figure
		{
			get
			{
				if (fFigure == null)
					fFigure = fMgr.MakeFigure((uint)fIndex);
				return fFigure;
			}
		}

		public void ReleaseFigure()
		{
			if (fFigure != null)
			{
				fFigure.Dispose();
				fFigure = null;
			}
		}

		private readonly MFigureManager fMgr;
		private readonly int fIndex;
		private readonly MSearchTerms fTerms;
		private MFigure fFigure;
	}
}
