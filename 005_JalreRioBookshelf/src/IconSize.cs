/*
 * Two icon sizes whose values, 16 and 32, can be cast to int and used as the size.
 */
namespace JalreRio.Bookshelf
{
    public enum IconSize
    {
        SMALL = 16,
        LARGE = 32
    }
}
