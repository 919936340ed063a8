using System;
using System.Diagnostics;
using System.Windows;
using JalreRio.Bookshelf.Base;

namespace JalreRio.Bookshelf.ViewModel {
    /// <summary>
    /// TOCItemViewModel of a PictureBook
    /// </summary>
    public class PictureBookTOCItemViewModel : TableOfContentsItemViewModel {

        protected readonly MPDFOutlineNode fNode;

        /// <summary>
        /// Builds PictureBookTOCItemViewModel with given node representing a MPDFOutlineNode
        /// </summary>
        /// <param name="node">MPDF outline node to build TOC item</param>
        public PictureBookTOCItemViewModel(MPDFOutlineNode node)
            : this(node, null) {
        }
        /// <summary>
        /// Builds PictureBookTOCItemViewModel with given node representing a MPDFOutlineNode
        /// </summary>
        /// <param name="node">MPDF outline node to build TOC item</param>
        /// <param name="parent">Parent TreeItemViewModel</param>
        public PictureBookTOCItemViewModel(MPDFOutlineNode node, TreeItemViewModel parent)
            : base(parent) {
            AllowDrag = true;
            fNode = node;
            // LoadData reads fNode, so it must run after the assignment above. A null node throws
            // here.
            LoadData();
            if (node.HasChildren()) {
                // A placeholder child lets the tree show an expander before the children load.
                // LoadChildren clears it when it builds the real children.
                fChildren.Add(TreeItemViewModel.Placeholder);
            }
        }
        #region TableItemViewModel implementation
        /// <summary>
        /// Return location of TOC item 
        /// </summary>
        /// <returns>position of item</returns>
        public override int Location {
            get {
                // Without a node, the base location is used.
                return (this.fNode == null) ? base.Location : fNode.GetLocation().Position;
            }
        }

        /// <summary>
        /// Get page of item
        /// </summary>
        public override string Page {
            get {
                return (fNode == null) ? base.Page : fNode.GetPageLabel();
            }
        }

        public MPDFOutlineNode Data {
            get {
                return fNode;
            }
        }
        #endregion

        #region TreeItemViewmodel/Lazy Load implementation
        /// <summary>
        /// Loads Child items and Builds PictureBookTOCItemViewModel 
        /// </summary>
        public override void LoadChildren() {
            try {
                if (this.fNode.HasChildren()) {
                    // This removes the placeholder and any earlier children, so repeated loads
                    // rebuild the list instead of appending duplicates.
                    this.fChildren.Clear();
                    foreach (var child in fNode.Children) {
                        var item = new PictureBookTOCItemViewModel(child, this);
                        // pass on show pages action
                        item.ShowPage = ShowPage;
                        // Each child's expansion changes are routed to this item's
                        // NotifyIsExpandedChanged, so nested changes reach this level.
                        item.IsExpandedChanged += NotifyIsExpandedChanged;
                        this.fChildren.Add(item);
                        // if node contains PART roletype then expand it
                        if (item.HasChildren && child.GetRoleType() == MPDFOutlineRole.Part) {
                            // HasChildren condition is needed to ensure UI is updated
                            // otherwise the top-level part is not exanded by default 
                            item.IsExpanded = true;
                        }
                    }
                }

            } catch (Exception e) {
                // Failures are only traced. Children added before the error stay, so the list can
                // be left partly filled and without its placeholder.
                Trace.WriteLine("LoadChildren error: " + e.ToString());
            }
        }
        #endregion

        #region Private methods

        /// <summary>
        /// Loads node data and initializes instance variable
        /// </summary>
        private void LoadData() {
            this.fTitle = fNode.GetOutlineText();
            // PRODUCT and CHAPTER share the chapter icon. Any role not listed gets the UNKNOWN
            // icon rather than none.
            switch (fNode.GetRoleType()) {
                case MPDFOutlineRole.Book:
                case MPDFOutlineRole.Chapter:
                    fImage = ImageResource.Instance.GetImage(NavTreeIcon.ChapterIcon, IconSize.SMALL);
                    break;
                case MPDFOutlineRole.Part:
                    fImage = ImageResource.Instance.GetImage(NavTreeIcon.CLOSED_CHAPTER, IconSize.SMALL);
                    break;
                case MPDFOutlineRole.Page:
                    fImage = ImageResource.Instance.GetImage(NavTreeIcon.PageIcon, IconSize.SMALL);
                    break;
                default:
                    fImage = ImageResource.Instance.GetImage(NavTreeIcon.UNKNOWN, IconSize.SMALL);
                    break;
            }

        }
        #endregion
    }
}
