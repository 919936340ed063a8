using System;
using System.Windows.Input;
using JalreRio.Bookshelf.Base;
using JalreRio.Mvvm;

namespace JalreRio.Bookshelf.ViewModel
{
	/// <summary>
	/// Walks through the highlights changed both here and on the sharing service: for each, the
	/// user keeps the local or the server version. Done fires after the last one.
	/// </summary>
	public class ConflictResolutionViewModel : ViewModelBase
	{
		private readonly MNoteSharingConflicts fConflicts;
		private int fIndex;
		private RelayCommand fKeepLocal, fKeepServer;

		public event EventHandler Done;

		public ConflictResolutionViewModel(MNoteSharingConflicts conflicts)
		{
			fConflicts = conflicts;
		}

		public int Count { get { return fConflicts.Count; } }

		/// <summary>1-based number of the conflict shown.</summary>
		public int Position { get { return fIndex + 1; } }

		public string LocalText { get { return Text(fConflicts.LocalHighlight()); } }

		public string ServerText { get { return Text(fConflicts.ServerHighlight()); } }

		public ICommand KeepLocalCommand
		{
			get { return fKeepLocal ?? (fKeepLocal = new RelayCommand(p => Resolve(true))); }
		}

		public ICommand KeepServerCommand
		{
			get { return fKeepServer ?? (fKeepServer = new RelayCommand(p => Resolve(false))); }
		}

		private static string Text(MAnnotation annotation)
		{
			if (annotation == null)
				return String.Empty;
			using (annotation)
				return annotation.NoteText;
		}

		private void Resolve(bool keepLocal)
		{
			if (keepLocal)
				fConflicts.SetWinnerLocal();
			else
				fConflicts.SetWinnerServer();
			if (fConflicts.Next())
			{
				fIndex++;
				OnPropertyChanged("Position");
				OnPropertyChanged("LocalText");
				OnPropertyChanged("ServerText");
			}
			else if (Done != null)
				Done(this, EventArgs.Empty);
		}
	}
}
