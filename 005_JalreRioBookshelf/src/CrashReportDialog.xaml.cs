using System.Windows;

namespace JalreRio.Bookshelf
{
	/// <summary>
	/// Offers the last crash report (a CrashReportService) for sending; true to send it.
	/// </summary>
	public partial class CrashReportDialog : Window
	{
		public CrashReportDialog()
		{
			InitializeComponent();
			Loaded += (s, e) => ViewManager.CheckRenderMode(this);
		}

		void OnSend(object sender, RoutedEventArgs e)
		{
			DialogResult = true;
		}
	}
}
