/*
 * Turns a string into AES ciphertext and back, and both directions must be given the same secret.
 * CreateAes derives the key from the secret and a fixed salt, so an equal secret always gives an
 * equal key, while each encryption draws a fresh IV.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace FDOAddIn.Common
{
    /// <summary>
    /// AES encryption of the passwords kept in the registry. The key is derived from a shared
    /// secret, and the result is a base64 string that starts with the random IV.
    /// </summary>
    public static class Crypto
    {
        /// <summary>
        /// Changing this value makes every string encrypted before the change undecryptable.
        /// </summary>
        private static readonly byte[] salt = Encoding.ASCII.GetBytes("FDOAddIn.Crypto");

        public static string EncryptStringAES(string plainText, string sharedSecret)
        {
            using (Aes aes = CreateAes(sharedSecret))
            {
                aes.GenerateIV();
                byte[] plain = Encoding.UTF8.GetBytes(plainText);
                byte[] cipher = aes.CreateEncryptor().TransformFinalBlock(plain, 0, plain.Length);
                // With PKCS7 padding, a 5-byte input pads to one 16-byte block, so 16 IV bytes
                // plus 16 cipher bytes give 32 bytes and 44 base64 characters.
                byte[] result = new byte[aes.IV.Length + cipher.Length];
                aes.IV.CopyTo(result, 0);
                cipher.CopyTo(result, aes.IV.Length);
                return Convert.ToBase64String(result);
            }
        }

        public static string DecryptStringAES(string cipherText, string sharedSecret)
        {
            byte[] cipher = Convert.FromBase64String(cipherText);
            using (Aes aes = CreateAes(sharedSecret))
            {
                // BlockSize is in bits, so 128 gives the 16 leading IV bytes that EncryptStringAES
                // wrote.
                byte[] iv = new byte[aes.BlockSize / 8];
                Array.Copy(cipher, iv, iv.Length);
                aes.IV = iv;
                byte[] plain = aes.CreateDecryptor().TransformFinalBlock(cipher, iv.Length, cipher.Length - iv.Length);
                return Encoding.UTF8.GetString(plain);
            }
        }

        private static Aes CreateAes(string sharedSecret)
        {
            Aes aes = Aes.Create();
            using (Rfc2898DeriveBytes key = new Rfc2898DeriveBytes(sharedSecret, salt))
            {
                // KeySize is in bits, so the default 256 draws 32 bytes from the derivation.
                aes.Key = key.GetBytes(aes.KeySize / 8);
            }
            return aes;
        }
    }
}
