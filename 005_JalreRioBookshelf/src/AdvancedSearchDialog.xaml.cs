/*
 * Gathers three optional search strings in a modal dialog and returns them as one MSearchTerms. A
 * static field is written in OnClosing and read back by the constructor, so each new dialog opens
 * with the text the previous one held.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

using JalreRio.Bookshelf.Base;

namespace JalreRio.Bookshelf {
	/// <summary>
	/// Interaction logic for AdvancedSearchDialog.xaml
	/// </summary>
	public partial class AdvancedSearchDialog : System.Windows.Window {
		// access at will but simply saves the text in memory.
		private static MSearchTerms fLastTerms = null;
		PersistState	fStateInfo;

		public AdvancedSearchDialog() {
			InitializeComponent();
			Loaded += OnLoaded;

			fStateInfo = new PersistState(this, "AdvancedSearchDialog", false);
			ShowInTaskbar = false;
			WindowStartupLocation = WindowStartupLocation.CenterScreen;
			ResizeMode = ResizeMode.NoResize;
			SearchTerms = fLastTerms;

			fCancelBtn.Click += new RoutedEventHandler(OnCancelClicked);
			fAcceptBtn.Click += new RoutedEventHandler(OnAcceptClicked);
			}

		void OnLoaded(object sender, RoutedEventArgs e) {
			ViewManager.CheckRenderMode(this);
			}


			// Interface

		public MSearchTerms SearchTerms {
			// Builds a new object from the trimmed box texts on each read, so later typing does
			// not change a copy already handed out.
			get { return(new MSearchTerms() { TitleAuthor = Filter, Content = InsideBook, Note = Note }); }
			set {
				if(value != null) {
					Filter		= value.TitleAuthor;
					InsideBook	= value.Content;
					Note		= value.Note;
					}
				}
			}

		public string InsideBook {
			get {
				return fContentTB.Text.Trim();
				}
			set {
				fContentTB.Text = value;
				}
			}

		public string Note {
			get {
				return fNotesTB.Text.Trim();
				}
			set {
				fNotesTB.Text = value;
				}
			}

		public string Filter {
			get {
				return fTitleAuthorTB.Text.Trim();
				}
			set {
				fTitleAuthorTB.Text = value;
				}
			}

		/// <summary>
		/// Uses the trimmed getters, so a box holding only spaces counts as empty. Returns true as
		/// soon as any one of the three boxes has text.
		/// </summary>
		public bool HasSearchTerms() {
			if(Filter.Length > 0)
				return true;
			if(InsideBook.Length > 0)
				return true;
			if(Note.Length > 0)
				return true;
			return false;
			}

		private void OnAcceptClicked(object sender, RoutedEventArgs e) {
			DialogResult = true;
			Close();
			}

		private void OnCancelClicked(object sender, RoutedEventArgs e) {
			DialogResult = false;
			Close();
			}

		protected override void OnActivated(EventArgs e) {
			base.OnActivated(e);
			fTitleAuthorTB.Focus();
			}

		protected override void OnClosing(CancelEventArgs e) {
			base.OnClosing(e);
			// Runs for Accept, Cancel and the title-bar close alike, so text from a cancelled
			// dialog is also remembered.
			fLastTerms = SearchTerms;
			}
		}
	}
