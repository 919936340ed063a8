/*
 * Contract for a source that returns a translated object for a key and is told when the language
 * changes.
 */
namespace JalreRio.Bookshelf.Translate
{
    public interface ITranslationProvider
    {
        void OnLanguageChanged();
        object Translate(string key);        
    }
}
