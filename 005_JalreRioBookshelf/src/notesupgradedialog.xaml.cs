/*
 * Hosts a NotesUpgradeViewModel as its data context and closes itself when the view model raises
 * Done. A PersistState is created for the window under the key NotesUpgradeDialog and kept in a
 * field.
 */
#region

using System;
using System.ComponentModel;
using System.Windows;

using JalreRio.Bookshelf.ViewModel;

#endregion

namespace JalreRio.Bookshelf
{
	/// <summary>
	/// Interaction logic for NotesUpgradeDialog.xaml
	/// </summary>
	public partial class NotesUpgradeDialog : Window
	{
		public NotesUpgradeDialog()
		{
			InitializeComponent();
			this.Loaded += OnLoaded;
			this.fStateInfo = new PersistState(this, "NotesUpgradeDialog");
			var lViewModel = new NotesUpgradeViewModel();
			lViewModel.Done += OnNotesUpgradeDone;
			this.DataContext = lViewModel;
		}

		private void OnLoaded(object sender, RoutedEventArgs e)
		{
			ViewManager.CheckRenderMode(this);
		}

		void OnNotesUpgradeDone(object sender, EventArgs e)
		{
			this.Close();
		}

		/// <summary>
		/// While the view model is busy, closing is refused and its cancel command runs instead. A
		/// later Done, or a close attempt once it is idle, can then close the window.
		/// </summary>
		protected override void OnClosing(CancelEventArgs e)
		{
			base.OnClosing(e);
			if (!e.Cancel)
			{
				NotesUpgradeViewModel lVM = this.DataContext as NotesUpgradeViewModel;
				if (lVM != null && lVM.IsBusy)
				{
					e.Cancel = true;
					lVM.CancelCommand.Execute(null);
				}
			}
		}

		#region Fields

		private PersistState fStateInfo;

		#endregion

	}
}
