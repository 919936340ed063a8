/*
 * Decides which localized license agreement file to show and whether it was already accepted,
 * using a stored user preference flag. The constructor first resolves the file path: it prefers a
 * file for the current UI culture and falls back to the en-US file. It then reads the acceptance
 * flag. The getters only return what was computed then, and AcceptEULA writes the flag back to the
 * preferences.
 */
using System;
using System.IO;

using JalreRio.Mvvm;

using JalreRio.Bookshelf.Base;

namespace JalreRio.Bookshelf.ViewModel
{
    public class EULAViewModel : ViewModelBase
    {
        private String fEULAPath;
        private Boolean fEULAExists; // Is there a EULA at the path?
        private Boolean fEULAAccepted;
        public EULAViewModel()
            : base()
        {
            LoadEULAText();
            // Read once, here; the default false means a user with no stored preference counts as
            // not having accepted.
            fEULAAccepted = MViewerPrefs.Instance.GetBooleanValue("startup.eula_done", false);
        }

        public Boolean EULAExists
        {
            get
            {
                return fEULAExists;
            }
        }

        public Boolean EULAAccepted
        {
            get
            {
                return fEULAAccepted;
            }
        }

        public String EULAPath
        {
            get
            {
                return fEULAPath;
            }
        }

        public void AcceptEULA()
        {
            MViewerPrefs.Instance.SetValue("startup.eula_done", true);
        }

        private void LoadEULAText()
        {
            String uiLocale = System.Threading.Thread.CurrentThread.CurrentUICulture.Name;
            // For a UI culture named fr-FR this gives HelpFolder\EULA.fr-FR.rtf; if that file is
            // missing, the path falls back to EULA.en-US.rtf in the same folder.
            fEULAPath = MOFileRef.HelpFolder + "\\EULA." + uiLocale + ".rtf";
            if (!System.IO.File.Exists(fEULAPath))
            {
                fEULAPath = MOFileRef.HelpFolder + "\\EULA.en-US.rtf";
            }
            // fEULAExists stays false when neither file exists, while fEULAPath still holds the
            // en-US path, so EULAExists must be checked before EULAPath is opened.
            if (File.Exists(fEULAPath))
            {
                fEULAExists = true;
            }
        }
    }
}
