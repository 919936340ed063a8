/*
 * Builds the lookup window in code around a QuickLookupViewModel. A reference combo box and a
 * search box sit at the top, the definition at the bottom, and the term list fills the rest.
 * Pressing Enter, or a call to Search from elsewhere, puts terms into the view model. The
 * definition text is set whenever the term list raises ShowTerm. Closing the window runs the view
 * model's close command.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

using JalreRio.Bookshelf.Base;
using JalreRio.Bookshelf.ViewModel;

namespace JalreRio.Bookshelf
{
	/// <summary>
	/// Looks terms up in the installed dictionaries and references: the reference to search, the
	/// terms, and the matching entries with their definitions.
	/// </summary>
	public class QuickLookupWindow : Window
	{
		public QuickLookupWindow()
		{
			fVM = new QuickLookupViewModel();
			DataContext = fVM;
			// The title is the command text without its access-key underscores.
			Title = Commands.AppCommand.ShowQuickLookup.Text.Replace("_", string.Empty);
			Width = 420;
			Height = 520;

			ComboBox references = new ComboBox { DisplayMemberPath = "DisplayName", Margin = new Thickness(4) };
			references.SetBinding(ItemsControl.ItemsSourceProperty, new Binding("References"));
			references.SetBinding(Selector.SelectedItemProperty, new Binding("SelectedReference"));
			fSearch = new TextBox { Margin = new Thickness(4) };
			// A null URL keeps the selected reference. The typed text becomes the terms' Smart
			// field.
			fSearch.KeyDown += (s, e) => { if (e.Key == Key.Enter) Search((string)null, NewTerms(fSearch.Text)); };
			ListBox terms = new ListBox { DisplayMemberPath = "Term", Margin = new Thickness(4) };
			terms.SetBinding(ItemsControl.ItemsSourceProperty, new Binding("TermsListVM.Items"));
			terms.SetBinding(Selector.SelectedItemProperty, new Binding("TermsListVM.CurrentItem"));
			TextBlock definition = new TextBlock { TextWrapping = TextWrapping.Wrap, Margin = new Thickness(4) };
			// CurrentItem raises no change notice; choosing a term raises ShowTerm.
			fVM.TermsListVM.ShowTerm += (s, e) => definition.Text = fVM.TermsListVM.CurrentItem.Definition;

			DockPanel panel = new DockPanel();
			// Top items dock in this order, so the references sit above the search box. The term
			// list is added last and takes the remaining space.
			foreach (FrameworkElement e in new FrameworkElement[] { references, fSearch, definition })
			{
				DockPanel.SetDock(e, e == definition ? Dock.Bottom : Dock.Top);
				panel.Children.Add(e);
			}
			panel.Children.Add(terms);
			Content = panel;

			fStateInfo = new PersistState(this, "QuickLookupWindow");
			Loaded += (s, e) => ViewManager.CheckRenderMode(this);
		}

		/// <summary>
		/// Searches the reference at inURL (all references for an empty URL; null keeps the
		/// current one) for the terms.
		/// </summary>
		public void Search(string inURL, MSearchTerms inTerms)
		{
			if (inURL != null)
			{
				// An empty URL selects the combined "vbk:all_references" entry.
				string url = inURL.Length == 0 ? "vbk:all_references" : inURL;
				// Every reference is compared. If none matches, the selection stays as it was.
				foreach (OptionViewModel<string> o in fVM.References)
					if (url.Equals(o.GetValue()))
						fVM.SelectedReference = o;
			}
			if (inTerms != null)
			{
				fVM.SearchTerms = inTerms;
				// The box is refilled from the view model's SearchText, so it shows the terms as
				// the model gives them back.
				fSearch.Text = fVM.SearchText;
			}
		}

		public void Search(MVSTILink inLink, MSearchTerms inTerms)
		{
			// A link with no BaseURL searches all references.
			Search(inLink.BaseURL ?? string.Empty, inTerms);
		}

		private static MSearchTerms NewTerms(string inText)
		{
			MSearchTerms terms = new MSearchTerms();
			// Null text becomes an empty Smart string.
			terms.Smart = inText ?? string.Empty;
			return terms;
		}

		protected override void OnClosed(EventArgs e)
		{
			base.OnClosed(e);
			// The close command runs only if its CanExecute allows it.
			if (fVM.CloseCommand.CanExecute(null))
				fVM.CloseCommand.Execute(null);
		}

		private readonly QuickLookupViewModel fVM;
		private readonly TextBox fSearch;
		private PersistState fStateInfo;
	}
}
