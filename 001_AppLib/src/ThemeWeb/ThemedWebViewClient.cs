/*
 * Serves a downloaded, encrypted theme to a Cordova web view by intercepting every http request
 * and answering it from files in the app data "theme" directory. DownloadThemeAsync fetches a zip,
 * replaces the directory's files, optionally adds a plain cordova.js, and writes the version to
 * theme.ver. LoadTheme then reads the encrypted *.fle index into themeFiles, but only when
 * theme.ver matches the version given to the constructor. ShouldInterceptRequest looks each
 * request path up in that map and decrypts the mapped file, so LoadTheme must run before themed
 * content can be served.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Android.Webkit;
using AppLib;
using Org.Apache.Cordova.Engine;
using DortaZa;

namespace ThemeWeb
{
	class ThemedWebViewClient : SystemWebViewClient
	{
		ErpAppWebFragment fragment;
		readonly int themeVersion;
		readonly string themeDirectory;
		readonly string additionalPath;
		readonly string homePageUrl;
		OnHomePageLoaded onHomePageLoaded;
		/// <summary>
		/// Maps a request path such as "/css/site.css" to a file name in themeDirectory; it stays
		/// null until LoadTheme finds a matching version and an index file.
		/// </summary>
		Dictionary<string, string> themeFiles;
		/// <summary>
		/// True whenever LoadTheme produced a map, even an empty one from an index that failed to
		/// decrypt.
		/// </summary>
		public bool IsThemeLoaded = false;
		public ThemedWebViewClient(ErpAppWebFragment fragment, SystemWebViewEngine engine, int themeVersion, string homePageName, OnHomePageLoaded onHomePageLoaded) : base(engine)
		{
			this.fragment = fragment;
			this.themeVersion = themeVersion;
			themeDirectory = Path.Combine(PlatformUtils.GetAppDataDirectoryPath(), "theme");
			// The same address ErpAppWebFragment.OnCreate gives the page it loads.
			homePageUrl = String.Format("{0}/app/index.html#{1}", ((DortaZa.Application)fragment.RootActivity.Application).MainAppState.AppUrl, homePageName);
			this.onHomePageLoaded = onHomePageLoaded;
		}
		string GetThemePassphrase()
		{
			return "<theme-passphrase>";
		}
		public override bool ShouldOverrideUrlLoading(Android.Webkit.WebView view, string url)
		{
			// Any scheme beginning with "http" (http and https) stays in the web view, and
			// returning false lets it load the address itself.
			if (url.StartsWith("http", StringComparison.OrdinalIgnoreCase))
			{
				return false;
			}
			// Other schemes are handed to the fragment. Returning true blocks the load even when
			// fragment is null.
			fragment?.OpenExternalUrl(url);
			return true;
		}
		public override bool ShouldOverrideUrlLoading(Android.Webkit.WebView view, IWebResourceRequest request)
		{
			var url = request.Url.ToString();
			if (url.StartsWith("http", StringComparison.OrdinalIgnoreCase))
			{
				return false;
			}
			fragment?.OpenExternalUrl(url);
			return true;
		}
		public override void OnReceivedSslError(Android.Webkit.WebView view, SslErrorHandler handler, Android.Net.Http.SslError error)
		{
			// Cancel aborts the load on any certificate error instead of continuing.
			handler.Cancel();
		}
		public override void OnPageFinished(Android.Webkit.WebView view, string url)
		{
			base.OnPageFinished(view, url);
			// This is an exact string comparison, so an address that differs in case, query or
			// fragment never fires the callback.
			if (url == homePageUrl)
			{
				onHomePageLoaded();
			}
		}
		public override WebResourceResponse ShouldInterceptRequest(Android.Webkit.WebView view, string url)
		{
			if (!url.StartsWith("http", StringComparison.OrdinalIgnoreCase))
			{
				// Returning null lets the web view handle non-http requests itself.
				return null;
			}
			var path = new Uri(url).AbsolutePath;
			byte[] content = null;
			// cordova.js is read unencrypted first, because DownloadThemeAsync stores it as a
			// plain file. If it is missing or unreadable, the lookup falls through to the theme
			// map.
			if (path == "/cordova.js")
			{
				try
				{
					content = File.ReadAllBytes(Path.Combine(themeDirectory, "cordova.js"));
				}
				catch (Exception) { }
			}
			if (content == null)
			{
				var fileName = string.Empty;
				if (themeFiles != null)
					themeFiles.TryGetValue(path, out fileName);
				// A path not in the map gets an empty text/css body, and so does every path while
				// themeFiles is null. Since every http request returns a response here, none
				// reaches the network.
				if (String.IsNullOrEmpty(fileName))
				{
					return new WebResourceResponse("text/css", "UTF8", new MemoryStream(Encoding.UTF8.GetBytes("")));
				}
				// A missing file makes ReadAllBytes throw out of this method. A file that fails to
				// decrypt yields null, which is served as an empty body.
				content = DecryptFile(Path.Combine(themeDirectory, fileName));
			}
			var mimeType = string.Empty;
			var extension = Path.GetExtension(path);
			// The MIME type comes from the request path's extension, so any unlisted extension,
			// such as .html or .jpg, is labelled text/css.
			switch (extension)
			{
				case ".js":
					{
						mimeType = "application/javascript";
						break;
					}
				case ".png":
					{
						mimeType = "image/png";
						break;
					}
				case ".ttf":
					{
						mimeType = "font/ttf";
						break;
					}
				case ".woff":
					{
						mimeType = "object/woff";
						break;
					}
				case ".svg":
					{
						mimeType = "image/svg+xml";
						break;
					}
				default:
					{
						mimeType = "text/css";
						break;
					}
			}
			return new WebResourceResponse(mimeType, "UTF8", new MemoryStream(content ?? new byte[0]));
		}
		public void LoadTheme()
		{
			themeFiles = ReadThemeFiles(themeVersion);
			IsThemeLoaded = themeFiles is not null;
		}
		public Dictionary<string, string> ReadThemeFiles(int version)
		{
			var installedVersion = ReadInstalledThemeVersion();
			// For example, if theme.ver holds 3 and the constructor got 4, this returns null and
			// the theme stays unloaded until a download writes 4.
			if (installedVersion != version)
				return null;
			var themePath = Path.Combine(PlatformUtils.GetAppDataDirectoryPath(), "theme");
			if (!Directory.Exists(themePath))
				return null;
			// Only the first *.fle file is read, and Directory.GetFiles does not guarantee any
			// order.
			var indexFiles = Directory.GetFiles(themePath, "*.fle");
			if (indexFiles.Length > 0)
			{
				var map = new Dictionary<string, string>();
				var indexFile = indexFiles[0];
				var data = DecryptFile(indexFile);
				if (data is not null)
				{
					var text = Encoding.UTF8.GetString(data);
					// Each line is "path|file". A line with any other number of '|' characters is
					// skipped. Trim removes a trailing '\r', and a repeated path makes
					// Dictionary.Add throw.
					var lines = text.Split('\n');
					foreach (var line in lines)
					{
						var parts = line.Split('|');
						if (parts.Length == 2)
							map.Add(parts[0].Trim(), parts[1].Trim());
					}
				}
				return map;
			}
			return null;
		}
		int ReadInstalledThemeVersion()
		{
			var version = 0;
			try
			{
				var text = File.ReadAllText(Path.Combine(PlatformUtils.GetAppDataDirectoryPath(), "theme", "theme.ver"));
				if (!String.IsNullOrEmpty(text))
					version = Int32.Parse(text);
			}
			catch (Exception)
			{
				version = 0;
			}
			return version;
		}
		void SaveInstalledThemeVersion(int version)
		{
			try
			{
				File.WriteAllText(Path.Combine(PlatformUtils.GetAppDataDirectoryPath(), "theme", "theme.ver"), version.ToString());
			}
			catch (Exception) { throw; }
		}
		/// <summary>
		/// Encrypt and Decrypt both call this, so they derive the same key and IV from a given
		/// password.
		/// </summary>
		byte[] CreateSalt()
		{
			var salt = new byte[8];
			SetSaltByte0(ref salt);
			return salt;
		}
		void SetSaltByte0(ref byte[] salt)
		{
			salt[0] = Byte.Parse("0");
			SetSaltByte1(ref salt);
		}
		void SetSaltByte1(ref byte[] salt)
		{
			salt[1] = Byte.Parse("0");
			SetSaltByte2(ref salt);
		}
		void SetSaltByte2(ref byte[] salt)
		{
			salt[2] = Byte.Parse("0");
			SetSaltByte3(ref salt);
		}
		void SetSaltByte3(ref byte[] salt)
		{
			salt[3] = Byte.Parse("0");
			SetSaltByte4(ref salt);
		}
		void SetSaltByte4(ref byte[] salt)
		{
			salt[4] = Byte.Parse("0");
			SetSaltByte5(ref salt);
		}
		void SetSaltByte5(ref byte[] salt)
		{
			salt[5] = Byte.Parse("0");
			SetSaltByte6(ref salt);
		}
		void SetSaltByte6(ref byte[] salt)
		{
			salt[6] = Byte.Parse("0");
			SetSaltByte7(ref salt);
		}
		void SetSaltByte7(ref byte[] salt)
		{
			salt[7] = Byte.Parse("0");
		}
		byte[] Encrypt(byte[] data, byte[] key)
		{
			byte[] result = null;
			byte[] salt = CreateSalt();
			using var output = new MemoryStream();
			using (var aes = new RijndaelManaged())
			{
				aes.KeySize = 256;
				aes.BlockSize = 128;
				// PBKDF2 with 1000 iterations gives 32 bytes for the key, then the next 16 bytes
				// for the IV. Decrypt repeats these steps exactly so that it can read what Encrypt
				// wrote.
				var derived = new Rfc2898DeriveBytes(key, salt, 1000);
				aes.Key = derived.GetBytes(aes.KeySize / 8);
				aes.IV = derived.GetBytes(aes.BlockSize / 8);
				aes.Mode = CipherMode.CBC;
				using (var crypto = new CryptoStream(output, aes.CreateEncryptor(), CryptoStreamMode.Write))
				{
					crypto.Write(data, 0, data.Length);
					crypto.Close();
				}
				result = output.ToArray();
			}
			return result;
		}
		byte[] Decrypt(byte[] data, byte[] key)
		{
			byte[] result = null;
			byte[] salt = CreateSalt();
			try
			{
				using (var output = new MemoryStream())
				{
					using (var aes = new RijndaelManaged())
					{
						aes.KeySize = 256;
						aes.BlockSize = 128;
						var derived = new Rfc2898DeriveBytes(key, salt, 1000);
						aes.Key = derived.GetBytes(aes.KeySize / 8);
						aes.IV = derived.GetBytes(aes.BlockSize / 8);
						aes.Mode = CipherMode.CBC;
						using (var crypto = new CryptoStream(output, aes.CreateDecryptor(), CryptoStreamMode.Write))
						{
							crypto.Write(data, 0, data.Length);
							crypto.Close();
						}
						result = output.ToArray();
					}
				}
			}
			catch (Exception) { }
			return result;
		}
		void EncryptFile(string sourcePath, string targetPath)
		{
			var data = File.ReadAllBytes(sourcePath);
			var key = Encoding.UTF8.GetBytes(GetThemePassphrase());
			// The passphrase is hashed with SHA-256, and those 32 bytes serve as the PBKDF2
			// password.
			key = SHA256.Create().ComputeHash(key);
			var encrypted = Encrypt(data, key);
			File.WriteAllBytes(targetPath, encrypted);
		}
		void DecryptFileTo(string sourcePath, string targetPath)
		{
			var data = File.ReadAllBytes(sourcePath);
			var key = Encoding.UTF8.GetBytes(GetThemePassphrase());
			key = SHA256.Create().ComputeHash(key);
			var decrypted = Decrypt(data, key);
			File.WriteAllBytes(targetPath, decrypted);
		}
		byte[] ReadLocalAsset(string name)
		{
			if (fragment != null)
				return fragment.GetLocalAssetFile(name);
			return null;
		}
		byte[] DecryptFile(string path)
		{
			var data = File.ReadAllBytes(path);
			var key = Encoding.UTF8.GetBytes(GetThemePassphrase());
			key = SHA256.Create().ComputeHash(key);
			return Decrypt(data, key);
		}
		void EncryptTextToFile(string text, string targetPath)
		{
			var data = Encoding.UTF8.GetBytes(text);
			var key = Encoding.UTF8.GetBytes(GetThemePassphrase());
			key = SHA256.Create().ComputeHash(key);
			var encrypted = Encrypt(data, key);
			File.WriteAllBytes(targetPath, encrypted);
		}
		// returns an error message, empty on success
		public async Task<string> DownloadThemeAsync(string serverEndPoint, string themeCssEndPoint, FileTransferProgressIndicator progressHandler)
		{
			try
			{
				string error = string.Empty, zipPath = Path.Combine(PlatformUtils.GetAppDataDirectoryPath(), "downloads");
				if (!Directory.Exists(zipPath))
					Directory.CreateDirectory(zipPath);
				zipPath = Path.Combine(zipPath, "data.zip");
				try
				{
					// Only status 200 installs the theme. Any other status becomes the
					// connectivity message.
					var status = await new GetUpdatesUrl("", 1, "").DownloadFileAsync(serverEndPoint, zipPath, "GET", progressHandler);
					if (status == 200)
					{
						//remove old theme files
						var themePath = Path.Combine(PlatformUtils.GetAppDataDirectoryPath(), "theme");

						if (Directory.Exists(themePath))
						{
							DirectoryInfo di = new DirectoryInfo(themePath);
							FileInfo[] fi = di.GetFiles();
							// Only top-level files are deleted, including theme.ver and
							// cordova.js. Files in subdirectories remain, and ExtractToDirectory
							// throws IOException if an entry already exists, which is returned as
							// the error message.
							for (int i = 0; i < fi.Length; i++)
							{
								fi[i].Delete();
							}
						}
						ZipFile.ExtractToDirectory(zipPath, themePath);
						if (!string.IsNullOrEmpty(themeCssEndPoint))
						{
							var myPath = Path.Combine(themePath, "cordova.js");
							var ws = new WebClient();
							// This download overwrites any cordova.js that came from the zip.
							ws.DownloadFile(new Uri(themeCssEndPoint), myPath);
						}
						// theme.ver is written only after extraction succeeds. Because the old one
						// was deleted with the other files, an earlier failure leaves
						// ReadInstalledThemeVersion reading 0, unless the zip itself contained
						// theme.ver.
						SaveInstalledThemeVersion(themeVersion);
					}
					else
					{
						error = "Unable to download data required for the application to run. Please ensure that you have access to internet.";
					}
				}
				catch (Exception ex)
				{
					error = ex.Message;
				}
				// The zip is removed whether the install succeeded or failed.
				if (File.Exists(zipPath))
				{
					File.Delete(zipPath);
				}
				return error;
			}
			catch (Exception)
			{
				// Errors from creating the downloads directory or deleting the zip propagate to
				// the caller instead of being returned as a message.
				throw;
			}

		}
	}
}
