using System;

using JalreRio.Mvvm;
using JalreRio.Bookshelf.Base;

namespace JalreRio.Bookshelf.ViewModel
{
	/// <summary>
	/// One glossary term of a book, by its index in the terms manager.
	/// </summary>
	public class TermItemViewModel : ViewModelBase
	{
		public TermItemViewModel(MTermsManager inMgr, int inIndex)
		{
			fMgr = inMgr;
			fIndex = inIndex;
		}

		/// <summary>
		/// The element id of the term's entry in the book.
		/// </summary>
		public int GetTermID() { return fMgr.GetTermID(fIndex); }

		public string Term { get { return fMgr.GetTerm(fIndex); } }

		public string Definition { get { return fMgr.GetDefinition(fIndex); } }

		public bool IsSelected
		{
			get { return fIsSelected; }
			set
			{
				if (fIsSelected != value)
				{
					fIsSelected = value;
					OnPropertyChanged("IsSelected");
				}
			}
		}

		private readonly MTermsManager fMgr;
		private readonly int fIndex;
		private bool fIsSelected;
	}
}
