/*
 * Wraps one annotation for the notes list, reading its highlight and note text from the annotation
 * on each get, and keeps a selection flag that raises a change notice only when the flag changes.
 */
using System;

using JalreRio.Mvvm;
using JalreRio.Bookshelf.Base;

namespace JalreRio.Bookshelf.ViewModel
{
	/// <summary>
	/// One highlight (and its note) in a book's notes list.
	/// </summary>
	public class NoteItemViewModel : ViewModelBase
	{
		public NoteItemViewModel(MAnnotation inAnnotation)
		{
			fAnnotation = inAnnotation;
		}

		public MAnnotation Annotation { get { return fAnnotation; } }

		public string Text { get { return fAnnotation.HighlightText; } }

		public string NoteText { get { return fAnnotation.NoteText; } }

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

		private readonly MAnnotation fAnnotation;
		private bool fIsSelected;
	}
}
