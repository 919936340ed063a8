using System.Windows;

namespace JalreRio.Bookshelf
{
	/// <summary>
	/// Shows a MessageViewModel; true when its accept button is chosen.
	/// </summary>
	public partial class MessageDialog : Window
	{
		public MessageDialog()
		{
			InitializeComponent();
			Loaded += (s, e) => ViewManager.CheckRenderMode(this);
		}

		void OnAccept(object sender, RoutedEventArgs e)
		{
			DialogResult = true;
		}
	}
}
