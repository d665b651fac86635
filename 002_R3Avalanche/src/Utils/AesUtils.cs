using System;
using System.Security.Cryptography;
using System.Text;

namespace R3.Avalanche.Utils
{
	/// <summary>
	/// AES with the caller's key in counter mode (the counter starting at zero), so that the
	/// ciphered bytes are exactly as long as the plain ones: the transfers send fixed-size
	/// blocks. The same call in reverse deciphers.
	/// </summary>
	public static class AesUtils
	{
		private const int BLOCK_SIZE = 16;

		public static byte[] EncryptBytes(byte[] key, byte[] data)
		{
			return applyKeyStream(key, data);
		}

		public static byte[] DecryptCipheredBytes(byte[] key, byte[] cipheredData)
		{
			return applyKeyStream(key, cipheredData);
		}

		public static byte[] EncryptText(byte[] key, string text)
		{
			return EncryptBytes(key, Encoding.UTF8.GetBytes(text ?? ""));
		}

		private static byte[] applyKeyStream(byte[] key, byte[] data)
		{
			byte[] result = new byte[data.Length];
			using (Aes aes = Aes.Create())
			{
				aes.Mode = CipherMode.ECB;
				aes.Padding = PaddingMode.None;
				aes.Key = key;
				using (ICryptoTransform encryptor = aes.CreateEncryptor())
				{
					byte[] counter = new byte[BLOCK_SIZE];
					byte[] keyStream = new byte[BLOCK_SIZE];
					for (int offset = 0; offset < data.Length; offset += BLOCK_SIZE)
					{
						encryptor.TransformBlock(counter, 0, BLOCK_SIZE, keyStream, 0);
						int count = Math.Min(BLOCK_SIZE, data.Length - offset);
						for (int i = 0; i < count; i++)
						{
							result[offset + i] = (byte)(data[offset + i] ^ keyStream[i]);
						}
						incrementCounter(counter);
					}
				}
			}
			return result;
		}

		private static void incrementCounter(byte[] counter)
		{
			for (int i = counter.Length - 1; i >= 0; i--)
			{
				if (++counter[i] != 0)
				{
					return;
				}
			}
		}
	}
}
