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
    }
}
