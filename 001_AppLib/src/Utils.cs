using Android.Graphics;
using Android.OS;
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text;

namespace AppLib
{
	public static class Utils
	{
		private static readonly string sessionPassphrase = AppLibConsts.S(3254);
		private static readonly byte[] sessionSalt = Encoding.UTF8.GetBytes("REPLACE_WITH_SESSION_SALT");

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static string GetFileSizeInWord(long fileSizeInBytes)
		{
			string result = "";
			switch (fileSizeInBytes < 1024)
			{
				case true:
					result = fileSizeInBytes + AppLibConsts.S(2854);
					break;
				default:
					switch (fileSizeInBytes >= 1048576)
					{
						case false:
							result = fileSizeInBytes / 1024 + AppLibConsts.S(2870);
							break;
						case true:
							result = ((double)fileSizeInBytes / 1048576.0).ToString(AppLibConsts.S(2880)) + AppLibConsts.S(2892);
							break;
					}
					break;
			}
			return result;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static string EncryptSessionString(string content)
		{
			if (string.IsNullOrEmpty(content))
			{
				return "";
			}
			string result = "";
			try
			{
				byte[] bytes = Encoding.UTF8.GetBytes(content);
				byte[] bytes2 = Encoding.UTF8.GetBytes(sessionPassphrase);
				bytes2 = SHA256.Create().ComputeHash(bytes2);
				byte[] bytesToBeEncrypted = bytes;
				byte[] passwordBytes = bytes2;
				byte[] saltBytes = sessionSalt;
				result = Convert.ToBase64String(AES_Encrypt(bytesToBeEncrypted, passwordBytes, saltBytes));
			}
			catch (Exception)
			{
			}
			return result;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static string DecryptSessionString(string content)
		{
			if (string.IsNullOrEmpty(content))
			{
				return "";
			}
			string result = "";
			try
			{
				byte[] y = Convert.FromBase64String(content);
				byte[] bytes = Encoding.UTF8.GetBytes(sessionPassphrase);
				bytes = SHA256.Create().ComputeHash(bytes);
				byte[] passwordBytes = bytes;
				byte[] bytesToBeDecrypted = y;
				bytes = AES_Decrypt(bytesToBeDecrypted, passwordBytes, sessionSalt);
				result = Encoding.UTF8.GetString(bytes);
			}
			catch (Exception)
			{
			}
			return result;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static byte[] AES_Encrypt(byte[] bytesToBeEncrypted, byte[] passwordBytes, byte[] saltBytes)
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
					using (CryptoStream cryptoStream = new CryptoStream(memoryStream, rijndaelManaged.CreateEncryptor(), CryptoStreamMode.Write))
					{
						cryptoStream.Write(bytesToBeEncrypted, 0, bytesToBeEncrypted.Length);
						cryptoStream.Close();
					}
					result = memoryStream.ToArray();
				}
			}
			return result;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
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
						cryptoStream.Close();
					}
					result = memoryStream.ToArray();
				}
			}
			return result;
		}
	}
}
