/*
 * Lists the view model's Notes in a ListView that allows extended selection. Each row's IsSelected
 * is bound two-way, so the selection lives in the item view models, while SelectedItem follows
 * CurrentItem.
 */
using System;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

using JalreRio.Bookshelf.ViewModel;

namespace JalreRio.Bookshelf.View
{
	/// <summary>
	/// A book's highlights and notes (NotesListViewModel): several can be selected; the context
	/// menu is the view model's; a double click edits the note.
	/// </summary>
	public class NotesListView : UserControl
	{
		public NotesListView()
		{
			fList = new ListView { SelectionMode = SelectionMode.Extended };
			fList.SetBinding(ItemsControl.ItemsSourceProperty, new Binding("Notes"));
			fList.SetBinding(System.Windows.Controls.Primitives.Selector.SelectedItemProperty, new Binding("CurrentItem"));
			Style item = new Style(typeof(ListViewItem));
			// The two-way IsSelected binding carries every selected row, not only CurrentItem,
			// into the item view models.
			item.Setters.Add(new Setter(ListBoxItem.IsSelectedProperty, new Binding("IsSelected") { Mode = BindingMode.TwoWay }));
			fList.ItemContainerStyle = item;
			// The row template is parsed from XAML once, and shows Text above NoteText in italics.
			fList.ItemTemplate = (DataTemplate)System.Windows.Markup.XamlReader.Parse(
				"<DataTemplate xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation'><StackPanel Margin='2'>" +
				"<TextBlock Text='{Binding Text}' TextWrapping='Wrap'/><TextBlock Text='{Binding NoteText}' TextWrapping='Wrap' FontStyle='Italic'/>" +
				"</StackPanel></DataTemplate>");
			fList.ContextMenuOpening += OnContextMenuOpening;
			fList.ContextMenu = new ContextMenu();
			fList.MouseDoubleClick += (s, e) => Execute(vm => vm.EditNoteCommand);
			Content = fList;
		}

		/// <summary>
		/// The menu depends on the selection, so it is built when it opens.
		/// </summary>
		private void OnContextMenuOpening(object sender, ContextMenuEventArgs e)
		{
			NotesListViewModel vm = DataContext as NotesListViewModel;
			if (vm == null || vm.CurrentItem == null)
			{
				// Without a view model or a current item, the menu is suppressed rather than shown
				// empty.
				e.Handled = true;
				return;
			}
			// The items are refreshed before they are assigned, and the MenuItemViewModelStyle
			// resource, when found, turns each item into a menu entry.
			vm.RefreshContextItems();
			fList.ContextMenu.ItemContainerStyle = TryFindResource("MenuItemViewModelStyle") as Style;
			fList.ContextMenu.ItemsSource = vm.ContextItems;
		}

		private void Execute(Func<NotesListViewModel, ICommand> inCommand)
		{
			NotesListViewModel vm = DataContext as NotesListViewModel;
			// The command runs only when there is a current item and the command agrees to
			// execute; the getter is called again to run it.
			if (vm != null && vm.CurrentItem != null && inCommand(vm).CanExecute(null))
				inCommand(vm).Execute(null);
		}

		protected override AutomationPeer OnCreateAutomationPeer()
		{
			return new NotesListViewAutomationPeer(this);
		}

		private readonly ListView fList;
	}
}
