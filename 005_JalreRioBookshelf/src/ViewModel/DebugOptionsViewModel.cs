using JalreRio.Bookshelf.Base;
using JalreRio.Mvvm;

namespace JalreRio.Bookshelf.ViewModel
{
	/// <summary>
	/// The debug options: logging and software rendering, stored in the preferences as they are
	/// changed. Software rendering applies to windows opened afterwards, unless the configuration
	/// forces it.
	/// </summary>
	public class DebugOptionsViewModel : ViewModelBase
	{
		public bool Logging
		{
			get { return MViewerPrefs.Instance.Logging; }
			set
			{
				MViewerPrefs.Instance.Logging = value;
				OnPropertyChanged("Logging");
			}
		}

		public bool CanSetSoftwareRendering { get { return ViewManager.CanSetSoftwareRendering; } }

		public bool SoftwareRendering
		{
			get { return ViewManager.SoftwareRendering; }
			set
			{
				if (!CanSetSoftwareRendering)
					return;
				MViewerPrefs.Instance.SoftwareRendering = value;
				ViewManager.SoftwareRendering = value;
				OnPropertyChanged("SoftwareRendering");
			}
		}
	}
}
