using System;
using System.Windows.Media;
using JalreRio.Mvvm;

namespace JalreRio.Bookshelf.ViewModel
{
	/// <summary>
	/// One choice in a list of options (combo box, radio or check box): the text shown, an optional
	/// image, the value it stands for and whether it is chosen. Sorts by its text.
	/// </summary>
	public class OptionViewModel<T> : ViewModelBase, IComparable<OptionViewModel<T>>
	{
		private readonly string fDisplayName;
		// Held as object so the class loads where WPF imaging is missing.
		private readonly object fImage;
		private readonly T fValue;
		private bool fIsSelected;

		public OptionViewModel(string displayName, T value)
		{
			fDisplayName = displayName ?? String.Empty;
			fValue = value;
		}

		public OptionViewModel(string displayName, ImageSource image, T value)
		{
			fDisplayName = displayName ?? String.Empty;
			fImage = image;
			fValue = value;
		}

		public string DisplayName { get { return fDisplayName; } }

		public ImageSource Image { get { return fImage as ImageSource; } }

		public T GetValue() { return fValue; }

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

		public int CompareTo(OptionViewModel<T> other)
		{
			return other == null ? 1 : String.Compare(fDisplayName, other.fDisplayName, StringComparison.CurrentCulture);
		}

		public override string ToString() { return fDisplayName; }
	}
}
