/*
 * Builds the outline tree, chapter list and search-result tree for a picture book by overriding
 * hooks of TableOfContentsViewModel. The outline root arrives later through SetTOCRoot, which
 * disposes any previous root before calling Reset. ApplySearchTerms runs the book's search and
 * stores the outcome in SearchResults. HasSearchResults, BookHitCount and LoadSearch all read that
 * stored result. LoadNormal and LoadSearch each replace RootItems with a fresh read-only list,
 * even when building the list fails part-way.
 */
#region Using directives

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using Constants = JalreRio.Bookshelf.Base.Constants;

using JalreRio.Bookshelf.Base;
using JalreRio.Bookshelf.View;

using JalreRio.Mvvm;
using JalreRio.Mvvm.WeakEvents;

#endregion

namespace JalreRio.Bookshelf.ViewModel
    {
    #region PictureBookTOCViewModel Class

    public class PictureBookTOCViewModel : TableOfContentsViewModel
        {
        #region Fields

        /// <summary>
        /// This view model owns the outline root and disposes it when a new root replaces it.
        /// </summary>
        private MPDFOutlineNode fTOCRoot;
        private MVBKPictureBook fPictureBook;
        private static readonly PropertyChangedEventArgs sfSearchResultsChangedEventArgs = ObservableHelper.CreateArgs<PictureBookTOCViewModel>(x => x.SearchResults);
        private MPictureBookSearchResults fSearchResults;

        #endregion

        #region Constructors

        public PictureBookTOCViewModel(MVBKPictureBook inBook)
            {
            this.fPictureBook = inBook;
            // The page-number setting is taken from the book once, here, and copied to each item
            // as it is created.
            this.ShowPageNumbers = this.fPictureBook.HasPageNumbers;
            }

        #endregion

        #region Properties

        public void SetTOCRoot(MPDFOutlineNode inRoot)
            {
            // The previous root is disposed before being replaced, so callers must not keep using
            // a root after passing a new one in.
            if (fTOCRoot != null)
                fTOCRoot.Dispose();

            fTOCRoot = inRoot;

            // Reset is called after the field is assigned so that it sees the new root. The status
            // notification follows.
            this.Reset();

            NotifyPropertyChanged(sfStatusChangedEventArgs);
            }

        public override bool HasSearchResults
            {
            get { return this.fSearchResults != null; }
            }


        public override string ISBN
            {
            get { return fPictureBook.ISBN; }
            }


        public override MPictureBookSearchResults PictureBookSearchResults
            {
            get { return fSearchResults; }
            }


        /// <summary>
        /// When search results exist, the hit count comes from them; otherwise the base class value
        /// is used.
        /// </summary>
        public override int BookHitCount
            {
            get
                {
                if (fSearchResults != null)
                    {
                    return fSearchResults.CountResults();
                    }
                return base.BookHitCount;
                }
            }

        public MPictureBookSearchResults SearchResults
            {
            get
                {
                return this.fSearchResults;
                }
            set
                {
                // The comparison is by reference, so assigning the same instance raises no
                // notification.
                if (this.fSearchResults != value)
                    {
                    fSearchResults = value;
                    NotifyPropertyChanged(sfSearchResultsChangedEventArgs);
                    }
                }
            }


        #endregion

        #region Public Methods

        protected override void CopyOutlineLink()
            {
            // Any exception, for example from clipboard access, is traced and swallowed so copying
            // a link never throws out of the command.
            try
                {
                PictureBookTOCItemViewModel iv = this.CurrentItem as PictureBookTOCItemViewModel;
                // Only picture-book outline items carry data with a copyable URL. Any other
                // current item, or none, falls back to the base behavior.
                if (iv != null)
                    {
                    Clipboard.SetData(DataFormats.Text, iv.Data.GetCopyableURL());
                    }
                else
                    {
                    base.CopyOutlineLink();
                    }
                }
            catch (Exception ex)
                {
                Trace.WriteLineIf(Constants.TSwitch.TraceError, ex.ToString() + "\n" + ex.StackTrace, Constants.Exceptions);
                }
            }

        protected override void ApplySearchTerms()
            {
            // Null or empty terms clear the results instead of searching. Both cases end with
            // Reset and a status notification so bindings re-read the state.
            if (SearchTerms == null || SearchTerms.IsEmpty())
                {
                this.SearchResults = null;
                }
            else
                {
                this.SearchResults = fPictureBook.Search(this.SearchTerms.Content);
                }
            this.Reset();
            NotifyPropertyChanged(sfStatusChangedEventArgs);
            }

        protected override void LoadNormal()
            {
            List<TreeItemViewModel> rootItems = new List<TreeItemViewModel>();
            try
                {
                if (fTOCRoot != null)
                    {
                    foreach (MPDFOutlineNode nav in fTOCRoot.Children)
                        {
                        var tvm = new PictureBookTOCItemViewModel(nav);
                        tvm.ShowPage = this.ShowPageNumbers;
                        tvm.IsExpandedChanged += OnTOCIsExpandedChanged;
                        rootItems.Add(tvm);

                        // Only top-level chapters that have children are expanded here; other
                        // top-level nodes keep their default state.
                        if (tvm.HasChildren && nav.GetRoleType() == MPDFOutlineRole.Chapter)
							{
							tvm.IsExpanded = true;
							}
                        }
                    }
                }
            catch (Exception ex)
                {
                Trace.WriteLine("Load normal error: " + ex.ToString());
                }

            // This assignment is outside the try block, so an exception part-way through still
            // publishes the items built before it.
            this.RootItems = new ReadOnlyCollection<TreeItemViewModel>(rootItems);
            }

        protected override void LoadChapterList()
            {
            // With no root, or a root with no children, ChapterList is left as it was rather than
            // cleared.
            if ((this.fTOCRoot != null) && fTOCRoot.Children.Count > 0)
                {
                List<OptionViewModel<int>> list = new List<OptionViewModel<int>>();

                LoadChapterItems(list, fTOCRoot.Children);
                this.ChapterList = new ReadOnlyCollection<OptionViewModel<int>>(list);
                }
            }

        /// <summary>
        /// Recursive walk: chapters and appendices each add an option holding their title and
        /// position, but only chapters are descended into. For example, Chapter A containing
        /// Chapter A1 and a child of another role yields A and then A1, and the other child is
        /// skipped along with everything under it. Children of an appendix are never listed.
        /// </summary>
        private void LoadChapterItems(List<OptionViewModel<int>> list, List<MPDFOutlineNode> items)
            {
            foreach (MPDFOutlineNode nav in items)
                {
                if ((nav.GetRoleType() == MPDFOutlineRole.Appendix) || (nav.GetRoleType() == MPDFOutlineRole.Chapter))
                    {
                    OptionViewModel<int> ovm = new OptionViewModel<int>(nav.GetOutlineText(), nav.GetLocation().Position);
                    list.Add(ovm);
                    }
                if (nav.GetRoleType() == MPDFOutlineRole.Chapter)
                    {
                    LoadChapterItems(list, nav.Children);
                    }
                }
            }

        protected override void LoadSearch()
            {
            List<TreeItemViewModel> rootItems = new List<TreeItemViewModel>();
            try
                {
                // The book, the current terms and the stored results are combined into result
                // rows, and each row becomes one top-level tree item.
                fSearchRoot = MContentSearchResults.Create(this.fPictureBook, this.SearchTerms, this.SearchResults);
                if (fSearchRoot != null)
                    {
                    foreach (MContentSearchResultRow row in fSearchRoot.Results)
                        {
                        var tvm = new TableOfContentsSearchItemViewModel(row);
                        tvm.ShowPage = this.ShowPageNumbers;
						tvm.IsExpandedChanged += OnTOCIsExpandedChanged;
                        rootItems.Add(tvm);
                        }
                    }
                }
            catch (Exception ex)
                {
                Trace.WriteLine("Load search error: " + ex.ToString());
                }

            this.RootItems = new ReadOnlyCollection<TreeItemViewModel>(rootItems);
            }
        #endregion
        }

    #endregion
    }
