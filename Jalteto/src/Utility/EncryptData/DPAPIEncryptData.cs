/*
 * Protects text with the phone's data protection API: the UTF-8 bytes are protected with no extra
 * entropy and kept as Base64; DecryptData undoes those steps in reverse order.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace Utility.EncryptData
{
    /// <summary>
    /// Text protected with the phone's data protection API, kept as Base64.
    /// </summary>
    public class DPAPIEncryptData
    {
        public static string EncryptData(string data)
        {
            byte[] protectedData = ProtectedData.Protect(Encoding.UTF8.GetBytes(data), null);
            return Convert.ToBase64String(protectedData);
        }

        public static string DecryptData(string data)
        {
            // Unprotect needs the same null entropy that Protect used.
            byte[] plainData = ProtectedData.Unprotect(Convert.FromBase64String(data), null);
            return Encoding.UTF8.GetString(plainData, 0, plainData.Length);
        }
    }
}
