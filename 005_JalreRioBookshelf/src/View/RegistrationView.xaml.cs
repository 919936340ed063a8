using System.Windows;
using System.Windows.Controls;
using JalreRio.Bookshelf.ViewModel;

namespace JalreRio.Bookshelf.View
{
	/// <summary>
	/// The registration form of the bookshelf (a RegistrationViewModel). Password boxes can't be
	/// bound, so their text is handed to the model as it changes.
	/// </summary>
	public partial class RegistrationView : UserControl
	{
		public RegistrationView()
		{
			InitializeComponent();
		}

		private void OnPasswordChanged(object sender, RoutedEventArgs e)
		{
			RegistrationViewModel vm = DataContext as RegistrationViewModel;
			if (vm == null)
				return;
			if (sender == fPassword)
				vm.Password = fPassword.Password;
			else
				vm.PasswordConfirm = fPasswordConfirm.Password;
		}

		/// <summary>
		/// How the details the form takes are used.
		/// </summary>
		private void OnPrivacyPolicy(object sender, RoutedEventArgs e)
		{
			ViewManager.ShowPrivacyPolicy();
		}
	}
}
