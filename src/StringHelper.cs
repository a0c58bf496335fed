using System;
using System.Text;

namespace TE
{
    /// <summary>
    /// String encodings used by the serializers.
    /// </summary>
    public static class StringHelper
    {
        const char ESCAPE_CHAR = '\\';

        /// <summary>
        /// Escapes a string so that it holds no line breaks, tabs or '/' (the serializers' line and list
        /// separators): '\' becomes "\\", a new line "\n", a carriage return "\r", a tab "\t" and '/' "\s".
        /// </summary>
        public static string EncodeEscaped(string s)
        {
            if (s == null)
            {
                return null;
            }
            StringBuilder sb = new StringBuilder(s.Length);
            foreach (char c in s)
            {
                switch (c)
                {
                    case ESCAPE_CHAR: sb.Append(ESCAPE_CHAR).Append(ESCAPE_CHAR); break;
                    case '\n': sb.Append(ESCAPE_CHAR).Append('n'); break;
                    case '\r': sb.Append(ESCAPE_CHAR).Append('r'); break;
                    case '\t': sb.Append(ESCAPE_CHAR).Append('t'); break;
                    case '/': sb.Append(ESCAPE_CHAR).Append('s'); break;
                    default: sb.Append(c); break;
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Reverses EncodeEscaped.
        /// </summary>
        public static string DecodeEscaped(string s)
        {
            if (s == null)
            {
                return null;
            }
            StringBuilder sb = new StringBuilder(s.Length);
            for (int i = 0; i < s.Length; i++)
            {
                char c = s[i];
                if (c == ESCAPE_CHAR && i + 1 < s.Length)
                {
                    i++;
                    switch (s[i])
                    {
                        case 'n': sb.Append('\n'); break;
                        case 'r': sb.Append('\r'); break;
                        case 't': sb.Append('\t'); break;
                        case 's': sb.Append('/'); break;
                        default: sb.Append(s[i]); break;
                    }
                }
                else
                {
                    sb.Append(c);
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// The UTF-8 bytes of the string as Base64.
        /// </summary>
        public static string EncodeToBase64(string s)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(s));
        }

        public static string DecodeFromBase64(string s)
        {
            return Encoding.UTF8.GetString(Convert.FromBase64String(s));
        }

        /// <summary>
        /// Returns the line of s that starts at startPosition, without its line break. newLinePosition is
        /// set to the index of the '\n' that ends it (s.Length when there is none).
        /// </summary>
        public static string GetLine(string s, int startPosition, out int newLinePosition)
        {
            newLinePosition = s.IndexOf('\n', startPosition);
            if (newLinePosition < 0)
            {
                newLinePosition = s.Length;
            }
            int end = newLinePosition;
            if (end > startPosition && s[end - 1] == '\r')
            {
                end--;
            }
            return s.Substring(startPosition, end - startPosition);
        }

        /// <summary>
        /// The date and time in the Finnish way: day.month.year hours:minutes:seconds.
        /// </summary>
        public static string ToFinnishFormat(this DateTime dateTime)
        {
            return dateTime.ToString("dd.MM.yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}
