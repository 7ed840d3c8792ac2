/*
 * Encrypts and decrypts strings with AES. The key is the SHA-256 hash of a key string, a fresh IV
 * is written ahead of the ciphertext, and the whole result is Base64. DecryptString reverses this
 * layout and returns null instead of throwing when the input does not decode with the given key.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace LanviZa
{
	/// <summary>
	/// Шифрование строк AES-256 (ключ - SHA-256 от строки-ключа, случайный IV перед шифртекстом, Base64).
	/// </summary>
	public static class AesCrypt
	{
		public static string EncryptString(string plainText) => EncryptString(plainText, DeliveryAccount.KeyDB);

		public static string EncryptString(string plainText, string key)
		{
			using (Aes aes = Aes.Create())
			{
				aes.Key = SHA256.HashData(Encoding.UTF8.GetBytes(key ?? string.Empty));
				aes.GenerateIV();
				using (MemoryStream stream = new MemoryStream())
				{
					// The IV goes first, so DecryptString can read it back as the first 16 bytes,
					// which is the AES block size.
					stream.Write(aes.IV, 0, aes.IV.Length);
					using (CryptoStream crypto = new CryptoStream(stream, aes.CreateEncryptor(), CryptoStreamMode.Write))
					{
						byte[] data = Encoding.UTF8.GetBytes(plainText ?? string.Empty);
						crypto.Write(data, 0, data.Length);
					}
					// The stream is read only after the CryptoStream is disposed, because disposal
					// writes the final padded block.
					return Convert.ToBase64String(stream.ToArray());
				}
			}
		}

		/// <summary>Расшифровать; null - строка не зашифрована этим ключом.</summary>
		public static string DecryptString(string cipherText, string key)
		{
			try
			{
				byte[] data = Convert.FromBase64String(cipherText);
				using (Aes aes = Aes.Create())
				{
					aes.Key = SHA256.HashData(Encoding.UTF8.GetBytes(key ?? string.Empty));
					// Input shorter than 16 bytes throws an ArgumentException subtype here, and
					// the filter turns it into null.
					aes.IV = data.AsSpan(0, 16).ToArray();
					// A wrong key normally fails the padding check with a CryptographicException,
					// which also becomes null.
					return Encoding.UTF8.GetString(aes.CreateDecryptor().TransformFinalBlock(data, 16, data.Length - 16));
				}
			}
			catch (Exception ex) when (ex is FormatException || ex is CryptographicException || ex is ArgumentException)
			{
				return null;
			}
		}
	}
}
