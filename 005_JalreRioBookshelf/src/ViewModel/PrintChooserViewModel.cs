/*
 * Adapts a print range chooser for binding. It exposes the from/to page labels, the page count,
 * selection printing and the page-limit label, and keeps a collection of preview page view models
 * in step with the chooser's visible pages. Each edit is validated by the chooser. A valid edit is
 * written to the chooser, and SyncFields then clears the error, re-notifies the range properties
 * and rebuilds the previews. An invalid edit only sets ErrorMessage and leaves the chooser's value
 * as it was. All values are read from the chooser; this class keeps only the cached page list, the
 * preview collection and the error text.
 */
#region Using directives

using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text;
using System.Windows;
using System.Windows.Media;

using JalreRio.Bookshelf.Base;

using JalreRio.Mvvm;

#endregion

namespace JalreRio.Bookshelf.ViewModel
    {
    #region PrintChooserViewModel Class

    public class PrintChooserViewModel : ViewModelBase
        {
        #region Fields

        private MPrintRangeChooser fPRC;
        /// <summary>
        /// Created lazily by the VisiblePages getter. LoadVisiblePages goes through that getter
        /// before using the field directly.
        /// </summary>
        private ObservableCollection<PreviewPageViewModel> fVisiblePages;
        /// <summary>
        /// Filled once from the chooser's PageList on first read and never refreshed afterward.
        /// </summary>
        private ReadOnlyCollection<string> fPages;

        private string fErrorMessage;

        #endregion

        #region Constructors

        public PrintChooserViewModel(MPrintRangeChooser prc)
            {
            fPRC = prc;
            LoadVisiblePages();
            }

        #endregion

        #region Properties

        public Color BackColor
            {
            get
                {
                // Recomputed on every read from the current system highlight color.
                return ColorUtil.ChangeLightness(SystemColors.HighlightColor, 0.9);
                }
            }

        public ObservableCollection<PreviewPageViewModel> VisiblePages
            {
            get
                {
                if (fVisiblePages == null)
                    {
                    fVisiblePages = new ObservableCollection<PreviewPageViewModel>();
                    }
                return fVisiblePages;
                }
            }

        public String FromPage
            {
            get
                {
                return fPRC.FromPage;
                }
            set
                {
                // A null value is ignored without setting an error.
                if (value == null)
                    return;

                string error = string.Empty;
                string trim = value.Trim();
                // Even an unchanged label is re-validated while an error is showing. For example,
                // if an error is displayed and the user re-enters the current valid label "5",
                // validation passes and SyncFields clears the error.
                if ((!fPRC.FromPage.Equals(trim)) || HasError)
                    {
                    if (this.fPRC.ValidatePageLabel(trim, out error))
                        {
                        fPRC.FromPage = trim;
                        SyncFields();
                        }
                    else
                        {
                        // On failure the chooser keeps its previous from-page label.
                        ErrorMessage = error;
                        }
                    }
                }
            }

        public int FromIndex
            {
            get { return fPRC.FromIndex; }
            }

        public String ToPage
            {
            get
                {
                return fPRC.ToPage;
                }
            set
                {
                if (value == null)
                    return;

                string error = string.Empty;
                string trim = value.Trim();
                // Follows the same rule as FromPage: an unchanged label is re-checked only while
                // an error is showing.
                if ((!fPRC.ToPage.Equals(trim)) || HasError)
                    {
                    if (this.fPRC.ValidatePageLabel(trim, out error))
                        {
                        fPRC.ToPage = trim;
                        SyncFields();
                        }
                    else
                        {
                        ErrorMessage = error;
                        }
                    }
                }
            }
        public int ToIndex
            {
            get { return fPRC.ToIndex; }
            }

        public int NumberOfPages
            {
            get
                {
                return fPRC.NumberOfPages;
                }
            set
                {
                // Unlike the page labels, an unchanged count is skipped even while an error is
                // showing. The count is validated in its string form.
                string error = string.Empty;
                if (value != fPRC.NumberOfPages)
                    {
                    string pages = value.ToString();
                    if (this.fPRC.ValidateNumberOfPages(pages, out error))
                        {
                        fPRC.NumberOfPages = value;
                        SyncFields();
                        }
                    else
                        {
                        ErrorMessage = error;
                        }
                    }
                }
            }

        public ReadOnlyCollection<string> Pages
            {
            get
                {
                if (fPages == null)
                    {
                    List<string> list = new List<string>();
                    ArrayList mlist = fPRC.PageList;
                    // The untyped PageList is copied element by element, with each entry read as a
                    // string, into a typed read-only list.
                    foreach (string str in mlist)
                        {
                        list.Add(str);
                        }
                    fPages = new ReadOnlyCollection<string>(list);
                    }
                return fPages;
                }
            }

        public int PageCount
            {
            get
                {
                return this.Pages.Count;
                }
            }

        public int MaxPages
            {
            get
                {
                // A positive page limit caps the maximum; otherwise the maximum is the last index
                // plus one. For example, no limit and IndexMax 9 gives 10.
                if (fPRC.PageLimit > 0)
                    return fPRC.PageLimit;
                else
                    return fPRC.IndexMax + 1;
                }
            }

        public bool CanPrintSelection
            {
            get { return fPRC.CanPrintSelection; }
            }

        public bool PrintSelection
            {
            get
                {
                return fPRC.PrintSelection;
                }
            set
                {
                if (fPRC.PrintSelection != value)
                    {
                    fPRC.PrintSelection = value;
                    // PrintSelection is notified here because SyncFields does not raise it.
                    OnPropertyChanged("PrintSelection");
                    SyncFields();
                    }
                }
            }

        public bool HasPageLimit
            {
            get { return fPRC.HasPageLimit; }
            }

        public string DRMLabel
            {
            get
                {
                string limitLabel = string.Empty;
                if (fPRC.HasPageLimit)
                    {
                    // A limit of 1 uses the singular resource string, and any other limit is
                    // formatted into the plural one. For example, a limit of 3 yields
                    // PrintDRMLimit2 with 3 as its argument. Without a page limit the label is
                    // empty.
                    if (fPRC.PageLimit == 1)
                        {
                        limitLabel = UIAssets.GetString("PrintDRMLimit1");
                        }
                    else
                        {
                        limitLabel = string.Format(UIAssets.GetString("PrintDRMLimit2"), fPRC.PageLimit);
                        }
                    }
                return limitLabel;
                }
            }

        public bool HasError
            {
            // The ErrorMessage getter never returns null, so this Equals call always has a target.
            get { return !this.ErrorMessage.Equals(string.Empty); }
            }
        
        public string ErrorMessage
            {
            get
                {
                if (fErrorMessage == null)
                    return string.Empty;
                return fErrorMessage;
                }
            private set
                {
                // Null is ignored, so the error can be cleared only by assigning string.Empty, as
                // SyncFields does. HasError is notified too because it is derived from this value.
                if ((value != null) && (!value.Equals(this.fErrorMessage)))
                    {
                    fErrorMessage = value;
                    OnPropertyChanged("ErrorMessage");
                    OnPropertyChanged("HasError");
                    }
                }
            }

        public bool CanPrint
            {
            get
                {
                return fPRC.CanPrint;
                }
            }
        #endregion

        #region Methods

        /// <summary>
        /// Returns true when the value differs from the current label and fails validation, after
        /// setting ErrorMessage. An unchanged or valid value returns false, and the chooser is
        /// never written.
        /// </summary>
        public bool ValidateToPage(String value)
            {
            string error = string.Empty;
            string trim = value.Trim();
            if (!fPRC.ToPage.Equals(trim) && (!fPRC.ValidatePageLabel(trim, out error)))
                {
                ErrorMessage = error;
                return true;
                }
            return false;
            }

        public bool ValidateFromPage(String value)
            {
            string error = string.Empty;
            string trim = value.Trim();
            if (!fPRC.FromPage.Equals(trim) && (!fPRC.ValidatePageLabel(trim, out error)))
                {
                ErrorMessage = error;
                return true;
                }
            return false;
            }

        #endregion

        #region Private Methods

        private void SyncFields()
            {
            // The error is cleared first so a valid edit removes any earlier message. The four
            // range properties are then notified together so bindings re-read each one from the
            // chooser after any single edit.
            ErrorMessage = string.Empty;

            OnPropertyChanged("FromPage");
            OnPropertyChanged("ToPage");
            OnPropertyChanged("NumberOfPages");
            OnPropertyChanged("CanPrint");

            LoadVisiblePages();
            }

        private void LoadVisiblePages()
            {
            // The collection is cleared and refilled in place rather than replaced, so bindings to
            // VisiblePages stay attached. Preview indexes start at 0 and follow the order of the
            // chooser's visible pages.
            VisiblePages.Clear();
            int i = 0;
            ArrayList pages = fPRC.VisiblePageList;
            foreach (string page in pages)
                {
                fVisiblePages.Add(new PreviewPageViewModel(i++, page, fPRC));
                }
            }

        #endregion
        }

    #endregion

    }
