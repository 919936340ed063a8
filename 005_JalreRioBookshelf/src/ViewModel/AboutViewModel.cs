#region Using directives

using System;
using System.Reflection;
using JalreRio.Mvvm;
using JalreRio.Bookshelf.Base;

#endregion

namespace JalreRio.Bookshelf.ViewModel
{
    internal class AboutViewModel : ViewModelBase
    {
        public AboutViewModel()
        { }

        #region properties

        public string Title
        {
            get { return string.Format(UIAssets.GetString("AboutTitle"), Brand.Instance.BrandName); }
        }


        public string AutomationTitle
        {
            get
            {
                // Wraps the already formatted Title in the DialogTitle format.
                return string.Format(UIAssets.GetString("DialogTitle"), Title);
            }
        }

        public string AppVersion
        {
            get
            {
                string build = string.Empty;
                try
                {
                    build = Assembly.GetExecutingAssembly().GetName().Version.Build.ToString();
                }
                catch (Exception)
                {
                }

                return string.Format(UIAssets.GetString("VersionInfo"), Constants.VersionText,  build);
            }
        }

        public string RegisteredTo
        {
            get
            {
                string regStr;
                string licensedName;
                // Trimming means a name made only of spaces counts as not registered.
                licensedName = MAssetManager.Instance.LicensedUser.Trim();
                if (string.IsNullOrEmpty(licensedName))
                {
                    regStr = UIAssets.GetString("NotRegistered");
                }
                else
                {
                    regStr = string.Format(UIAssets.GetString("RegisteredTo"), licensedName);
                }
                return regStr;
            }
        }

        public string RegisteredEmail
        {
            get
            {
                string email = MAssetManager.Instance.EmailAddress;
                // Null is mapped to an empty string, so binding always gets a non-null value.
                if (string.IsNullOrEmpty(email))
                    return string.Empty;

                return email;
            }
        }

        public string Credits
        {
            get
            {
                return string.Format(UIAssets.GetString("WindowsCredits"), "©");
            }
        }

        public string Copyright
        {
            get
            {
                return string.Format(UIAssets.GetString("Copyright"), "©");
            }
        }

        public string Trademarks
        {
            // Add trademarks
            get
            {
                return Brand.Instance.Trademarks;
            }
        }
        #endregion properties
    }
}
