/*
 * Shared base for content windows. Book data is read through the DataContext when it is a
 * BookViewModel. Navigation methods are empty virtuals for subclasses to fill in. The protected
 * handlers are shared command handlers the windows' XAML binds. Those handlers pass work on to
 * ViewManager, FullScreen or the App.
 */
using System;
using System.Windows;
using System.Windows.Input;
using JalreRio.Bookshelf.Base;
using JalreRio.Bookshelf.ViewModel;

namespace JalreRio.Bookshelf.View
{
	/// <summary>
	/// Base of the windows that show content. A primary window shows a book: its URL, ISBN and
	/// book come from its BookViewModel DataContext. Also holds the command handlers every
	/// content window binds in its XAML.
	/// </summary>
	public class ContentWindow : Window
	{
		/// <summary>
		/// False here; a subclass that shows a book returns true.
		/// </summary>
		public virtual bool IsPrimary
		{
			get { return false; }
		}

		/// <summary>
		/// Null when the DataContext is not a BookViewModel. URL, ISBN, LormeFen and PictureBook
		/// then return null, and setting SearchTerms does nothing.
		/// </summary>
		BookViewModel Book
		{
			get { return DataContext as BookViewModel; }
		}

		public string URL
		{
			get { return (Book != null) ? Book.URL : null; }
		}

		public string ISBN
		{
			get { return (Book != null) ? Book.ISBN : null; }
		}

		public MLormeFen LormeFen
		{
			get { return (Book != null) ? Book.LormeFen : null; }
		}

		public MVBKPictureBook PictureBook
		{
			get { return (Book != null) ? Book.PictureBook : null; }
		}

		public MSearchTerms SearchTerms
		{
			set { if (Book != null) Book.SearchTerms = value; }
		}

		/// <summary>
		/// These do nothing in the base; only overrides navigate.
		/// </summary>
		public virtual void GoToElement(int inID) { }
		public virtual void GoToAnnotation(MAnnotation a) { }
		public virtual void GoToPage(string inPage) { }
		public virtual void GoToID(string inID) { }
		public virtual void ShowFigure(MFigure inFigure) { }
		public virtual void ShowVSTILink(MVSTILink inLink) { }

		#region Shared command handlers

		/// <summary>
		/// CanExecute handler for commands that are always enabled.
		/// </summary>
		protected void AlwaysCanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = true;
		}

		protected void ApplicationCommandsClose(object sender, ExecutedRoutedEventArgs e)
		{
			Close();
		}

		/// <summary>
		/// Exits through App.ExitApplication(false), the same call AppWindow makes when the main
		/// window closes last.
		/// </summary>
		protected void ExitCommandExecute(object sender, ExecutedRoutedEventArgs e)
		{
			((App)Application.Current).ExitApplication(false);
		}

		protected void ShowPreferencesCommandExecute(object sender, ExecutedRoutedEventArgs e)
		{
			ViewManager.ShowPreferences();
		}

		protected void ToggleFullScreenExecute(object sender, ExecutedRoutedEventArgs e)
		{
			// Passing this window keeps it in front after every monitored window switches mode.
			FullScreen.Instance.Toggle(this);
		}

		protected void ApplicationCommandsHelp(object sender, ExecutedRoutedEventArgs e)
		{
			// An empty topic is passed to ShowHelp.
			ViewManager.ShowHelp(String.Empty, false);
		}

		protected void AboutCommandExecute(object sender, ExecutedRoutedEventArgs e)
		{
			ViewManager.ShowAboutDialog();
		}

		#endregion
	}
}
