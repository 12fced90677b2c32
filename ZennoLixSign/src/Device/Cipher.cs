/*
 * Turns strings into Base64 DES ciphertext and back with a key and IV fixed in the code, using
 * UTF-8 for the text. Decryption returns "" when the text is empty, is not valid Base64 or does
 * not decrypt.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace ZennoLix.Utility
{
    /// <summary>DES with the program's fixed key, for passwords kept on disk. Null or unreadable text gives "".</summary>
    public static class Cipher
    {
        /// <summary>
        /// Both are 8 ASCII bytes, the sizes DES needs for its key and IV.
        /// </summary>
        private static readonly byte[] Key = Encoding.ASCII.GetBytes("ZnLxSign");
        private static readonly byte[] IV = Encoding.ASCII.GetBytes("PlayerPw");

        public static string DESEncryptToBase64(string text)
        {
            using (var des = DES.Create())
            using (var enc = des.CreateEncryptor(Key, IV))
            {
                // Null encrypts like "". With the default padding, even "" gives one 8-byte block,
                // which is 12 Base64 characters.
                var data = Encoding.UTF8.GetBytes(text ?? string.Empty);
                return Convert.ToBase64String(enc.TransformFinalBlock(data, 0, data.Length));
            }
        }

        public static string DESDecryptFromBase64(string text)
        {
            if (string.IsNullOrEmpty(text)) return string.Empty;
            try
            {
                using (var des = DES.Create())
                using (var dec = des.CreateDecryptor(Key, IV))
                {
                    var data = Convert.FromBase64String(text);
                    // A wrong key or damaged bytes usually end in a padding error, caught below;
                    // UTF-8 decoding does not throw and replaces invalid bytes.
                    return Encoding.UTF8.GetString(dec.TransformFinalBlock(data, 0, data.Length));
                }
            }
            catch (FormatException) { return string.Empty; }
            catch (CryptographicException) { return string.Empty; }
        }
    }
}
