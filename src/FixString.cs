/*
 * Produces lowercase hexadecimal MD5 digests, 32 characters each, two per hash byte. FixFast
 * hashes a file's raw bytes. Fix encodes a string and hashes it, and GetFixed and GetFixedRandom
 * feed it text that ReadFile reads from a file, either whole or as a character range.
 * GetFixedRandom picks that range at random from the file length.
 */
using System;
using System.Text;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Cryptography;
using System.Globalization;

namespace TE
{
    public class FixString
    {
        public static string GetFixedRandom(string fullFileName, out int start, out int end){
            try
            {
                FileInfo info = new FileInfo(fullFileName);
                long len = info.Length;
                // Both bounds are drawn with the file length as the limit, and start is the lower
                // bound for end.
                start = Matf.Random.Next(0, (int)len);
                end = Matf.Random.Next(start, (int)len);
            }
            catch (Exception)
            {
                start = 0;
                end = 0;
                throw;
            }

            return FixString.Fix(FixString.ReadFile(fullFileName, start, end));
        }

        public static string GetFixed(string fullFileName, int start, int end)
        {
            return FixString.Fix(FixString.ReadFile(fullFileName, start, end));
        }

        public static string GetFixed(string fullFileName){
            return FixString.Fix(FixString.ReadFile(fullFileName));
        }
       
        /// <summary>
        /// Any failure, such as a missing file, yields an empty string, so GetFixed(fullFileName)
        /// cannot tell a missing file from an empty one.
        /// </summary>
        public static string ReadFile(string fullFileName)
        {
            try
            {
                StreamReader reader = new StreamReader(fullFileName);

                string content = reader.ReadToEnd();

                reader.Close();

                return content;
            }
            catch (Exception)
            {
                return "";
            }
        }

        /// <summary>
        /// end must not be less than start, or allocating the buffer throws.
        /// </summary>
        public static string ReadFile(string fullFileName, int start, int end)
        {
            try
            {
                StreamReader reader = new StreamReader(fullFileName);

                int length = end - start;

                char[] buffer = new char[length];

                // start is a byte offset in the underlying stream, while length counts characters.
                // Setting the position works because the new reader has not buffered anything yet.
                reader.BaseStream.Position = start;
                reader.ReadBlock(buffer, 0, length);

                reader.Close();

                return new string(buffer);
            }
            catch (Exception)
            {
                throw;
            }
        }

        public static string FixFast(string fileName, out bool successful)
        {
            Stream fileStream = null;
            try
            {
                // The file is streamed into the hash rather than read into memory first.
                fileStream = new BufferedStream(new FileStream(fileName, System.IO.FileMode.Open, System.IO.FileAccess.Read));

                MD5CryptoServiceProvider md5Provider = new MD5CryptoServiceProvider();
                byte[] hash = md5Provider.ComputeHash(fileStream);
                var sb = new StringBuilder(hash.Length);
                foreach (var b in hash)
                {
                    // Bytes below 16 get a leading zero: 0x0a becomes "0a" rather than "a", which
                    // keeps two characters per byte. Fix pads the same way.
                    if (b < 16)
                    {
                        sb.Append('0');
                    }
                    sb.Append(b.ToString("x", CultureInfo.InvariantCulture));
                }

                successful = true;
                return sb.ToString();
            }
            catch
            {
                // Any failure returns an empty string with successful set to false. The finally
                // block still closes the stream if it was opened.
                successful = false;
                return "";
            }
            finally
            {
                if (fileStream != null)
                {
                    fileStream.Close();
                    fileStream.Dispose();
                }
            }
        }

        public static string Fix(string toFix)
        {
            // Encoding.Default depends on the platform: the ANSI code page on .NET Framework and
            // UTF-8 on .NET Core. Non-ASCII text can therefore hash differently on different
            // systems.
            Byte[] inputBytes = System.Text.Encoding.Default.GetBytes(toFix);

            try
            {
                MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
                Byte[] Result = md5.ComputeHash(inputBytes);
                string result = "";
                foreach (Byte B in Result)
                {
                    if (B < 16)
                    {
                        result += "0" + B.ToString("x");
                    }
                    else
                    {
                        result += B.ToString("x");
                    }
                }
                return result;
            }
            catch
            {
                throw;
            }

        }
    }
}
