using System;

using JalreRio.Mvvm;
using JalreRio.Bookshelf.Base;

namespace JalreRio.Bookshelf.ViewModel
{
	/// <summary>
	/// A figure shown from its markup (a table, say) in its own window.
	/// </summary>
	public class XMLFigureViewModel : ViewModelBase
	{
		public XMLFigureViewModel(MLormeFen inBook, MFigure inFigure)
		{
			fBook = inBook;
			fFigure = inFigure;
		}

		public MLormeFen LormeFen { get { return fBook; } }

		public MFigure Figure { get { return fFigure; } }

		public string Title
		{
			get { return (string.IsNullOrEmpty(fFigure.Title) ? fBook.Title : fFigure.Title) + " - " + Brand.Instance.BrandName; }
		}

		private readonly MLormeFen fBook;
		private readonly MFigure fFigure;
	}
}
