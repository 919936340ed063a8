/*
 * Lists the references of a quick-lookup object, built once on first read. Each reference becomes
 * an option whose value is its preference key, and the option starts checked when the stored value
 * is 1 or missing. Save writes 1 or 0 for each option.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using JalreRio.Bookshelf.Base;

namespace JalreRio.Bookshelf.ViewModel
{
	/// <summary>
	/// Preference page listing the installed dictionaries and references; each one checked is
	/// offered in quick lookup ("reference_visibility." + its URI, 1 by default).
	/// </summary>
	public class ReferencePreferencesViewModel : PreferencePageViewModel
	{
		private ReadOnlyCollection<OptionViewModel<string>> fReferences;

		public ReferencePreferencesViewModel()
		{
			Image = ImageResource.Instance.GenericIcon32;
			Label = UIAssets.GetString("References");
		}

		public ReadOnlyCollection<OptionViewModel<string>> References
		{
			get
			{
				if (fReferences == null)
				{
					List<OptionViewModel<string>> list = new List<OptionViewModel<string>>();
					using (MQuickLookup ql = new MQuickLookup())
					{
						foreach (MReferenceInfo info in ql.ReferenceList)
						{
							string pref = "reference_visibility." + info.URI;
							// A missing key counts as 1, and any other stored value shows the
							// option unchecked.
							list.Add(new OptionViewModel<string>(info.Title, pref) { IsSelected = fPrefs.GetIntValue(pref, 1) == 1 });
						}
					}
					fReferences = new ReadOnlyCollection<OptionViewModel<string>>(list);
				}
				return fReferences;
			}
		}

		public override void Save()
		{
			base.Save();
			// If References was never read, nothing is written for the references.
			if (fReferences == null)
				return;
			foreach (OptionViewModel<string> reference in fReferences)
				fPrefs.SetValue(reference.GetValue(), reference.IsSelected ? 1 : 0);
		}
	}
}
