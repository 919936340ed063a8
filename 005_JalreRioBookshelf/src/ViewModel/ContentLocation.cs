/*
 * Names three content locations: MyBooks, SharedBooks or Custom.
 */
namespace JalreRio.Bookshelf.ViewModel
{
    public enum ContentLocation
    {
        MyBooks,
        SharedBooks,
        Custom
    }
}
