/*
 * Two search timings, Instant and Delayed, with no behaviour of their own.
 */
namespace JalreRio.Bookshelf.View
{
    public enum SearchMode
    {
        Instant,
        Delayed
    }
}
