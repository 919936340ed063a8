using System.Text;
using JalreRio.Mvvm;
using JalreRio.Bookshelf.Base;


namespace JalreRio.Bookshelf.ViewModel
{
	/// <summary>
	/// A simple text view model for the single text control Go To Dialog.
	/// </summary>
	public class GoToViewModel : ViewModelBase
	{
		/// <summary>
		/// isPage picks the page or the outline strings. Both are set only here, and the
		/// auto-properties raise no change notification.
		/// </summary>
		public GoToViewModel(bool isPage)
		{
			if (isPage)  {
				this.LabelText = UIAssets.GetString("GoToPage");
				this.AccessibleText = UIAssets.GetString("Page");
			} else  {
				this.LabelText = UIAssets.GetString("GoToOutline");
				this.AccessibleText = UIAssets.GetString("Outline");
			}
		}
		
		/// <summary>
		/// The label text for the sighted UI.
		/// </summary>
		public string   LabelText { get; set; }
		/// <summary>
		/// expected case: holds the "go to xyz", populated by dialog code.
		/// </summary>
		public string   Value { get; set; }
		/// <summary>
		/// The hint for screen readers
		/// </summary>
		public string   AccessibleText { get; set; }
		
	}
}
