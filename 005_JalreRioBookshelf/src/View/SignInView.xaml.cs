using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using JalreRio.Bookshelf.ViewModel;

namespace JalreRio.Bookshelf.View
{
	/// <summary>
	/// The sign-in form of the welcome page and the sign-in dialog (a SignInViewModel). The
	/// password box can't be bound, so its text is handed to the model as it changes.
	/// </summary>
	public partial class SignInView : UserControl
	{
		public SignInView()
		{
			InitializeComponent();
			DataContextChanged += (s, e) =>
			{
				SignInViewModel vm = DataContext as SignInViewModel;
				if (vm != null && fPassword.Password != (vm.Password ?? string.Empty))
					fPassword.Password = vm.Password ?? string.Empty;
			};
		}

		/// <summary>Focus goes to the e-mail box while it can be edited, else to the password.</summary>
		public void SetFocusedTextbox()
		{
			if (fEmail.IsEnabled && fEmail.Text.Length == 0)
				fEmail.Focus();
			else
				fPassword.Focus();
		}

		private void OnPasswordChanged(object sender, RoutedEventArgs e)
		{
			SignInViewModel vm = DataContext as SignInViewModel;
			if (vm != null)
				vm.Password = fPassword.Password;
		}

		protected override AutomationPeer OnCreateAutomationPeer()
		{
			return new SignInViewAutomationPeer(this);
		}
	}
}
