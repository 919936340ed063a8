using System;
using System.ComponentModel;
using System.Windows.Media;

using JalreRio.Mvvm;
using JalreRio.Bookshelf.Base;

namespace JalreRio.Bookshelf.ViewModel
{
	/// <summary>
	/// Base of the lists in a book's navigation pane (contents, terms, figures, notes): each is a
	/// tab with a title, an icon and a status line, and follows the book's search terms.
	/// </summary>
	public class BookDataViewModel : ViewModelBase
	{
		public BookDataViewModel()
		{
			fSearchTerms = new MSearchTerms();
		}

		public virtual string Title { get { return string.Empty; } }

		public virtual string ISBN { get { return string.Empty; } }

		public virtual ImageSource Icon { get { return null; } }

		public virtual string Status { get { return string.Empty; } }

		/// <summary>
		/// Never null; setting new terms re-applies them to the list.
		/// </summary>
		public MSearchTerms SearchTerms
		{
			get { return fSearchTerms; }
			set
			{
				fSearchTerms = value ?? new MSearchTerms();
				NotifyPropertyChanged(sfSearchTermsChangedEventArgs);
				ApplySearchTerms();
			}
		}

		protected virtual void ApplySearchTerms() { }

		private MSearchTerms fSearchTerms;
		private static readonly PropertyChangedEventArgs sfSearchTermsChangedEventArgs = ObservableHelper.CreateArgs<BookDataViewModel>(x => x.SearchTerms);
	}
}
