using System;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;

namespace ZALRAZO.Core.Encryption
{
    /// <summary>
    /// AES-256 (CBC) of UTF-8 text under a key derived from a pass phrase; the output is Base64 of a random IV
    /// followed by the cipher text, so the same text encrypts differently each time.
    /// </summary>
    public static class Encrypter
    {
        private static readonly byte[] __SALT = Encoding.UTF8.GetBytes("ZALRAZO.Core.Encryption");

        private static Aes Create(string key)
        {
            var aes = Aes.Create();
            aes.Key = Rfc2898DeriveBytes.Pbkdf2(key, __SALT, 10000, HashAlgorithmName.SHA256, 32);
            return aes;
        }

        public static string Encrypt(string value, string key)
        {
            using (Aes aes = Create(key))
            {
                aes.GenerateIV();
                byte[] data = Encoding.UTF8.GetBytes(value);
                byte[] cipher = aes.CreateEncryptor().TransformFinalBlock(data, 0, data.Length);
                byte[] result = new byte[aes.IV.Length + cipher.Length];
                Buffer.BlockCopy(aes.IV, 0, result, 0, aes.IV.Length);
                Buffer.BlockCopy(cipher, 0, result, aes.IV.Length, cipher.Length);
                return Convert.ToBase64String(result);
            }
        }

        /// <summary>
        /// Throws FormatException for text that is not Base64 and CryptographicException for a wrong key or damaged data.
        /// </summary>
        public static string Decrypt(string value, string key)
        {
            byte[] data = Convert.FromBase64String(value);
            using (Aes aes = Create(key))
            {
                int ivLength = aes.BlockSize / 8;
                if (data.Length <= ivLength) throw new CryptographicException("Encrypted data is too short");
                byte[] iv = new byte[ivLength];
                Buffer.BlockCopy(data, 0, iv, 0, ivLength);
                aes.IV = iv;
                byte[] plain = aes.CreateDecryptor().TransformFinalBlock(data, ivLength, data.Length - ivLength);
                return Encoding.UTF8.GetString(plain);
            }
        }

        public static Task<string> DecryptAsync(string value, string key)
        {
            return Task.Run(() => Decrypt(value, key));
        }
    }
}
