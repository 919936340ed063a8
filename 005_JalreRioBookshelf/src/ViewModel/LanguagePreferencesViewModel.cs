/*
 * Backs a settings page for the UI display language by offering a fixed list of culture codes,
 * each paired with a display name from UIAssets, along with an override flag and the chosen
 * option. The base constructor calls Load, which reads the shared preferences, builds the option
 * list on first access and selects the option whose code equals the stored one. Save writes the
 * flag back to those preferences, and also writes the selected option's code when there is one.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

using JalreRio.Bookshelf.Base;
using JalreRio.Bookshelf.View;
using JalreRio.Mvvm;

namespace JalreRio.Bookshelf.ViewModel
{
	/// <summary>
	/// Settings related to UI display language
	/// </summary>
	public class LanguagePreferencesViewModel : PreferencePageViewModel
	{
		#region Fields
		/// <summary>
		/// Built once, on the first read of LanguageOptions. That is normally during Load, which
		/// the base constructor runs before this class's constructor body.
		/// </summary>
		private ReadOnlyCollection<OptionViewModel<string>> fLanguageOptions;

		#region Observable properties
		private static System.ComponentModel.PropertyChangedEventArgs sfPreferredLanguageChangedEventArgs = ObservableHelper.CreateArgs<LanguagePreferencesViewModel>(x => x.PreferredLanguage);
		private OptionViewModel<string> fPreferredLanguage;

		/// <summary>
		/// PreferredLanguageText has no backing field, so the PreferredLanguage setter raises this
		/// too and bindings to the text refresh.
		/// </summary>
		private static System.ComponentModel.PropertyChangedEventArgs sfPreferredLanguageTextChangedEventArgs = ObservableHelper.CreateArgs<LanguagePreferencesViewModel>(x => x.PreferredLanguageText);
		#endregion

		#endregion

		#region Constructors
		public LanguagePreferencesViewModel()
		{
			// This runs after Load has already selected an option from the preferences, so Load
			// must not depend on Image or Label.
			this.Image = ImageResource.Instance.GenericIcon32;
			this.Label = UIAssets.GetString("Language");
		}
		#endregion

		#region Properties
		public bool OverrideSystemLanguage { get; set; }
		public OptionViewModel<string> PreferredLanguage
		{
			get { return this.fPreferredLanguage; }
			set
			{
				// Null and the current option are ignored, so a selection can never be cleared
				// through this setter and re-selecting raises no events.
				if (value != null && (value != this.fPreferredLanguage))
				{
					fPreferredLanguage = value;
					NotifyPropertyChanged(sfPreferredLanguageChangedEventArgs);
					NotifyPropertyChanged(sfPreferredLanguageTextChangedEventArgs);
				}
			}
		}
		public string PreferredLanguageText
		{
			get
			{
				// Stays empty until an option is selected, which is also the case when the stored
				// code matches no option.
				if (this.fPreferredLanguage == null) return String.Empty;
				return this.fPreferredLanguage.DisplayName;
			}
		}
		/// <summary>
		/// Supported Languages are hard-coded in CreateLanguageOptions
		/// </summary>
		public ReadOnlyCollection<OptionViewModel<string>> LanguageOptions
		{
			get
			{
				if (this.fLanguageOptions == null)
				{
					this.CreateLanguageOptions();
				}
				return this.fLanguageOptions;
			}
		}
		#endregion

		#region Helpers
		private void CreateLanguageOptions()
		{
			// List order is display order. Each name is read from UIAssets once, when the list is
			// first built, and is not refreshed afterwards.
			List<OptionViewModel<string>> languageList = new List<OptionViewModel<string>>();

			languageList.Add(new OptionViewModel<string>(UIAssets.GetString("LanguageDanish"), "da-DK"));
			languageList.Add(new OptionViewModel<string>(UIAssets.GetString("LanguageDutch"), "nl-NL"));
			languageList.Add(new OptionViewModel<string>(UIAssets.GetString("LanguageEnglishUK"), "en-GB"));
			languageList.Add(new OptionViewModel<string>(UIAssets.GetString("LanguageEnglishUS"), "en-US"));
			languageList.Add(new OptionViewModel<string>(UIAssets.GetString("LanguageFinnish"), "fi-FI"));
			languageList.Add(new OptionViewModel<string>(UIAssets.GetString("LanguageFrenchCanada"), "fr-CA"));
			languageList.Add(new OptionViewModel<string>(UIAssets.GetString("LanguageFrenchFrance"), "fr-FR"));
			languageList.Add(new OptionViewModel<string>(UIAssets.GetString("LanguageGerman"), "de-DE"));
			languageList.Add(new OptionViewModel<string>(UIAssets.GetString("LanguageItalian"), "it-IT"));
			languageList.Add(new OptionViewModel<string>(UIAssets.GetString("LanguageNorwegian"), "nb-NO"));
			languageList.Add(new OptionViewModel<string>(UIAssets.GetString("LanguagePolish"), "pl-PL"));
			languageList.Add(new OptionViewModel<string>(UIAssets.GetString("LanguagePortugueseBrazil"), "pt-BR"));
			languageList.Add(new OptionViewModel<string>(UIAssets.GetString("LanguagePortuguesePortugal"), "pt-PT"));
			languageList.Add(new OptionViewModel<string>(UIAssets.GetString("LanguageRussian"), "ru-RU"));
			languageList.Add(new OptionViewModel<string>(UIAssets.GetString("LanguageSpanishMexico"), "es-MX"));
			languageList.Add(new OptionViewModel<string>(UIAssets.GetString("LanguageSpanishSpain"), "es-ES"));
			languageList.Add(new OptionViewModel<string>(UIAssets.GetString("LanguageSwedish"), "sv-SE"));

			this.fLanguageOptions = new ReadOnlyCollection<OptionViewModel<string>>(languageList);
		}
		#endregion

		#region Load/Save preference
		protected override void Load()
		{
			base.Load();
			this.OverrideSystemLanguage = fPrefs.OverrideLanguage;
			var vCurrentLanguage = fPrefs.PreferredLanguage;
			foreach (var vOption in this.LanguageOptions)
			{
				// This is an exact string comparison. A stored "fr-CA" selects the
				// LanguageFrenchCanada option, while a code not in the list selects nothing and
				// PreferredLanguage stays null. The codes are unique, so at most one option
				// matches.
				if (vOption.GetValue().Equals(vCurrentLanguage))
				{
					this.PreferredLanguage = vOption;
				}
			}
		}
		public override void Save()
		{
			base.Save();
			fPrefs.OverrideLanguage = this.OverrideSystemLanguage;
			// With no selection, the stored language is left as it was rather than cleared.
			if (this.PreferredLanguage != null)
				fPrefs.PreferredLanguage = this.PreferredLanguage.GetValue();
		}
		#endregion
	}
}
