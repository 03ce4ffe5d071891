/*
 * Stand-in for the phone's data protection API (System.Security.Cryptography.ProtectedData),
 * which .NET on Linux lacks. Like DPAPI it ties the data to this user on this machine: the key is
 * derived from the user and machine names (and the optional entropy), the data is encrypted with
 * AES under a fresh IV and sealed with an HMAC, so altered data fails to unprotect.
 */
using System.Linq;
using System.Text;

namespace System.Security.Cryptography
{
    public static class ProtectedData
    {
        private const int IvLength = 16;
        private const int MacLength = 32;

        private static byte[] Key(string purpose, byte[] optionalEntropy)
        {
            byte[] identity = Encoding.UTF8.GetBytes(purpose + "|" + Environment.UserName + "|" + Environment.MachineName);
            return SHA256.HashData(identity.Concat(optionalEntropy ?? new byte[0]).ToArray());
        }

        public static byte[] Protect(byte[] userData, byte[] optionalEntropy)
        {
            using (Aes aes = Aes.Create())
            {
                aes.Key = Key("encrypt", optionalEntropy);
                byte[] sealedData = aes.IV.Concat(aes.EncryptCbc(userData, aes.IV)).ToArray();
                return sealedData.Concat(HMACSHA256.HashData(Key("sign", optionalEntropy), sealedData)).ToArray();
            }
        }

        public static byte[] Unprotect(byte[] encryptedData, byte[] optionalEntropy)
        {
            if (encryptedData.Length < IvLength + MacLength)
            {
                throw new CryptographicException("The data is not protected data.");
            }
            byte[] sealedData = encryptedData.Take(encryptedData.Length - MacLength).ToArray();
            byte[] mac = encryptedData.Skip(sealedData.Length).ToArray();
            if (!CryptographicOperations.FixedTimeEquals(mac, HMACSHA256.HashData(Key("sign", optionalEntropy), sealedData)))
            {
                throw new CryptographicException("The protected data has been altered.");
            }
            using (Aes aes = Aes.Create())
            {
                aes.Key = Key("encrypt", optionalEntropy);
                return aes.DecryptCbc(sealedData.Skip(IvLength).ToArray(), sealedData.Take(IvLength).ToArray());
            }
        }
    }
}
