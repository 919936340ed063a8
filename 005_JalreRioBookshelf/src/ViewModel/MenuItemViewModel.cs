using System;
using System.Collections.ObjectModel;
using System.Windows.Input;
using System.Windows.Media;
using JalreRio.Mvvm;

namespace JalreRio.Bookshelf.ViewModel
{
	/// <summary>
	/// One entry of a context menu built by a view model: a separator (no text), a submenu header
	/// (text and Items) or a command with optional icon and check mark.
	/// </summary>
	public class MenuItemViewModel : ViewModelBase
	{
		private readonly string fText;
		private readonly ICommand fCommand;
		// Held as object so the class loads where WPF imaging is missing.
		private readonly object fIcon;
		private bool fIsChecked;
		private ReadOnlyCollection<MenuItemViewModel> fItems;

		public MenuItemViewModel() { }

		public MenuItemViewModel(string text) { fText = text; }

		public MenuItemViewModel(string text, ICommand command)
		{
			fText = text;
			fCommand = command;
		}

		public MenuItemViewModel(string text, ICommand command, ImageSource icon)
		{
			fText = text;
			fCommand = command;
			fIcon = icon;
		}

		public string Text { get { return fText; } }

		public ICommand Command { get { return fCommand; } }

		public ImageSource Icon { get { return fIcon as ImageSource; } }

		public bool IsSeparator { get { return fText == null; } }

		public bool IsChecked
		{
			get { return fIsChecked; }
			set
			{
				if (fIsChecked != value)
				{
					fIsChecked = value;
					OnPropertyChanged("IsChecked");
				}
			}
		}

		public ReadOnlyCollection<MenuItemViewModel> Items
		{
			get { return fItems; }
			set
			{
				fItems = value;
				OnPropertyChanged("Items");
			}
		}
	}
}
