using System;
using System.ComponentModel;
using JalreRio.Bookshelf.Commands;
using JalreRio.Mvvm;
using JalreRio.Mvvm.WeakEvents;

namespace JalreRio.Bookshelf.ViewModel
{
	/// <summary>
	/// The bookshelf window's model: the collections tree on the left and, on the right, the page
	/// for the chosen collection (Current): the welcome sign-in, the registration form, copy
	/// content from a disc or drive, or the titles and details of a collection.
	/// </summary>
	class BookshelfViewModel : ViewModelBase
	{
		private readonly CollectionsViewModel fCollections;
		private readonly AssetViewModel fAssets;
		private readonly CopyInfoViewModel fCopyContent;
		private readonly LocationsViewModel fLocations;
		private SignInViewModel fSignIn;
		private object fCurrent;

		private static readonly PropertyChangedEventArgs sfCurrentChangedEventArgs = ObservableHelper.CreateArgs<BookshelfViewModel>(x => x.Current);

		/// <summary>
		/// The collections come first: their Register handler selects the welcome page before
		/// this model's handler switches it to the registration form.
		/// </summary>
		public BookshelfViewModel()
		{
			fCollections = new CollectionsViewModel();
			fAssets = new AssetViewModel();
			fCopyContent = new CopyInfoViewModel();
			// Fetches the live service addresses; its answer also offers a pending crash report.
			fLocations = new LocationsViewModel();
			AppCommand.Register.Register += EventHandlerUtils.MakeWeak<EventArgs>(OnRegister,
				eh => AppCommand.Register.Register -= eh);
		}

		public CollectionsViewModel Collections { get { return fCollections; } }
		public AssetTitlesViewModel AssetList { get { return fAssets.AssetList; } }
		public AssetDetailsViewModel AssetDetails { get { return fAssets.AssetDetails; } }
		public CopyInfoViewModel CopyContent { get { return fCopyContent; } }
		public LocationsViewModel Locations { get { return fLocations; } }

		public object Current
		{
			get { return fCurrent; }
			private set
			{
				if (fCurrent != value)
				{
					fCurrent = value;
					NotifyPropertyChanged(sfCurrentChangedEventArgs);
				}
			}
		}

		public void SetModelForWelcome()
		{
			if (fSignIn == null)
				fSignIn = new SignInViewModel();
			Current = fSignIn;
		}

		public void SetModelForRegister()
		{
			RegistrationViewModel vm = new RegistrationViewModel();
			vm.RegisterDone += OnRegisterDone;
			Current = vm;
		}

		public void SetModelForCopyContent()
		{
			Current = fCopyContent;
		}

		public void SetModelForAssets()
		{
			Current = fAssets;
		}

		private void OnRegister(object sender, EventArgs e)
		{
			SetModelForRegister();
		}

		private void OnRegisterDone(object sender, EventArgs e)
		{
			((RegistrationViewModel)sender).RegisterDone -= OnRegisterDone;
			if (Current == sender)
				SetModelForWelcome();
		}
	}
}
