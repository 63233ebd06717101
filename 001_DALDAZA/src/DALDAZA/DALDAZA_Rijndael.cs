/*
 * Encrypts and decrypts strings with the Rijndael algorithm and a key and IV fixed in the class,
 * so text from EncryptSimple comes back unchanged from DecryptSimple in any process that holds the
 * same pair. Text is UTF-8 encoded before encryption, and the cipher bytes travel as Base64.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace DALDAZA
{
    /// <summary>
    /// Symmetric encryption of the values kept in the data files.
    /// </summary>
    public static class Rijndael
    {
        private static readonly byte[] key = Encoding.ASCII.GetBytes("ChildGuardian-Landalin-AllaTix-4");
        private static readonly byte[] iv = Encoding.ASCII.GetBytes("CGS-DALDAZA-4123");

        /// <summary>
        /// Encrypts the text, result as Base64
        /// </summary>
        public static string EncryptSimple(string text)
        {
            return Convert.ToBase64String(Transform(Encoding.UTF8.GetBytes(text), true));
        }

        /// <summary>
        /// Decrypts Base64 text written by EncryptSimple
        /// </summary>
        public static string DecryptSimple(string text)
        {
            // Text that is not valid Base64 throws FormatException here, before any decryption
            // starts.
            return Encoding.UTF8.GetString(Transform(Convert.FromBase64String(text), false));
        }

        private static byte[] Transform(byte[] data, bool encrypt)
        {
            using (System.Security.Cryptography.Rijndael rijndael = System.Security.Cryptography.Rijndael.Create())
            using (ICryptoTransform transform = encrypt ? rijndael.CreateEncryptor(key, iv) : rijndael.CreateDecryptor(key, iv))
            using (MemoryStream ms = new MemoryStream())
            {
                // The CryptoStream must be disposed before ms.ToArray, because disposing writes
                // the final padded block into ms; ToArray still works after that has closed ms.
                using (CryptoStream cs = new CryptoStream(ms, transform, CryptoStreamMode.Write))
                {
                    cs.Write(data, 0, data.Length);
                }
                return ms.ToArray();
            }
        }
    }
}
