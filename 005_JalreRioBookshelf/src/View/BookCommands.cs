using System.Windows.Input;

namespace JalreRio.Bookshelf.View
{
	/// <summary>
	/// The commands of a book's content view; BookContentView binds their handlers.
	/// </summary>
	public static class BookCommands
	{
		public static readonly RoutedUICommand PageSetup = Make("Page Set_up...", "PageSetup");
		public static readonly RoutedUICommand CopyNotes = Make("Copy _Notes", "CopyNotes");
		public static readonly RoutedUICommand StartSpeak = Make("_Start Speaking", "StartSpeak");
		public static readonly RoutedUICommand StopSpeak = Make("S_top Speaking", "StopSpeak");
		public static readonly RoutedUICommand GoToOutline = Make("Go to _Outline...", "GoToOutline");
		public static readonly RoutedUICommand ShowOutline = Make("Show _Outline", "ShowOutline");
		public static readonly RoutedUICommand ShowPageNumbers = Make("Show _Page Numbers", "ShowPageNumbers");
		public static readonly RoutedUICommand MakeHighlight = Make("_Highlight", "MakeHighlight");
		public static readonly RoutedUICommand MakeNote = Make("Add _Note", "MakeNote");
		public static readonly RoutedUICommand FastHighlight = Make("_Fast Highlights", "FastHighlight");
		public static readonly RoutedUICommand ShowTOC = Make("_Contents", "ShowTOC");
		public static readonly RoutedUICommand ShowNotes = Make("_Notes", "ShowNotes");
		public static readonly RoutedUICommand JumpBack = Make("_Jump Back", "JumpBack");
		public static readonly RoutedUICommand PreviousChapter = Make("_Previous Chapter", "PreviousChapter");
		public static readonly RoutedUICommand NextChapter = Make("Ne_xt Chapter", "NextChapter");
		public static readonly RoutedUICommand LargerFont = Make("_Larger Text", "LargerFont");
		public static readonly RoutedUICommand SmallerFont = Make("_Smaller Text", "SmallerFont");

		static RoutedUICommand Make(string text, string name)
		{
			return new RoutedUICommand(text, name, typeof(BookCommands));
		}
	}
}
