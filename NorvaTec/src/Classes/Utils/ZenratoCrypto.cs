using System.Security.Cryptography;
using System.Text;

namespace NorvaTec.Classes.Utils
{
    /// <summary>
    /// At-rest encryption of stored values: AES with a key derived from the given key text, the
    /// IV in front of the cipher text, all in base64.
    /// </summary>
    public static class ZenratoCrypto
    {
        public static string Encrypt(string plainText, string key)
        {
            using var aes = Aes.Create();
            aes.Key = SHA256.HashData(Encoding.UTF8.GetBytes(key));
            aes.GenerateIV();
            var cipher = aes.EncryptCbc(Encoding.UTF8.GetBytes(plainText), aes.IV);
            return Convert.ToBase64String(aes.IV.Concat(cipher).ToArray());
        }

        /// <summary>
        /// Returns null when there is nothing to decrypt or it was not encrypted with this key.
        /// </summary>
        public static string Decrypt(string cipherText, string key)
        {
            if (string.IsNullOrEmpty(cipherText)) return null;
            try
            {
                var data = Convert.FromBase64String(cipherText);
                using var aes = Aes.Create();
                aes.Key = SHA256.HashData(Encoding.UTF8.GetBytes(key));
                var plain = aes.DecryptCbc(data.AsSpan(16), data.AsSpan(0, 16));
                return Encoding.UTF8.GetString(plain);
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
