/*
 * Renders the bound search terms as one line of text, with each non-empty part in bold followed by
 * a localized phrase naming where it is searched and parts joined by " + ". Assigning SearchTerms
 * fires OnSearchTermsChanged, which calls UpdateView to rebuild the text block's inlines from
 * scratch.
 */
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Documents;

using JalreRio.Bookshelf.Base;

namespace JalreRio.Bookshelf.View
{
    /// <summary>
    /// A view which displays a description of a bound MSearchTerms object.
    /// If the MSearchTerms is null or empty, the view is empty.
    /// See the MSearchTerms documentation for the rules about how terms are combined.
    /// </summary>
    public partial class AdvancedSearchView : UserControl
    {
        public AdvancedSearchView()
        {
            InitializeComponent();
        }

        public MSearchTerms SearchTerms
        {
            get { return (MSearchTerms) GetValue(SearchTermsProperty); }
            set { SetValue(SearchTermsProperty, value); }
        }

        /// <summary>
        /// The default is a single MSearchTerms instance shared by every view. The callback runs
        /// only when a different value is set, so changing the bound object in place does not
        /// refresh the text.
        /// </summary>
        public static readonly DependencyProperty SearchTermsProperty =
            DependencyProperty.Register("SearchTerms",
                typeof (MSearchTerms),
                typeof (AdvancedSearchView),
                new PropertyMetadata(new MSearchTerms(), OnSearchTermsChanged));

        private static void OnSearchTermsChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            // The callback is static, so it recovers the view instance from the sender before
            // rebuilding.
            AdvancedSearchView view = o as AdvancedSearchView;
            if (null != view)
            {
                view.UpdateView();
            }
        }

        private void UpdateView()
        {
            // Clearing first keeps an earlier description from lingering, so null or empty terms
            // leave the view blank.
            fTextBlock.Inlines.Clear();

            MSearchTerms searchTerms = SearchTerms;

            if (null == searchTerms || searchTerms.IsEmpty())
            {
                return;
            }

            //  show search terms
            bool doContent = true;
            bool doNotes = true;

            // The first part is the first non-empty field, in the order title/author, content,
            // note. The else branch shows Note without checking its length.
            if (searchTerms.TitleAuthor.Length > 0)
            {
                fTextBlock.Inlines.Add(new Bold(new Run(searchTerms.TitleAuthor)));
                fTextBlock.Inlines.Add(new Run(UIAssets.GetString("InTitleOrAuthor")));
            }
            else if (searchTerms.Content.Length > 0)
            {
                // Content is already shown as the first part, so the later content step is
                // skipped.
                doContent = false;
                fTextBlock.Inlines.Add(new Bold(new Run(searchTerms.Content)));
                fTextBlock.Inlines.Add(new Run(UIAssets.GetString("InsideBooks")));
            }
            else
            {
                doContent = false;
                doNotes = false;
                fTextBlock.Inlines.Add(new Bold(new Run(searchTerms.Note)));
                fTextBlock.Inlines.Add(new Run(UIAssets.GetString("InsideNotes")));
            }

            if (doContent && searchTerms.Content.Length > 0)
            {
                fTextBlock.Inlines.Add(new Run(" + "));
                fTextBlock.Inlines.Add(new Bold(new Run(searchTerms.Content)));
                fTextBlock.Inlines.Add(new Run(UIAssets.GetString("InsideBooks")));
            }
            else if (doNotes && searchTerms.Note.Length > 0)
            {
                // Clearing doNotes stops the final step from adding the note a second time. With
                // only title and note set, the note is added here and the last block is skipped.
                doNotes = false;
                fTextBlock.Inlines.Add(new Run(" + "));
                fTextBlock.Inlines.Add(new Bold(new Run(searchTerms.Note)));
                fTextBlock.Inlines.Add(new Run(UIAssets.GetString("InsideNotes")));
            }

            // This step is reached with a note still pending only after content was added. For
            // example, all three fields set gives "A in title or author + B inside books + C
            // inside notes".
            if (doNotes && searchTerms.Note.Length > 0)
            {
                fTextBlock.Inlines.Add(new Run(" + "));
                fTextBlock.Inlines.Add(new Bold(new Run(searchTerms.Note)));
                fTextBlock.Inlines.Add(new Run(UIAssets.GetString("InsideNotes")));
            }
        }

        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return new AdvancedSearchViewAutomationPeer(this);
        }
    }
}
