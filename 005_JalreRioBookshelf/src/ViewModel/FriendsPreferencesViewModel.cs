using System;
using System.Collections.Generic;
using System.Text;
using System.ComponentModel;
using System.Windows.Input;
using JalreRio.Bookshelf.Base;
using JalreRio.Mvvm;
using System.Collections.ObjectModel;
using VMD = JalreRio.Bookshelf.ViewModel;
using JalreRio.Mvvm.WeakEvents;

namespace JalreRio.Bookshelf.ViewModel
{
	/// <summary>
	/// Presents the list of friends for notes sharing
	/// </summary>
	public class FriendsPreferencesViewModel : PreferencePageViewModel
	{
		#region Private Members

		private RelayCommand fAddFriendCommand;
		private RelayCommand fRemoveFriendCommand;
		private ObservableCollection<FriendItemViewModel> fFriends;

		/* precomputed event arguments for performance reasons */
		private static PropertyChangedEventArgs sfNewFriendNameChangedEventArgs = ObservableHelper.CreateArgs<FriendsPreferencesViewModel>(x => x.NewFriendName);
		private static PropertyChangedEventArgs sfNewFriendEmailChangedEventArgs = ObservableHelper.CreateArgs<FriendsPreferencesViewModel>(x => x.NewFriendEmail);

		#endregion

		/// <summary>
		/// Initializes a new instance of the FriendsPreferencesViewModel class.
		/// </summary>
		public FriendsPreferencesViewModel() : base()
		{
			Image = ImageResource.Instance.Person32;
			Label = UIAssets.GetString("Friends");

			/* wait for the web service to become available */
			MMarkerDatabase.Instance.WebServiceReady += EventHandlerUtils.MakeWeak<EventArgs>(OnWebServiceReady, eh => MMarkerDatabase.Instance.WebServiceReady -= eh);
		}	

		/// <summary>
		/// Friend name bound from user interface
		/// </summary>
		public string NewFriendName
		{
			// The setter raises no change notification; AddFriendExecute notifies by hand after
			// clearing the value.
			get;
			set;
		}

		/// <summary>
		/// Friend email bound from user interface
		/// </summary>
		public string NewFriendEmail
		{
			get;
			set;
		}

		/// <summary>
		/// List item representing the list box selection
		/// </summary>
		public FriendItemViewModel SelectedFriend
		{
			get;
			set;
		}

		/// <summary>
		/// List of friends
		/// </summary>
		public ObservableCollection<FriendItemViewModel> Friends
		{
			get
			{
				// Created on first access, so Friends is never null.
				if (fFriends == null)
					fFriends = new ObservableCollection<FriendItemViewModel>();

				return fFriends;
			}
		}

		/// <summary>
		/// Command for adding a new friend
		/// </summary>
		public ICommand AddFriendCommand
		{
			get
			{
				if (fAddFriendCommand == null)
					fAddFriendCommand = new RelayCommand(param => AddFriendExecute(), param => CanAddFriend());

				return fAddFriendCommand; 
			}
		}

		/// <summary>
		/// Determine whether the Add Friend operation can execute
		/// </summary>
		/// <returns>true if operation is valid</returns>
		protected bool CanAddFriend()
		{
			bool bReturn = true;
			// Both name and email need a non-whitespace character; "  " counts as empty.
			if (NewFriendName == null || NewFriendName.Trim().Length == 0 || NewFriendEmail == null || NewFriendEmail.Trim().Length == 0)
				bReturn = false;

			return bReturn;
		}

		/// <summary>
		/// Add a new friend
		/// </summary>
		protected void AddFriendExecute()
		{
			// Without an auth token nothing is added, and the typed name and email are kept.
			if (LicenseService.Instance.RegisteredWithAuthToken)
			{
				MFriend mFriend = new MFriend(NewFriendName.Trim(), NewFriendEmail.Trim(), false);
				FriendItemViewModel fivm = new FriendItemViewModel(mFriend.Name, mFriend.Email, false);
				// The local list is updated before the database call, and the item starts with no
				// valid account until the list is reloaded.
				Friends.Add(fivm);

				MMarkerDatabase.Instance.AddFriend(mFriend);
				MMarkerDatabase.Instance.SyncFriends();

				NewFriendName = string.Empty;
				NotifyPropertyChanged(sfNewFriendNameChangedEventArgs);

				NewFriendEmail = string.Empty;
				NotifyPropertyChanged(sfNewFriendEmailChangedEventArgs);
			}
			else
			{
				MessageViewModel mvm = new MessageViewModel();
				mvm.Title = UIAssets.GetString("AddFriendWarningTitle");
				mvm.AcceptText = UIAssets.GetString("UpdateLicense");
				mvm.Instruction = UIAssets.GetString("AddFriendWarningLine1");
				mvm.Description = UIAssets.GetString("AddFriendWarningLine2");
				bool? bResult = ViewManager.Show(mvm);
				// Only an explicit accept starts the license update; false or null does nothing.
				if (bResult == true)
				{
					App appvsb = (App)System.Windows.Application.Current;
					if (appvsb != null)
					{
						appvsb.UpdateLicense(false);
					}
				}
			}
		}

		/// <summary>
		/// Command for removing a friend from the list
		/// </summary>
		public ICommand RemoveFriendCommand
		{
			get 
			{
				if (fRemoveFriendCommand == null)
					fRemoveFriendCommand = new RelayCommand(param => RemoveFriendExecute(), param => CanRemoveFriend());

				return fRemoveFriendCommand; 
			}
		}

		/// <summary>
		/// Determine whether the Remove Friend operation can execute
		/// </summary>
		/// <returns>true if operation is valid</returns>
		protected bool CanRemoveFriend()
		{
			return SelectedFriend != null;
		}

		protected void RemoveFriendExecute()
		{
			if (SelectedFriend != null)
			{
				// The email is read before removal so the database delete still has it if
				// SelectedFriend changes while the item is removed.
				string sEmail = SelectedFriend.Email;
				try
				{
					// A failing Remove is ignored; the database delete and sync still run.
					Friends.Remove(SelectedFriend);
				}
				catch (Exception)
				{
				}

				MMarkerDatabase.Instance.DeleteFriendEmail(sEmail);
				MMarkerDatabase.Instance.SyncFriends();
			}
		}

		protected void OnWebServiceReady(object sender, EventArgs e)
		{
			LoadFriendsList();
		}

		protected override void Load()
		{
			base.Load();
			// The sync is requested before the list is read from the database.
			MMarkerDatabase.Instance.SyncFriends();
			LoadFriendsList();
		}

		public override void Save()
		{
			base.Save();
		}

		protected void LoadFriendsList()
		{
			// Cleared first because both Load and WebServiceReady rebuild the list, and entries
			// would otherwise repeat.
			Friends.Clear();
			System.Collections.ArrayList friendsList = MMarkerDatabase.Instance.GetFriends();
			// Each ArrayList element is cast to MFriend; any other element type throws
			// InvalidCastException.
			foreach (MFriend mFriend in friendsList)
				Friends.Add(new FriendItemViewModel(mFriend.Name, mFriend.Email, mFriend.HasValidAccount));
		}
	}
}
