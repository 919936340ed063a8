/*
 * Derives a DRM notice from four flags: whether the copy and print limits were exceeded, and
 * whether copying and printing are enabled. On a real change, each flag setter raises its own
 * notification and then recomputes Description and DRMInEffect through UpdateState. This way both
 * outcomes follow the flags after each change.
 */
using JalreRio.Bookshelf.Base;
using JalreRio.Mvvm;

namespace JalreRio.Bookshelf.ViewModel
{
    public class DRMNotifyViewModel : ViewModelBase
    {
        private bool fCopyDRMExceeded;
        private bool fCopyEnabled;
        private bool fPrintDRMExceeded;
        private bool fPrintEnabled;
        private string fDescription;
        private bool fDRMInEffect;

        /// <summary>
        /// Both enabled flags start true and both exceeded flags start false, so the first
        /// UpdateState lands in the last branch with DRMInEffect false.
        /// </summary>
        public DRMNotifyViewModel()
        {
            fCopyEnabled = true;
            fPrintEnabled = true;
            UpdateState();
        }

        /// <summary>
        /// The equality check stops repeated writes of the same value from raising notifications or
        /// recomputing state. The other three flags behave the same way.
        /// </summary>
        public bool CopyDRMExceeded
        {
            get { return fCopyDRMExceeded; }
            set
            {
                if (value != fCopyDRMExceeded)
                {
                    fCopyDRMExceeded = value;
                    OnPropertyChanged("CopyDRMExceeded");
                    UpdateState();
                }
            }
        }

        public bool CopyEnabled
        {
            get { return fCopyEnabled; }
            set
            {
                if (value != fCopyEnabled)
                {
                    fCopyEnabled = value;
                    OnPropertyChanged("CopyEnabled");
                    UpdateState();
                }
            }
        }

        public bool PrintDRMExceeded
        {
            get { return fPrintDRMExceeded; }
            set
            {
                if (value != fPrintDRMExceeded)
                {
                    fPrintDRMExceeded = value;
                    OnPropertyChanged("PrintDRMExceeded");
                    UpdateState();
                }
            }
        }

        public bool PrintEnabled
        {
            get { return fPrintEnabled; }
            set
            {
                if (value != fPrintEnabled)
                {
                    fPrintEnabled = value;
                    OnPropertyChanged("PrintEnabled");
                    UpdateState();
                }
            }
        }

        /// <summary>
        /// Null and equal values are ignored, so if UIAssets.GetString returns null, the previous
        /// description stays in place.
        /// </summary>
        public string Description
        {
            get { return fDescription; }
            set
            {
                if (value != null && !value.Equals(fDescription))
                {
                    fDescription = value;
                    OnPropertyChanged("Description");
                }
            }
        }

        public bool DRMInEffect
        {
            get { return fDRMInEffect; }
            private set
            {
                if (fDRMInEffect != value)
                {
                    fDRMInEffect = value;
                    OnPropertyChanged("DRMInEffect");
                }
            }
        }

        #region Methods

        /// <summary>
        /// Checks in priority order: both limits exceeded, then the copy limit, then the print
        /// limit, then either feature disabled, and otherwise none. An exceeded limit wins over a
        /// disabled flag; for example, CopyDRMExceeded true with PrintEnabled false gives the
        /// copy-limit text. Only this method changes DRMInEffect.
        /// </summary>
        private void UpdateState()
        {
            if (CopyDRMExceeded && PrintDRMExceeded)
            {
                Description = UIAssets.GetString("DRMCopyAndPrintLimitText");
                DRMInEffect = true;
            }
            else if (CopyDRMExceeded)
            {
                Description = UIAssets.GetString("DRMCopyLimitText");
                DRMInEffect = true;
            }
            else if (PrintDRMExceeded)
            {
                Description = UIAssets.GetString("DRMPrintLimitText");
                DRMInEffect = true;
            }
            else if (!PrintEnabled || !CopyEnabled)
            {
                Description = UIAssets.GetString("DRMNoCopyText");
                DRMInEffect = true;
            }
            else
            {
                Description = "No DRM in Effect";
                DRMInEffect = false;
            }
        }
        #endregion
    }
}
