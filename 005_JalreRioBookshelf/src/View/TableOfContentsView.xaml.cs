using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Automation.Peers;
using System.Windows.Automation;
using System.Windows.Controls.Primitives;
using JalreRio.Bookshelf;
using JalreRio.Bookshelf.View;
using JalreRio.Bookshelf.Base;
using JalreRio.Bookshelf.ViewModel;

namespace JalreRio.Bookshelf.View
{
    /// <summary>
    /// Interaction logic for TableOfContentsView.xaml
    /// </summary>
    public partial class TableOfContentsView : UserControl
    {
        TreeViewDragDropManager fDragDropMgr;

        public TableOfContentsView()
        {
        	InitializeComponent();
            // Created after InitializeComponent because fTOCView is null before then.
            fDragDropMgr = new TreeViewDragDropManager(this.fTOCView);
            fDragDropMgr.PerformDrag += fDragDropMgr_PerformDrag;
		}

		void fDragDropMgr_PerformDrag(object sender, System.EventArgs e)
		{
			// Exceptions are logged and swallowed so a failed drag cannot escape into the tree's
			// mouse-move handling.
			try{
				// further checks
				LormeFenTOCItemViewModel lormeFenItem = this.fDragDropMgr.ItemToDrag as LormeFenTOCItemViewModel;
				// Each type is tested on its own, so an item matching none of them starts no drag.
				if (lormeFenItem != null)  {
					OnTOCPerformDragForLormeFen(lormeFenItem);
				}
				PictureBookTOCItemViewModel pictureBookItem = this.fDragDropMgr.ItemToDrag as PictureBookTOCItemViewModel;
				if (pictureBookItem != null)  {
					OnTOCPerformDragForPictureBook(pictureBookItem);
				}
				TableOfContentsSearchItemViewModel searchItem = this.fDragDropMgr.ItemToDrag as TableOfContentsSearchItemViewModel;
				if (searchItem != null)  {
					OnTOCPerformDragForSearchItem(searchItem);
				}
			}catch(Exception exc)  {
				Trace.WriteLineIf(Constants.TSwitch.TraceError, exc.ToString() +"\n"+ exc.StackTrace, Constants.Exceptions);
			}
		}

		#region data object load on drag operation started, for vital / pic / other types

		void OnTOCPerformDragForLormeFen(LormeFenTOCItemViewModel vm)
        {
            // Create a DataObject to represent this node
            DataObject bookMarkData = new DataObject();
            // autoConvert lets the title also be offered in the other text formats.
            // "UniformResourceLocator" carries the link for drop targets that make shortcuts.
            bookMarkData.SetData(DataFormats.Text, vm.Data.Title, true);
            bookMarkData.SetData("UniformResourceLocator", vm.Data.URL);

            // dependency object = hwnd, object = node data object above, let the client keep track of state
            DragDrop.DoDragDrop(fTOCView, bookMarkData, DragDropEffects.Copy | DragDropEffects.Link);
        }

        void OnTOCPerformDragForPictureBook(PictureBookTOCItemViewModel vm)
        {
            // Create a DataObject to represent this node
            DataObject bookMarkData = new DataObject();
        	string txt = vm.Data.GetOutlineText();
        	string url = vm.Data.GetURL();
            bookMarkData.SetData(DataFormats.Text, txt, true);
            bookMarkData.SetData("UniformResourceLocator", url);

            // dependency object = hwnd, object = node data object above, let the client keep track of state
            DragDrop.DoDragDrop(fTOCView, bookMarkData, DragDropEffects.Copy | DragDropEffects.Link);
        }

        void OnTOCPerformDragForSearchItem(TableOfContentsSearchItemViewModel vm)
        {
			DataObject bookMarkData = new DataObject();
			// Search items without a description are not dragged at all; no drag data is offered.
			if (!String.IsNullOrEmpty(vm.Data.URLDescription))
			{
				bookMarkData.SetData(DataFormats.Text, vm.Data.URLDescription, true);
				bookMarkData.SetData("UniformResourceLocator", vm.Data.URL);
				// dependency object = hwnd, object = node data object above, let the client keep track of state
				DragDrop.DoDragDrop(fTOCView, bookMarkData, DragDropEffects.Copy | DragDropEffects.Link);		
			}
        }

        #endregion

        #region event handling


        void OnTOCSelectedItemChanged(Object sender, RoutedPropertyChangedEventArgs<Object> e)
        {
            TableOfContentsViewModel vm = this.DataContext as TableOfContentsViewModel;
            if (vm != null)  {
                // A selection whose item is not a TreeItemViewModel leaves CurrentItem unchanged.
                TreeItemViewModel tivm = e.NewValue as TreeItemViewModel;
                if (tivm != null)  {
                    vm.CurrentItem = tivm;
                }
            }
        }

        void OnTreeViewItemSelected(Object sender, RoutedEventArgs e)
        {
            // With Virtualing StackPanel the TreeViewItem are recreated as you scroll.
            // We need to stop this on clear focus and selection.
            TreeViewItem tvi = e.OriginalSource as TreeViewItem;
            // Focus is moved only when the tree already holds keyboard focus, so a selection made
            // from code does not pull focus from elsewhere.
            if (tvi != null && fTOCView.IsKeyboardFocusWithin)
            {
                tvi.Focus();
            }
        }

        #endregion

        #region overrrides

        /// <summary>
        /// Supplies the custom automation peer.
        /// </summary>
        protected override System.Windows.Automation.Peers.AutomationPeer OnCreateAutomationPeer()
        {
            return new TableOfContentsViewAutomationPeer(this);
        }
        #endregion
    }


    /// <summary>
    /// custom AP classes and members
    /// </summary>
    public class TableOfContentsViewAutomationPeer : FrameworkElementAutomationPeer
    {
        public TableOfContentsViewAutomationPeer(TableOfContentsView control) : base(control) 
        {}
        
		protected override string GetClassNameCore()
        {
            return "TableOfContentsView";
        }

        protected override System.Windows.Automation.Peers.AutomationControlType GetAutomationControlTypeCore()
        {
            // Both core checks return false, which leaves this pane out of the control and content
            // views of UI Automation.
            return System.Windows.Automation.Peers.AutomationControlType.Pane;
        }

        protected override bool IsContentElementCore()
        {
            return false;
        }

        protected override bool IsControlElementCore()
        {
            return false;
        }
    }
}
