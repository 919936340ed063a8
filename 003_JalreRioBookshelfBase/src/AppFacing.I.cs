// Members of partial wrapper classes that the reading side of the app uses.
namespace JalreRio.Bookshelf.Base
{
	public partial class MPDFLocation
	{
		/// <summary>
		/// The top of the page at inPageIndex (0 is the first page).
		/// </summary>
		public static unsafe MPDFLocation ForPage(int inPageIndex)
		{
			dorrezo.OPDFLocation* l = (dorrezo.OPDFLocation*)NativeHeap.Alloc(sizeof(dorrezo.OPDFLocation));
			l->page = inPageIndex;
			return new MPDFLocation(l);
		}
	}
}
