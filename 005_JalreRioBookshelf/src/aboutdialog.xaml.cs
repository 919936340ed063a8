/*
 * Dialog window whose code-behind only builds its XAML content and, once loaded, passes itself to
 * ViewManager.CheckRenderMode.
 */
using System.Windows;
 
namespace JalreRio.Bookshelf
{
	using System.Windows.Controls;
	using JalreRio.Bookshelf.Base;
 
	public partial class AboutDialog : Window
	{
 
		public AboutDialog()
		{
			InitializeComponent();
			this.Loaded += OnLoaded;
		}
 
		private void OnLoaded(object sender, RoutedEventArgs e)
		{
			ViewManager.CheckRenderMode(this);
		}

	}
}
