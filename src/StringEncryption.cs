/*
 * Encrypts and decrypts bytes or strings with Rijndael, writing through a CryptoStream into a
 * memory stream. The password overloads derive a 32-byte key and a 16-byte IV with
 * PasswordDeriveBytes over a fixed salt. The string overloads encode text as UTF-16 and carry
 * ciphertext as Base64, so decryption must use the matching overload and the same password.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.IO;

namespace TE
{
    public class StringEncryption
    {
        public static byte[] Encrypt(byte[] clearData, byte[] Key, byte[] IV)
        {
            MemoryStream ms = new MemoryStream();

            Rijndael Alg = Rijndael.Create();
            Alg.Key = Key;
            Alg.IV = IV;

            CryptoStream cs = new CryptoStream(ms, Alg.CreateEncryptor(), CryptoStreamMode.Write);
            cs.Write(clearData, 0, clearData.Length);
            // Closing the CryptoStream flushes the final padded block, so reading the memory
            // stream before this would miss it.
            cs.Close();

            byte[] encryptedData = ms.ToArray();
            return encryptedData;
        }
        public static string Encrypt(string clearText, string Password)
        {
            byte[] clearBytes = System.Text.Encoding.Unicode.GetBytes(clearText);
            PasswordDeriveBytes pdb = new PasswordDeriveBytes(Password,
                new byte[] { 0x00, 0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07, 0x08, 0x09, 0x0a, 0x0b, 0x0c });
            byte[] encryptedData = Encrypt(clearBytes,
                     pdb.GetBytes(32), pdb.GetBytes(16));

            return Convert.ToBase64String(encryptedData);
        }
        public static byte[] Encrypt(byte[] clearData, string Password)
        {
            PasswordDeriveBytes pdb = new PasswordDeriveBytes(Password,
                new byte[] { 0x00, 0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07, 0x08, 0x09, 0x0a, 0x0b, 0x0c });
            return Encrypt(clearData, pdb.GetBytes(32), pdb.GetBytes(16));
        }
        public static byte[] Decrypt(byte[] cipherData, byte[] Key, byte[] IV)
        {
            MemoryStream ms = new MemoryStream();

            Rijndael Alg = Rijndael.Create();
            Alg.Key = Key;
            Alg.IV = IV;

            CryptoStream cs = new CryptoStream(ms, Alg.CreateDecryptor(), CryptoStreamMode.Write);
            cs.Write(cipherData, 0, cipherData.Length);
            cs.Close();

            byte[] decryptedData = ms.ToArray();
            return decryptedData;
        }

        public static string Decrypt(string cipherText, string Password)
        {
            // The input must be Base64 as produced by the string Encrypt, or Convert throws a
            // FormatException.
            byte[] cipherBytes = Convert.FromBase64String(cipherText);
            PasswordDeriveBytes pdb = new PasswordDeriveBytes(Password,
                new byte[] { 0x00, 0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07, 0x08, 0x09, 0x0a, 0x0b, 0x0c });
            byte[] decryptedData = Decrypt(cipherBytes,
                     pdb.GetBytes(32), pdb.GetBytes(16));

            // Decoded as UTF-16 to match the Encoding.Unicode used in Encrypt.
            return System.Text.Encoding.Unicode.GetString(decryptedData);
        }
        public static byte[] Decrypt(byte[] cipherData, string Password)
        {
            PasswordDeriveBytes pdb = new PasswordDeriveBytes(Password,
                new byte[] { 0x00, 0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07, 0x08, 0x09, 0x0a, 0x0b, 0x0c });
            return Decrypt(cipherData, pdb.GetBytes(32), pdb.GetBytes(16));
        }
    }
}
