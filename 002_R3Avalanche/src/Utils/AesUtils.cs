using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace R3.Avalanche.Utils
{
	/// <summary>
	/// AES (CBC, PKCS7) with the caller's key. Each result starts with the random IV that it was
	/// encrypted with, so DecryptCipheredBytes needs only the key.
	/// </summary>
	public static class AesUtils
	{
		private const int IV_SIZE = 16;

		public static byte[] EncryptBytes(byte[] key, byte[] data)
		{
			using (Aes aes = Aes.Create())
			{
				aes.Key = key;
				aes.GenerateIV();
				using (var output = new MemoryStream())
				{
					output.Write(aes.IV, 0, IV_SIZE);
					using (var crypto = new CryptoStream(output, aes.CreateEncryptor(), CryptoStreamMode.Write))
					{
						crypto.Write(data, 0, data.Length);
					}
					return output.ToArray();
				}
			}
		}

		public static byte[] DecryptCipheredBytes(byte[] key, byte[] cipheredData)
		{
			using (Aes aes = Aes.Create())
			{
				aes.Key = key;
				byte[] iv = new byte[IV_SIZE];
				Array.Copy(cipheredData, iv, IV_SIZE);
				aes.IV = iv;
				using (var decryptor = aes.CreateDecryptor())
				{
					return decryptor.TransformFinalBlock(cipheredData, IV_SIZE, cipheredData.Length - IV_SIZE);
				}
			}
		}

		public static byte[] EncryptText(byte[] key, string text)
		{
			return EncryptBytes(key, Encoding.UTF8.GetBytes(text ?? ""));
		}
	}
}
