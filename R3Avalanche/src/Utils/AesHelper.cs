/*
 * Encrypts and decrypts byte arrays with one AES key held for the object's life. Encrypt's output
 * is the IV followed by the cipher text, which is exactly the layout Decrypt splits apart, so the
 * two only work as a pair.
 */
using System;
using System.IO;
using System.Security.Cryptography;

namespace R3.Avalanche.Utils
{
    /// <summary>
    /// AES (CBC, PKCS7) with a fixed key. Each Encrypt draws a fresh IV and writes it in front of
    /// the cipher text; Decrypt reads it back from there.
    /// </summary>
    public class AesHelper
    {
        private readonly byte[] key;

        public AesHelper(byte[] key)
        {
            this.key = key;
        }

        public byte[] Encrypt(byte[] data)
        {
            using (var aes = Aes.Create())
            {
                aes.Key = key;
                aes.GenerateIV();
                using (var output = new MemoryStream())
                {
                    // The IV is written before the CryptoStream wraps the stream, so it stays
                    // plain at the front.
                    output.Write(aes.IV, 0, aes.IV.Length);
                    using (var crypto = new CryptoStream(output, aes.CreateEncryptor(), CryptoStreamMode.Write))
                    {
                        crypto.Write(data, 0, data.Length);
                    }
                    // ToArray runs after the CryptoStream is disposed, which writes the final
                    // padded block; MemoryStream.ToArray still works after that close.
                    return output.ToArray();
                }
            }
        }

        public byte[] Decrypt(byte[] encrypted)
        {
            using (var aes = Aes.Create())
            {
                // BlockSize is in bits, so this gives AES's 16-byte IV length.
                var iv = new byte[aes.BlockSize / 8];
                if (encrypted.Length < iv.Length)
                {
                    throw new CryptographicException("The data is too short to hold an IV.");
                }
                Array.Copy(encrypted, iv, iv.Length);
                aes.Key = key;
                aes.IV = iv;
                using (var decryptor = aes.CreateDecryptor())
                {
                    // Only the bytes after the IV go to the decryptor, which also strips the
                    // padding.
                    return decryptor.TransformFinalBlock(encrypted, iv.Length, encrypted.Length - iv.Length);
                }
            }
        }
    }
}
