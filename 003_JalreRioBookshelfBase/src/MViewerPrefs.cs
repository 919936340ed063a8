/*
 * Wraps the viewer preferences in a singleton around a native ViewerPrefs pointer that the private
 * constructor fetches. Named string values, the content folder and the preferred language, are
 * read with defaults through GetStringValue and written through SetValue, and Save persists them
 * natively. WritableContentFolderPath tests the configured folder by writing a real file and falls
 * back to the user's books folder.
 */
using System;
using System.Runtime.InteropServices;

namespace JalreRio.Bookshelf.Base {
    public partial class MViewerPrefs : IDisposable {
        public static MViewerPrefs Instance {
            get {
                if (fInstance == null) {
                    throw new NullReferenceException();
                }
                return fInstance;
            }
        }

        unsafe public void Save() { Module1.SaveViewerPrefs(fPrefs); }

        /// <summary>
        /// The path to the folder that books are installed to.
        /// This could be in the shared folder or the local user's folder.
        /// </summary>
        public string DefaultContentFolderPath {
            get { return GetStringValue("DefaultContentFolder", MOFileRef.SharedBooksFolder); }
            set { SetValue("DefaultContentFolder", value); }
        }

        /// <summary>
        /// The path to a folder you are able to install to.
        /// If the value of DefaultContentFolderPath isn't writable,
        /// we return the user's own books folder instead
        /// </summary>
        public string WritableContentFolderPath {
            get {
                System.IO.StreamWriter sw;
                // Same key and default as DefaultContentFolderPath; if the value already equals
                // UserBooksFolder, it is returned without a write test.
                string t = GetStringValue("DefaultContentFolder", MOFileRef.SharedBooksFolder);
                if (t.Equals(MOFileRef.UserBooksFolder))
                    return t; 
                if (System.IO.Directory.Exists(t)) {
                    // Probes by deleting any leftover FileWriteTest.txt, writing one line and
                    // deleting it again; any exception, such as access denied, is swallowed and
                    // falls through to UserBooksFolder. A folder that does not exist skips the
                    // probe and gets the same fallback.
                    try {
                        string s = t + @"\FileWriteTest.txt";
                        if (System.IO.File.Exists(s)) {
                            System.IO.File.Delete(s);
                        }
                        sw = new System.IO.StreamWriter(System.IO.File.OpenWrite(s));
                        sw.WriteLine("Write test successful.");
                        sw.Close();
                        if (System.IO.File.Exists(s)) {
                            System.IO.File.Delete(s);
                        }
                        return t;
                    } catch (Exception) {
                    }
                }
                return MOFileRef.UserBooksFolder;
            }
        }

        public string PreferredLanguage {
            get { return GetStringValue("PreferredLanguage", "en-US"); }
            set { SetValue("PreferredLanguage", value); }
        }

        /// <summary>
        /// Private so that only the static initializer builds the instance; the debug flag always
        /// starts false because it is not read from stored preferences.
        /// </summary>
        unsafe private MViewerPrefs() {
            fPrefs = Module1.ViewerPrefsInstance();
            fBookshelfDebug = false;
        }
        private bool fBookshelfDebug;
        public bool BookshelfDebug {
			[return: MarshalAs(UnmanagedType.U1)] get { return fBookshelfDebug; }
			[param: MarshalAs(UnmanagedType.U1)] set  { fBookshelfDebug = value; }
        }
    

        private static bool fFinalized = false;
        
        private static readonly MViewerPrefs fInstance = new MViewerPrefs();

        unsafe private ViewerPrefs *fPrefs;

        private void Destroy() { fFinalized = true; }
        private void FinalizeInstance() { fFinalized = true; }
		public void Dispose() { Dispose(true); GC.SuppressFinalize(this);}
        /// <summary>
        /// Both paths only set the static fFinalized flag.
        /// </summary>
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing) {
			if (disposing) {
				Destroy();
			} else {
				FinalizeInstance();
			}
		}
    }
}
