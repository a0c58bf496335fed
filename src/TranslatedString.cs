/*
 * A translation key that gives its text from TranslationManager whenever it is turned into a string.
 */
namespace TE
{
    public class TranslatedString
    {
        public readonly string Key;

        public TranslatedString(string key)
        {
            this.Key = key;
        }

        public override string ToString()
        {
            return TranslationManager.Get(Key);
        }
    }
}
