using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using JalreRio.Bookshelf.ViewModel;

namespace JalreRio.Bookshelf.View
{
    /// <summary>
    /// Drag and drop support for any TreeView. The view model creator does the drag
    /// and drop initiation through the PerformDrag and PerformDrop events.
    /// </summary>
    public class TreeViewDragDropManager
    {
        private bool fCanInitDrag;
        private TreeView fTreeView;
        private TreeViewItem fDragItem;
        private Point fPointMouseDown;

        private DragDropViewModel fItemUnderDragCursor;
		public event EventHandler       PerformDrag;
		public event DragEventHandler   PerformDrop;

		public TreeViewDragDropManager(TreeView inControl)
        {
			this.fTreeView = inControl;
			// Drop must be enabled, or DragOver, DragLeave and Drop never fire on the tree.
			if (!fTreeView.AllowDrop)  {
				fTreeView.AllowDrop = true;
			}
            // Preview (tunnelling) events are used so the press and moves are seen before the
            // TreeViewItem handles them for selection.
            fTreeView.PreviewMouseLeftButtonDown += fTreeView_PreviewMouseLeftButtonDown;
            fTreeView.PreviewMouseMove += fTreeView_PreviewMouseMove;
            fTreeView.DragOver += TreeView_DragOver;
            fTreeView.DragLeave += TreeView_DragLeave;
            fTreeView.Drop += TreeView_Drop;
            fCanInitDrag = false;
        }

        /// <summary>
        /// The client can read this object and initialize the drag operation.
        /// </summary>
		public DragDropViewModel ItemToDrag   { get; set; }

        /// <summary>
        /// Hit tests to see if the mouse was over the treeview scrollbar.
        /// </summary>
        private bool IsMouseOverScrollbar
        {
            get
            {
                Point ptMouse = MouseUtilities.GetMousePosition(fTreeView);
                HitTestResult hit = VisualTreeHelper.HitTest(fTreeView, ptMouse);
                if (hit == null) return false;
                DependencyObject obj = hit.VisualHit;

                // Content elements such as text runs are not Visuals, and
                // VisualTreeHelper.GetParent rejects them, so those steps use the logical parent
                // instead.
                while (obj != null)
                {
                    if (obj is ScrollBar) return true;
                    if (obj is Visual || obj is System.Windows.Media.Media3D.Visual3D)
                        obj = VisualTreeHelper.GetParent(obj);
                    else
                        obj = LogicalTreeHelper.GetParent(obj);
                }

                return false;
            }
        }

        /// <summary>
        /// Store the item we are hovering over during a drag operation. For highlighting.
        /// Always clear the previous one.
        /// </summary>
        public DragDropViewModel ItemUnderDragCursor {
            get { return this.fItemUnderDragCursor; }
            private set  {
                // Only the previous item's highlight is cleared here. The new item's IsDropTarget
                // is set by DragOver.
                if (fItemUnderDragCursor != value)  {
                    if (fItemUnderDragCursor != null)  {
                        fItemUnderDragCursor.IsDropTarget = false;
                    }
                    fItemUnderDragCursor = value;
                }
            }
        }

        /// <summary>
        /// We can continue with a drag operation if we get valid input.
        /// </summary>
        private bool CanStartDragOperation
        {
            get
            {
                // If the mouse isn't down, we aren't dragging.
                if (Mouse.LeftButton != MouseButtonState.Pressed) return false;

                // validity checks for the item to drag.
                if (!fCanInitDrag) return false;
                if (fDragItem == null) return false;

                // if still here, success.
                return true;
            }
        }


        void fTreeView_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Don't let mouse down events in the scrollbar set up the drag operation.
            // This prevents possible problems if someone grabs the thumb and starts a drag.
            if (IsMouseOverScrollbar)
            {
                fCanInitDrag = false;
                return;
            }

            // Reset on every press so state from an earlier press can never start a drag.
            fCanInitDrag = false;
            TreeViewItem tvi = FindAncestor<TreeViewItem>((DependencyObject)e.OriginalSource);
            if (tvi != null)
            {
                DragDropViewModel vm = tvi.DataContext as DragDropViewModel;
                if (vm != null)  {
                    // Only items whose view model allows it can start a drag.
                    this.fCanInitDrag = vm.AllowDrag;
                }
            }

            // After all work, if the can init state hasn't been cancelled, remember the drag item
            // and the mouse position.
            if (fCanInitDrag)
            {
                this.fPointMouseDown = MouseUtilities.GetMousePosition(fTreeView);
                fDragItem = tvi;
            }
            else
            {
                this.fPointMouseDown = new Point(-10000, -10000);   // make it invalid.
                fDragItem = null;
            }
        }

        void fTreeView_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (!CanStartDragOperation) return;

            var currentItem = FindAncestor<TreeViewItem>((DependencyObject)e.OriginalSource);

            // Don't actually drag item on the same item as where the drag began.
            if (currentItem == fDragItem) return;

            // get the data object used by our client (viewmodel)
            this.ItemToDrag = this.fDragItem.DataContext as DragDropViewModel;
                  
            // Perform helper and client interactions
            if (this.ItemToDrag != null)
            {
            	// A PerformDrag handler may run a blocking DoDragDrop. ItemToDrag is cleared only
            	// after it returns.
            	InitializeDragOperation();
                PerformDragOperation();
                FinishDragOperation();
            }
        }

        void TreeView_DragOver(object sender, DragEventArgs e)
        {
            // Assigning the property clears the previously hovered item's highlight.
            ItemUnderDragCursor = FindItemUnderCursor((DependencyObject)e.OriginalSource);

            // if we are hovering over nothing, no can do.
            if (ItemUnderDragCursor == null)
            {
                e.Effects = DragDropEffects.None;
            }
            else if (ItemUnderDragCursor.AllowDrop)  {
                e.Effects = DragDropEffects.Copy | DragDropEffects.Link;
                ItemUnderDragCursor.IsDropTarget = true;
            }
            else {
                e.Effects = DragDropEffects.None;
                ItemUnderDragCursor.IsDropTarget = false;
            }

            // Marked handled so the effects chosen here are the ones reported to the drag source.
            e.Handled = true;
        }

        void TreeView_DragLeave(object sender, DragEventArgs e)
        {
            // DragLeave also fires when moving between elements inside the tree, so the highlight
            // is cleared only when the pointer is outside the tree's bounds.
            if (!IsMouseOver(fTreeView))
            {
                ItemUnderDragCursor = null;
            }
        }

        void TreeView_Drop(object sender, DragEventArgs e)
        {
            // If there is no item under the drag cursor, drop is invalid.
            if (ItemUnderDragCursor == null)  return;

            // If the drop item is marked as not droppable, outie.
            if (!ItemUnderDragCursor.AllowDrop) {
                ItemUnderDragCursor = null;
                return;
            }

			PerformDropOperation(e);
        }

		#region restated helper methods

		/// <summary>
		/// Prepares the drag operation; no further drag starts until the next mouse down.
		/// </summary>
		protected void InitializeDragOperation()
		{
			// Clearing the flag stops moves during or after this drag from starting another until
			// the next mouse down.
			fCanInitDrag = false;
		}

		protected void PerformDragOperation()
		{
			if (PerformDrag != null)  {
				PerformDrag(this, System.EventArgs.Empty);
			}
		}

		/// <summary>
		/// Clears the item to drag once the drag operation is over.
		/// </summary>
		protected void FinishDragOperation()
		{
			this.ItemToDrag = null;
		}

		/// <summary>
		/// if things worked out, give the client code a chance to hear about the result. also
		/// give the client the drag event args in case it wants to check clipboard data.
		/// </summary>
		/// <param name="e">The drag event args of the drop.</param>
		protected void PerformDropOperation(DragEventArgs e)
		{
			if (PerformDrop != null)  {
				PerformDrop(this, e);
			}
			// Cleared after the handlers run so they can still read the target, and the highlight
			// is removed afterwards.
			ItemUnderDragCursor = null;
		}

				
        private bool IsMouseOver(Visual target)
        {
            if (target == null)  return false;
            // Find the bounds of the element.
            Rect bounds = VisualTreeHelper.GetDescendantBounds(target);

            // Hit test the mouse position to see if it is over the element.
            Point mousePos = MouseUtilities.GetMousePosition(target);
            // Both the bounds and the mouse position are in the target's own coordinates, so they
            // compare directly.
            return bounds.Contains(mousePos);
        }


        /// <summary>
        /// Given a dependency object, find parent 'type' behind it.
        /// </summary>
        /// <typeparam name="T">The type of ancestor to look for.</typeparam>
        /// <param name="currNode">The node to start from.</param>
        /// <returns>The node itself or its nearest ancestor of type T, or null.</returns>
        private T FindAncestor<T>(DependencyObject currNode) where T : DependencyObject
        {
            if (currNode == null)  return null;
            T correctlyTyped = currNode as T;
            if (correctlyTyped != null) return correctlyTyped;
            // Recursion depth equals the node's depth in the tree. The starting node itself is
            // returned when it already has type T.
            return FindAncestor<T>(GetParent(currNode));
        }

        private DependencyObject GetParent(DependencyObject obj)
        {
            if (obj == null) return null;

            ContentElement ce = obj as ContentElement;

            if (ce != null)
            {
                // For content elements the content host is preferred. A FrameworkContentElement
                // without one falls back to its logical Parent.
                DependencyObject parent = ContentOperations.GetParent(ce);
                if (parent != null) return parent;

                FrameworkContentElement fce = ce as FrameworkContentElement;
                return fce != null ? fce.Parent : null;
            }
            return VisualTreeHelper.GetParent(obj);
        }

        private TreeItemViewModel FindItemUnderCursor(DependencyObject src)
        {
            TreeItemViewModel returnValue = null;
            TreeViewItem tvi = FindAncestor<TreeViewItem>(src);
            if (tvi != null)
                returnValue = tvi.DataContext as TreeItemViewModel;

            return returnValue;
        }

        #endregion
    }
}
