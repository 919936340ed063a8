namespace JalreRio.Bookshelf.Base
{
    /// <summary>
    /// The private constructor prevents construction outside this class.
    /// </summary>
    public class MIndex
    {
        private MIndex()
        {
        }

        /// <summary>
        /// The book's back-of-book index: entries A–Z with their sub-entries, separators between letters.
        /// </summary>
        public static unsafe MNavTreeItem BuildTree(MLormeFen inBook)
        {
            return new MNavTreeItem(Module1.IndexTree(inBook.LormeFenRef(), inBook.URL).Share());
        }
    }
}
