using System;
using System.Windows;

namespace JalreRio.Bookshelf.View
{
	/// <summary>
	/// Base of the application's own windows. The main window, closed last, ends the program.
	/// </summary>
	public class AppWindow : Window
	{
		public virtual bool IsMainWindow
		{
			get { return false; }
		}

		protected override void OnClosed(EventArgs e)
		{
			base.OnClosed(e);
			App app = Application.Current as App;
			// Other windows keep the program running; once this one is the last, exit in order.
			if (IsMainWindow && app != null && app.Windows.Count == 0)
				app.ExitApplication(false);
		}
	}
}
