/*
 * Closes the dialog when its ConflictResolutionViewModel raises Done: each time the DataContext
 * becomes such a view model, the dialog subscribes to Done, and it unsubscribes only once a close
 * goes ahead. On load it passes itself to ViewManager.CheckRenderMode.
 */
using System;
using System.ComponentModel;
using System.Windows;
using VMD = JalreRio.Bookshelf.ViewModel;
using System.Windows.Controls.Primitives;

namespace JalreRio.Bookshelf
{
	/// <summary>
	/// Interaction logic for ConflictResolutionDialog.xaml
	/// </summary>
	public partial class ConflictResolutionDialog : Window
	{
		public ConflictResolutionDialog()
		{
			InitializeComponent();

			DataContextChanged += OnDataContextChanged;
			Loaded += OnLoaded;

		}

		void OnLoaded(object sender, RoutedEventArgs e)
		{
			ViewManager.CheckRenderMode(this);
		}

		void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			VMD.ConflictResolutionViewModel crvm = DataContext as VMD.ConflictResolutionViewModel;
			if (crvm != null)
				crvm.Done += OnDone;
		}

		void OnDone(object sender, EventArgs e)
		{
			Close();			
		}

		protected override void OnClosing(CancelEventArgs e)
		{
			base.OnClosing(e);

			// A cancelled close keeps the Done subscription, so the view model can still close the
			// dialog later.
			if (e.Cancel)
				return;

			VMD.ConflictResolutionViewModel crvm = DataContext as VMD.ConflictResolutionViewModel;
			if (crvm != null)
				crvm.Done -= OnDone;

		}
	}
}
