/*
 * Converts between UTF-8 text and Base64 DES ciphertext. A key string is turned into one 8-byte
 * array, which serves as both the key and the IV.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace Welrovo.Util
{
    /// <summary>
    /// DES加解密（UTF-8文本，Base64密文）
    /// </summary>
    public class DESCrypto
    {
        public static string keyss = "Wv7kR2pX";

        public static string EncryptDES(string text, string key)
        {
            using (DES des = CreateDES(key))
            {
                byte[] data = Encoding.UTF8.GetBytes(text);
                return Convert.ToBase64String(des.CreateEncryptor().TransformFinalBlock(data, 0, data.Length));
            }
        }

        public static string DecryptDES(string text, string key)
        {
            using (DES des = CreateDES(key))
            {
                // The input is trimmed before Base64 decoding, so surrounding whitespace such as a
                // trailing newline is accepted.
                byte[] data = Convert.FromBase64String(text.Trim());
                return Encoding.UTF8.GetString(des.CreateDecryptor().TransformFinalBlock(data, 0, data.Length));
            }
        }

        private static DES CreateDES(string key)
        {
            byte[] keyBytes = new byte[8];
            // Only the first 8 UTF-8 bytes of the key are used, and shorter keys are padded with
            // zeros; "abc" gives three bytes followed by five zero bytes.
            Array.Copy(Encoding.UTF8.GetBytes(key), keyBytes, Math.Min(8, Encoding.UTF8.GetByteCount(key)));
            DES des = DES.Create();
            des.Key = keyBytes;
            // With a fixed IV, encrypting the same text with the same key always gives the same
            // output.
            des.IV = keyBytes;
            return des;
        }
    }
}
