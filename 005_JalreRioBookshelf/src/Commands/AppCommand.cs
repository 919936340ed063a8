using System;
using System.Windows.Input;

namespace JalreRio.Bookshelf.Commands
{
	/// <summary>
	/// The application's commands, one instance each: every window binds these same objects, so
	/// ViewManager.PopulateWindowMenu can compare them by identity.
	/// </summary>
	public static class AppCommand
	{
		public static readonly RoutedUICommand About = Make("_About", "About");
		public static readonly RoutedUICommand AdvancedSearch = Make("_Advanced Search...", "AdvancedSearch", new KeyGesture(Key.F, ModifierKeys.Control | ModifierKeys.Shift));
		public static readonly RoutedUICommand BackupNotes = Make("_Backup Notes...", "BackupNotes");
		public static readonly RoutedUICommand CheckForSoftwareUpdates = Make("_Check for Software Updates", "CheckForSoftwareUpdates");
		public static readonly RoutedUICommand Exit = Make("E_xit", "Exit");
		public static readonly RoutedUICommand RestoreNotes = Make("_Restore Notes...", "RestoreNotes");
		public static readonly RoutedUICommand Search = Make("_Search", "Search", new KeyGesture(Key.E, ModifierKeys.Control));
		public static readonly RoutedUICommand ShowActivityList = Make("_Activity List", "ShowActivityList");
		public static readonly RoutedUICommand ShowBookshelf = Make("_Bookshelf", "ShowBookshelf");
		public static readonly RoutedUICommand ShowDebugOptions = Make("_Debug Options...", "ShowDebugOptions", new KeyGesture(Key.D, ModifierKeys.Control | ModifierKeys.Shift));
		public static readonly RoutedUICommand ShowIndex = Make("_Index", "ShowIndex", new KeyGesture(Key.I, ModifierKeys.Control | ModifierKeys.Shift));
		public static readonly RoutedUICommand ShowMyAccount = Make("_My Account", "ShowMyAccount");
		public static readonly RoutedUICommand ShowPreferences = Make("_Preferences...", "ShowPreferences");
		public static readonly RoutedUICommand ShowQuickLookup = Make("_Quick Lookup", "ShowQuickLookup");
		public static readonly RoutedUICommand ShowSendFeedback = Make("Send _Feedback", "ShowSendFeedback");
		public static readonly RoutedUICommand ShowTrace = Make("_Trace", "ShowTrace", new KeyGesture(Key.T, ModifierKeys.Control | ModifierKeys.Shift));
		public static readonly RoutedUICommand Subscribe = Make("_Subscribe...", "Subscribe");
		public static readonly RoutedUICommand ToggleFullScreen = Make("_Full Screen", "ToggleFullScreen");
		public static readonly RoutedUICommand ViewToolbar = Make("_Toolbar", "ViewToolbar");

		/// <summary>
		/// Raised when the program was started to register (and by the welcome page).
		/// </summary>
		public static readonly RegisterCommand Register = new RegisterCommand();

		/// <summary>
		/// The one licence update flow; its view model's events drive the downloads collection.
		/// </summary>
		public static readonly UpdateLicenseCommand UpdateLicense = new UpdateLicenseCommand();

		public static readonly ActivateContentCommand ActivateContent = new ActivateContentCommand();

		/// <summary>
		/// A command with the keys, if any, that start it where no menu item or button does.
		/// </summary>
		static RoutedUICommand Make(string text, string name, params InputGesture[] keys)
		{
			return new RoutedUICommand(text, name, typeof(AppCommand), new InputGestureCollection(keys));
		}
	}
}
