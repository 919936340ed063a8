/*
 * Holds one friend row in a list, with name, email and registration status fixed at construction.
 * CompareTo orders rows by the column key passed in, and ToString builds a localized description
 * from all three values.
 */
using System;

using JalreRio.Bookshelf.Base;
using JalreRio.Mvvm;

namespace JalreRio.Bookshelf.ViewModel {
  public class FriendItemViewModel : ViewModelBase {
    #region  Members
    private String fName;
    private String fEmail;
    private Boolean fIsRegistered;
    #endregion  // Members

    readonly String FRIEND_NAME = "FriendName";
    readonly String FRIEND_EMAIL = "FriendEmail";

    public FriendItemViewModel(String name, String email, Boolean isRegistered) {
      fName = name;
      fEmail = email;
      fIsRegistered = isRegistered;
    }

    #region Properties
    public String Name {
      get { return fName; }
    }

    public String Email {
      get { return fEmail; }
    }

    public Boolean IsRegistered {
      get { return fIsRegistered; }
    }
    #endregion Properties

    #region  Methods
    /// <summary>
    /// FriendName and FriendEmail select culture-aware string ordering; any other key sorts by
    /// IsRegistered, where false comes before true.
    /// </summary>
    public Int32 CompareTo(FriendItemViewModel other, String field) {
      Int32 result = 0;

      if (field.Equals(FRIEND_NAME)) {
        result = Name.CompareTo(other.Name);
      } else if (field.Equals(FRIEND_EMAIL)) {
        result = Email.CompareTo(other.Email);
      } else {
        result = IsRegistered.CompareTo(other.IsRegistered);
      }

      return result;
    }

    public override String ToString() {
      // Both branches use the FriendAltText format, passing the name, the email and a localized
      // registered or not-registered word as arguments 0 to 2.
      if (IsRegistered) {
        return String.Format(UIAssets.GetString("FriendAltText"), Name, Email, UIAssets.GetString("Registered"));
      } else {
        return String.Format(UIAssets.GetString("FriendAltText"), Name, Email, UIAssets.GetString("NotRegistered"));
      }
    }
    #endregion  // Methods
  } // End Class: FriendItemViewModel
} // End Namespace: JalreRio.Bookshelf.ViewModel
