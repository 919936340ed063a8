/*
 * Holds one print-preview page: its index, its text and the range chooser passed in at
 * construction, exposed as read-only properties.
 */
using JalreRio.Bookshelf.Base;
namespace JalreRio.Bookshelf.ViewModel
{
    public class PreviewPageViewModel : JalreRio.Mvvm.ViewModelBase
    {
        private int fPageIndex;
        private string fPageText;
        private MPrintRangeChooser fPRC;

        /// <summary>
        /// These values never change after construction.
        /// </summary>
        public PreviewPageViewModel(int index, string text, MPrintRangeChooser prc)
        {
            fPageIndex = index;
            fPageText = text;
            fPRC = prc;
        }

        public int PageIndex { get { return fPageIndex; } }
        public string PageText { get { return fPageText; } }
        public MPrintRangeChooser PrintChooser { get { return fPRC; } }
    }
}
