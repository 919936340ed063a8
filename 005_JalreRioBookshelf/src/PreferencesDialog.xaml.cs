using System.Windows;
using JalreRio.Bookshelf.ViewModel;

namespace JalreRio.Bookshelf
{
	/// <summary>
	/// The preference pages (a PreferencesViewModel); true when OK is chosen, and the caller saves.
	/// </summary>
	public partial class PreferencesDialog : Window
	{
		public PreferencesDialog()
		{
			InitializeComponent();
			DataContext = new PreferencesViewModel();
			Loaded += (s, e) => ViewManager.CheckRenderMode(this);
		}

		void OnOK(object sender, RoutedEventArgs e)
		{
			DialogResult = true;
		}
	}
}
