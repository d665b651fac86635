using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace R3.Avalanche.Types
{
    /// <summary>
    /// A text, such as a password, that travels and is held only in encrypted form. The same text
    /// under the same key always gives the same cipher, so two instances compare by their cipher.
    /// </summary>
    [Serializable]
    public class VolatileEncryptedString
    {
        /// <summary>
        /// The key that clients and server share for texts on the wire.
        /// </summary>
        public const string STATIC_KEY = "R3.Avalanche.VolatileEncryptedString";

        private readonly byte[] cipher;

        private VolatileEncryptedString(byte[] cipher)
        {
            this.cipher = cipher;
        }

        public static VolatileEncryptedString CreateEncryptedString(string text)
        {
            return new VolatileEncryptedString(Encrypt(text ?? "", STATIC_KEY));
        }

        /// <summary>
        /// Fails with a CryptographicException when the key is not the one the text was encrypted with.
        /// </summary>
        public string DecryptText(string key)
        {
            return Decrypt(cipher, key);
        }

        public override bool Equals(object obj)
        {
            var other = obj as VolatileEncryptedString;
            return other != null && cipher.SequenceEqual(other.cipher);
        }

        public override int GetHashCode()
        {
            return cipher.Aggregate(17, (hash, b) => hash * 31 + b);
        }

        internal static byte[] Encrypt(string text, string key)
        {
            using (var aes = createAes(key))
            using (var encryptor = aes.CreateEncryptor())
            {
                byte[] plain = Encoding.UTF8.GetBytes(text);
                return encryptor.TransformFinalBlock(plain, 0, plain.Length);
            }
        }

        internal static string Decrypt(byte[] cipher, string key)
        {
            using (var aes = createAes(key))
            using (var decryptor = aes.CreateDecryptor())
            {
                return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(cipher, 0, cipher.Length));
            }
        }

        private static Aes createAes(string key)
        {
            var aes = Aes.Create();
            using (var sha = SHA256.Create())
            {
                byte[] hash = sha.ComputeHash(Encoding.UTF8.GetBytes(key));
                aes.Key = hash;
                aes.IV = hash.Take(16).ToArray();
            }
            return aes;
        }
    }
}
