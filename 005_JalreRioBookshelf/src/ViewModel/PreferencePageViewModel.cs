/*
 * Base for preference pages: holds the shared MViewerPrefs instance, loads from it during
 * construction via the overridable Load, and writes back through Save.
 */
using System;
using JalreRio.Bookshelf.Base;
using JalreRio.Mvvm;

namespace JalreRio.Bookshelf.ViewModel
{
	public class PreferencePageViewModel : ViewModelBase
	{
		protected MViewerPrefs fPrefs;
		public PreferencePageViewModel()
		{
			fPrefs = MViewerPrefs.Instance;
			// This virtual call runs a subclass's Load before that subclass's constructor body.
			Load();
		}

		public System.Windows.Media.ImageSource Image { get; set; }

		public string Label { get; set; }
		public string DetailLabel { get { return String.Format(UIAssets.GetString("DetailLabel"), Label); } }
		protected virtual void Load() { }
		public virtual void Save() { }
		public override string ToString()
		{
			if (Label != null) return Label;
			else return base.ToString();
		}
	}
}
