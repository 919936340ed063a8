/*
 * Holds three separate drag-and-drop flags for a bindable item: whether it may be dragged, whether
 * it accepts drops, and whether it is currently the drop target. Each setter stores its value and
 * raises PropertyChanged with the property's name only when the value actually changes, so
 * assigning the same value again sends no notification. TreeItemViewModel derives from it, so
 * every tree node carries these flags.
 */
using JalreRio.Mvvm;

namespace JalreRio.Bookshelf.ViewModel
{
    public class DragDropViewModel : ViewModelBase
    {
        public DragDropViewModel()
        {
        }

        #region AllowDrag Property
        private bool fAllowDrag;
        public bool AllowDrag
        {
            get { return fAllowDrag; }
            set
            {
                if (fAllowDrag != value)
                {
                    fAllowDrag = value;
                    this.OnPropertyChanged("AllowDrag");
                }
            }
        }
        #endregion AllowDrag Property

        #region AllowDrop Property
        private bool fAllowDrop;
        public bool AllowDrop
        {
            get { return fAllowDrop; }
            set
            {
                if (fAllowDrop != value)
                {
                    fAllowDrop = value;
                    this.OnPropertyChanged("AllowDrop");
                }
            }
        }
        #endregion AllowDrop Property

        #region IsDropTarget Property
        private bool fIsDropTarget;
        public bool IsDropTarget
        {
            get { return fIsDropTarget; }
            set
            {
                if (fIsDropTarget != value)
                {
                    fIsDropTarget = value;
                    this.OnPropertyChanged("IsDropTarget");
                }
            }
        }
        #endregion IsDropTarget Property

    }
}
