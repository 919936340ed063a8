using System;
using System.IO;
using System.Windows;
using System.Windows.Documents;
using JalreRio.Bookshelf.ViewModel;

namespace JalreRio.Bookshelf
{
	/// <summary>
	/// Shows the licence agreement of an EULAViewModel; true when the user accepts it.
	/// </summary>
	public partial class EULADialog : Window
	{
		public EULADialog()
		{
			InitializeComponent();
			Loaded += OnLoaded;
		}

		void OnLoaded(object sender, RoutedEventArgs e)
		{
			ViewManager.CheckRenderMode(this);
			EULAViewModel vm = DataContext as EULAViewModel;
			if (vm != null && vm.EULAExists)
				using (FileStream fs = File.OpenRead(vm.EULAPath))
					new TextRange(fText.Document.ContentStart, fText.Document.ContentEnd).Load(fs, DataFormats.Rtf);
		}

		void OnAccept(object sender, RoutedEventArgs e)
		{
			DialogResult = true;
		}
	}
}
