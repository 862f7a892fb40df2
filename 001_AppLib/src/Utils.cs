/*
 * Formats byte counts as short size strings and encrypts or decrypts session strings with AES in
 * CBC mode. The session helpers turn text into UTF-8 bytes and hash the passphrase with SHA-256.
 * The AES helpers then derive the key and IV from that hash and the shared salt. Encrypted output
 * is Base64, and the decrypt path reverses each step in the opposite order.
 */
using Android.Graphics;
using Android.OS;
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace AppLib
{
	public static class Utils
	{
		/// <summary>
		/// Encryption and decryption share this passphrase and the salt below, so changing either
		/// one leaves earlier ciphertext unreadable.
		/// </summary>
		private static readonly string sessionPassphrase = AppLibConsts.S(3254);
		private static readonly byte[] sessionSalt = Encoding.UTF8.GetBytes("REPLACE_WITH_SESSION_SALT");

		public static string GetFileSizeInWord(long fileSizeInBytes)
		{
			string result = "";
			// With integer division, 1536 bytes gives 1536 / 1024 = 1 in the middle branch.
			// 1572864 bytes reaches the last branch as 1.5 and is formatted with a format string.
			if (fileSizeInBytes < 1024)
			{
				result = fileSizeInBytes + AppLibConsts.S(2854);
			}
			else if (fileSizeInBytes < 1048576)
			{
				result = fileSizeInBytes / 1024 + AppLibConsts.S(2870);
			}
			else
			{
				result = ((double)fileSizeInBytes / 1048576.0).ToString(AppLibConsts.S(2880)) + AppLibConsts.S(2892);
			}
			return result;
		}

		public static string EncryptSessionString(string content)
		{
			// Null or empty input returns an empty string without touching the cipher.
			if (string.IsNullOrEmpty(content))
			{
				return "";
			}
			string result = "";
			try
			{
				byte[] bytesToBeEncrypted = Encoding.UTF8.GetBytes(content);
				byte[] passwordBytes = Encoding.UTF8.GetBytes(sessionPassphrase);
				// The hash always yields 32 bytes, whatever the passphrase length.
				passwordBytes = SHA256.Create().ComputeHash(passwordBytes);
				result = Convert.ToBase64String(AES_Encrypt(bytesToBeEncrypted, passwordBytes, sessionSalt));
			}
			catch (Exception)
			{
			}
			// Any exception raised above leaves this as an empty string.
			return result;
		}

		public static string DecryptSessionString(string content)
		{
			if (string.IsNullOrEmpty(content))
			{
				return "";
			}
			string result = "";
			try
			{
				// Malformed Base64 throws here, so the method returns an empty string.
				byte[] bytesToBeDecrypted = Convert.FromBase64String(content);
				byte[] passwordBytes = Encoding.UTF8.GetBytes(sessionPassphrase);
				passwordBytes = SHA256.Create().ComputeHash(passwordBytes);
				result = Encoding.UTF8.GetString(AES_Decrypt(bytesToBeDecrypted, passwordBytes, sessionSalt));
			}
			catch (Exception)
			{
			}
			return result;
		}

		public static byte[] AES_Encrypt(byte[] bytesToBeEncrypted, byte[] passwordBytes, byte[] saltBytes)
		{
			byte[] result = null;
			using (MemoryStream memoryStream = new MemoryStream())
			{
				using (RijndaelManaged rijndaelManaged = new RijndaelManaged())
				{
					rijndaelManaged.KeySize = 256;
					rijndaelManaged.BlockSize = 128;
					// The key and IV come from one PBKDF2 stream with 1000 iterations, so the same
					// password and salt always give the same key and IV.
					Rfc2898DeriveBytes rfc2898DeriveBytes = new Rfc2898DeriveBytes(passwordBytes, saltBytes, 1000);
					rijndaelManaged.Key = rfc2898DeriveBytes.GetBytes(rijndaelManaged.KeySize / 8);
					// The IV takes the 16 bytes that follow the 32 key bytes, and decryption must
					// read them in the same order.
					rijndaelManaged.IV = rfc2898DeriveBytes.GetBytes(rijndaelManaged.BlockSize / 8);
					rijndaelManaged.Mode = CipherMode.CBC;
					using (CryptoStream cryptoStream = new CryptoStream(memoryStream, rijndaelManaged.CreateEncryptor(), CryptoStreamMode.Write))
					{
						cryptoStream.Write(bytesToBeEncrypted, 0, bytesToBeEncrypted.Length);
						// Closing flushes the final padded block before the buffer is read.
						cryptoStream.Close();
					}
					result = memoryStream.ToArray();
				}
			}
			return result;
		}

		public static byte[] AES_Decrypt(byte[] bytesToBeDecrypted, byte[] passwordBytes, byte[] saltBytes)
		{
			byte[] result = null;
			using (MemoryStream memoryStream = new MemoryStream())
			{
				using (RijndaelManaged rijndaelManaged = new RijndaelManaged())
				{
					rijndaelManaged.KeySize = 256;
					rijndaelManaged.BlockSize = 128;
					Rfc2898DeriveBytes rfc2898DeriveBytes = new Rfc2898DeriveBytes(passwordBytes, saltBytes, 1000);
					rijndaelManaged.Key = rfc2898DeriveBytes.GetBytes(rijndaelManaged.KeySize / 8);
					rijndaelManaged.IV = rfc2898DeriveBytes.GetBytes(rijndaelManaged.BlockSize / 8);
					rijndaelManaged.Mode = CipherMode.CBC;
					using (CryptoStream cryptoStream = new CryptoStream(memoryStream, rijndaelManaged.CreateDecryptor(), CryptoStreamMode.Write))
					{
						cryptoStream.Write(bytesToBeDecrypted, 0, bytesToBeDecrypted.Length);
						// A wrong key or corrupt data usually fails at the padding check here and
						// throws to the caller.
						cryptoStream.Close();
					}
					result = memoryStream.ToArray();
				}
			}
			return result;
		}
	}
}
