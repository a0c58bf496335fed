using System;
using System.Text.RegularExpressions;

namespace TE
{
    /// <summary>
    /// A set of functions for escaping and unescaping CSV strings.
    /// </summary>
    /// <remarks>
    /// This follows the CSV spec at http://tools.ietf.org/html/rfc4180 .
    /// </remarks>
    public static class Csv
    {
        private const string QUOTE = "\"";
        private const string ESCAPED_QUOTE = "\"\"";
        static char[] CHARACTERS_THAT_MUST_BE_QUOTED = { ',', '"', '\n' };

        /// <summary>
        /// Escapes a string according to the CSV spec.
        /// </summary>
        /// <param name="s">The string to escape.</param>
        /// <returns>The string in escaped form.</returns>
        /// <remarks>
        /// If the string contains no CSV metacharacters it is returned as-is.
        /// If the string contains CSV metacharacters then it is quoted.
        /// Any quotes already within the string are replaced with two sets of quotes.
        /// </remarks>
        public static string Escape(string s)
        {
            if (s.Contains(QUOTE))
                s = s.Replace(QUOTE, ESCAPED_QUOTE);

            
            if (s.IndexOfAny(CHARACTERS_THAT_MUST_BE_QUOTED) > -1)
                s = QUOTE + s + QUOTE;

            return s;
        }

        /// <summary>
        /// Unescapes a string according to CSV rules.
        /// </summary>
        /// <param name="s">The string to unescape.</param>
        /// <returns>The string in unescaped form.</returns>
        /// <remarks>
        /// All quote characters must be doubled.
        /// If a sting has quotes at the start and end
        /// they are removed. For example:
        /// <code>"Hello ""World""" becomes Hello "World"</code>.
        /// </remarks>
        public static string Unescape(string s)
        {
            if (s.Length > 1 && s.StartsWith(QUOTE) && s.EndsWith(QUOTE))
            {
                s = s.Substring(1, s.Length - 2);

                if (s.Contains(ESCAPED_QUOTE))
                    s = s.Replace(ESCAPED_QUOTE, QUOTE);
            }
            return s;
        }

        /// <summary>
        /// Splits a string at the commas that lie outside quoted fields.
        /// </summary>
        /// <param name="s">The string to split.</param>
        /// <param name="options">Whether empty fields are left out.</param>
        /// <returns>The fields, still in escaped form.</returns>
        public static string[] Split(string s, StringSplitOptions options)
        {
            // A comma lies outside the quoted fields when an even number of quotes follows it.
            string[] fields = Regex.Split(s, ",(?=(?:[^\"]*\"[^\"]*\")*[^\"]*$)");
            return options == StringSplitOptions.RemoveEmptyEntries ? Array.FindAll(fields, field => field.Length > 0) : fields;
        }
    }
}
