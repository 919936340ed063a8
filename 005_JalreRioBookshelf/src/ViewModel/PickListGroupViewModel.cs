using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using JalreRio.Mvvm;

namespace JalreRio.Bookshelf.ViewModel
{
	/// <summary>
	/// One pick list of the registration/licence pick lists: its label and id, and its items as
	/// radio options (one of several) or check box options (a lone item).
	/// </summary>
	public class PickListGroupViewModel : ViewModelBase
	{
		private readonly List<OptionViewModel<string>> fRadio = new List<OptionViewModel<string>>();
		private readonly List<OptionViewModel<string>> fCheck = new List<OptionViewModel<string>>();

		public PickListGroupViewModel(string label, string id)
		{
			Label = label ?? String.Empty;
			ID = id;
			RadioOptions = new ReadOnlyCollection<OptionViewModel<string>>(fRadio);
			CheckBoxOptions = new ReadOnlyCollection<OptionViewModel<string>>(fCheck);
		}

		public string Label { get; private set; }
		public string ID { get; private set; }
		public ReadOnlyCollection<OptionViewModel<string>> RadioOptions { get; private set; }
		public ReadOnlyCollection<OptionViewModel<string>> CheckBoxOptions { get; private set; }

		public void AddRadioOptionItem(string name, string id, bool selected)
		{
			fRadio.Add(new OptionViewModel<string>(name, id) { IsSelected = selected });
		}

		public void AddCheckBoxOptionItem(string name, string id, bool selected)
		{
			fCheck.Add(new OptionViewModel<string>(name, id) { IsSelected = selected });
		}
	}
}
