using System;
using System.Security.Cryptography;
using System.Text;

namespace R3.Avalanche.Utils
{
	/// <summary>
	/// AES with the caller's key (CBC from an all-zero IV) and PKCS7 padding: the ciphered bytes
	/// are the plain ones padded to the next whole 16-byte block (a transfer chunk of 51184 bytes
	/// is sent as 51200), and deciphering takes the padding off again.
	/// </summary>
	public static class AesUtils
	{
		public static byte[] EncryptBytes(byte[] key, byte[] data)
		{
			using (Aes aes = createAes(key))
			using (ICryptoTransform encryptor = aes.CreateEncryptor())
			{
				return encryptor.TransformFinalBlock(data, 0, data.Length);
			}
		}

		public static byte[] DecryptCipheredBytes(byte[] key, byte[] cipheredData)
		{
			using (Aes aes = createAes(key))
			using (ICryptoTransform decryptor = aes.CreateDecryptor())
			{
				return decryptor.TransformFinalBlock(cipheredData, 0, cipheredData.Length);
			}
		}

		public static byte[] EncryptText(byte[] key, string text)
		{
			return EncryptBytes(key, Encoding.UTF8.GetBytes(text ?? ""));
		}

		private static Aes createAes(byte[] key)
		{
			Aes aes = Aes.Create();
			aes.Mode = CipherMode.CBC;
			aes.Padding = PaddingMode.PKCS7;
			aes.Key = key;
			aes.IV = new byte[16];
			return aes;
		}
	}
}
