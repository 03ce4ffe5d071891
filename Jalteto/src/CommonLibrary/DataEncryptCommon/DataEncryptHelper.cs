/*
 * Hashes a byte array with MD5 and returns the digest as hex text.
 */
using System.Security.Cryptography;
using System.Text;

namespace CommonLibrary.DataEncryptCommon
{
    public class DataEncryptHelper
    {
        /// <summary>
        /// MD5 of the bytes as 32 lower-case hex digits.
        /// </summary>
        public static string ExcuteByteMD5Encrypt(byte[] data)
        {
            byte[] hash = MD5.Create().ComputeHash(data);
            StringBuilder md5 = new StringBuilder();
            foreach (byte b in hash)
            {
                // "x2" writes each byte as two lower-case digits and keeps the leading zero, so
                // 0x0a gives "0a" and the 16-byte hash gives 32 characters.
                md5.Append(b.ToString("x2"));
            }
            return md5.ToString();
        }
    }
}
