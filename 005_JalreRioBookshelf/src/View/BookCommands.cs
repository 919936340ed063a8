/*
 * Declares the book view's routed commands, each made once as a static readonly field. Each has
 * menu text, where an underscore marks the access key, a name, BookCommands as owner type, and
 * default key gestures. Controls that bind a command get its gestures from these collections.
 * Several commands share a letter and differ only by Shift.
 */
using System.Windows.Input;

namespace JalreRio.Bookshelf.View
{
	/// <summary>
	/// The commands of a book's content view; BookContentView binds their handlers.
	/// </summary>
	public static class BookCommands
	{
		/// <summary>
		/// These five use Ctrl+Shift with P, C, S, T and G, so they do not clash with single Ctrl
		/// shortcuts such as Ctrl+C or Ctrl+T.
		/// </summary>
		public static readonly RoutedUICommand PageSetup = Make("Page Set_up...", "PageSetup", new KeyGesture(Key.P, ModifierKeys.Control | ModifierKeys.Shift));
		public static readonly RoutedUICommand CopyNotes = Make("Copy _Notes", "CopyNotes", new KeyGesture(Key.C, ModifierKeys.Control | ModifierKeys.Shift));
		public static readonly RoutedUICommand StartSpeak = Make("_Start Speaking", "StartSpeak", new KeyGesture(Key.S, ModifierKeys.Control | ModifierKeys.Shift));
		public static readonly RoutedUICommand StopSpeak = Make("S_top Speaking", "StopSpeak", new KeyGesture(Key.T, ModifierKeys.Control | ModifierKeys.Shift));
		public static readonly RoutedUICommand GoToOutline = Make("Go to _Outline...", "GoToOutline", new KeyGesture(Key.G, ModifierKeys.Control | ModifierKeys.Shift));
		public static readonly RoutedUICommand ShowOutline = Make("Show _Outline", "ShowOutline", new KeyGesture(Key.O, ModifierKeys.Control | ModifierKeys.Shift));
		public static readonly RoutedUICommand ShowPageNumbers = Make("Show _Page Numbers", "ShowPageNumbers", new KeyGesture(Key.U, ModifierKeys.Control | ModifierKeys.Shift));
		/// <summary>
		/// Ctrl+H makes a highlight, while Ctrl+Shift+H (FastHighlight) uses the same letter.
		/// </summary>
		public static readonly RoutedUICommand MakeHighlight = Make("_Highlight", "MakeHighlight", new KeyGesture(Key.H, ModifierKeys.Control));
		public static readonly RoutedUICommand MakeNote = Make("Add _Note", "MakeNote", new KeyGesture(Key.M, ModifierKeys.Control));
		public static readonly RoutedUICommand FastHighlight = Make("_Fast Highlights", "FastHighlight", new KeyGesture(Key.H, ModifierKeys.Control | ModifierKeys.Shift));
		/// <summary>
		/// Ctrl+T opens the contents; Ctrl+Shift+T stops speech.
		/// </summary>
		public static readonly RoutedUICommand ShowTOC = Make("_Contents", "ShowTOC", new KeyGesture(Key.T, ModifierKeys.Control));
		public static readonly RoutedUICommand ShowNotes = Make("_Notes", "ShowNotes", new KeyGesture(Key.N, ModifierKeys.Control | ModifierKeys.Shift));
		public static readonly RoutedUICommand JumpBack = Make("_Jump Back", "JumpBack", new KeyGesture(Key.J, ModifierKeys.Control));
		/// <summary>
		/// Chapter moves use Ctrl with the Up and Down arrow keys.
		/// </summary>
		public static readonly RoutedUICommand PreviousChapter = Make("_Previous Chapter", "PreviousChapter", new KeyGesture(Key.Up, ModifierKeys.Control));
		public static readonly RoutedUICommand NextChapter = Make("Ne_xt Chapter", "NextChapter", new KeyGesture(Key.Down, ModifierKeys.Control));
		/// <summary>
		/// OemPlus is the key that carries = and +, so Ctrl with that key works without Shift.
		/// </summary>
		public static readonly RoutedUICommand LargerFont = Make("_Larger Text", "LargerFont", new KeyGesture(Key.OemPlus, ModifierKeys.Control));
		public static readonly RoutedUICommand SmallerFont = Make("_Smaller Text", "SmallerFont", new KeyGesture(Key.OemMinus, ModifierKeys.Control));

		/// <summary>
		/// A command with the keys that start it in the book view.
		/// </summary>
		static RoutedUICommand Make(string text, string name, params InputGesture[] keys)
		{
			// The params array becomes the command's gesture collection; with no keys given it is
			// empty.
			return new RoutedUICommand(text, name, typeof(BookCommands), new InputGestureCollection(keys));
		}
	}
}
