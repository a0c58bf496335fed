/*
 * Pairs an INI section name with a key as two public string fields; a default instance holds null
 * in both.
 */
namespace TE
{
    public struct IniSectionKeyPair
    {
        public string Section;
        public string Key;
    }
}
