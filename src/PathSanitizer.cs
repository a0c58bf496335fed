using System.IO;
using System.Linq;

namespace TE
{
    /// <summary>
    /// Makes text usable as a file name.
    /// </summary>
    public static class PathSanitizer
    {
        private static readonly char[] invalidFileNameChars = Path.GetInvalidFileNameChars().Union(new[] { '/', '\\', ':', '*', '?', '"', '<', '>', '|' }).ToArray();

        /// <summary>
        /// Replaces each character that a file name can't hold with the given one.
        /// </summary>
        public static string SanitizeFilename(string fileName, char replacement)
        {
            if (fileName == null)
            {
                return null;
            }
            char[] chars = fileName.ToCharArray();
            for (int i = 0; i < chars.Length; i++)
            {
                if (invalidFileNameChars.Contains(chars[i]))
                {
                    chars[i] = replacement;
                }
            }
            return new string(chars);
        }
    }
}
