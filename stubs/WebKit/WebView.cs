// Stand-in for the Android framework's web view (Android.Webkit.WebView): navigates for real on the stand-in device.
// LoadUrl runs on the device's UI thread: the client's OnPageStarted, then on a worker the client's
// ShouldInterceptRequest (its response is used) or an HTTP GET / a file or file:///android_asset/ read, the page's
// script and stylesheet references fetched the same way, then back on the UI thread OnPageFinished (after
// OnReceivedError when the page could not be had) and the chrome client's progress.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Security.Authentication;
using System.Text;
using System.Text.RegularExpressions;
using Android.Content;
using Android.Net.Http;

namespace Android.Webkit
{
	public partial class WebView : Android.Views.View
	{
		WebViewClient client;
		WebChromeClient chromeClient;
		readonly List<string> history = new List<string>();
		int historyIndex = -1;
		int navigation;
		const int ErrorHostLookup = -2, ErrorFile = -13, ErrorFileNotFound = -14;

		public WebView(Context context) : base(context) { }
		public WebView(Context context, Android.Util.IAttributeSet attrs) : base(context, attrs) { }

		public WebSettings Settings { get; } = new WebSettings();
		/// <summary>The address being shown (or loading).</summary>
		public string Url { get; private set; }
		/// <summary>The text of the last page shown (empty when it could not be had).</summary>
		public string PageContent { get; private set; }
		/// <summary>The sub-resources (scripts, stylesheets, images) of the last page that could be had.</summary>
		public List<string> LoadedResources { get; private set; } = new List<string>();
		public bool IsLoading { get; private set; }
		public int Progress { get; private set; }
		public bool IsDestroyed { get; private set; }

		public void SetWebViewClient(WebViewClient client) { this.client = client; }
		public void SetWebChromeClient(WebChromeClient client) { chromeClient = client; }
		public WebViewClient WebViewClient => client;
		public WebChromeClient WebChromeClient => chromeClient;

		public void LoadUrl(string url) { StandIn.Device.RunOnUi(() => Navigate(url, true)); }

		public bool CanGoBack() => historyIndex > 0;

		public void GoBack()
		{
			StandIn.Device.RunOnUi(() => { if (historyIndex > 0) Navigate(history[--historyIndex], false); });
		}

		public void StopLoading()
		{
			StandIn.Device.RunOnUi(() => { navigation++; IsLoading = false; });
		}

		public void ClearHistory()
		{
			StandIn.Device.RunOnUi(() =>
			{
				history.Clear();
				historyIndex = -1;
				if (Url != null) { history.Add(Url); historyIndex = 0; }
			});
		}

		/// <summary>Nothing is cached, so there is nothing to clear.</summary>
		public void ClearCache(bool includeDiskFiles) { }

		public void Destroy() { StopLoading(); IsDestroyed = true; }

		/// <summary>The user taps a link on the page: the client may take it, else the view loads it.</summary>
		public void ClickLink(string url)
		{
			StandIn.Device.RunOnUi(() =>
			{
				url = Resolve(url);
				var c = client;
				bool taken = c != null && (StandIn.Device.SdkInt >= 24 ? c.ShouldOverrideUrlLoading(this, new WebResourceRequest(url, true)) : c.ShouldOverrideUrlLoading(this, url));
				if (!taken)
					Navigate(url, true);
			});
		}

		string Resolve(string url)
		{
			if (Url != null && !Regex.IsMatch(url, "^[a-zA-Z][a-zA-Z0-9+.-]*:") && System.Uri.TryCreate(Url, UriKind.Absolute, out var baseUri) && System.Uri.TryCreate(baseUri, url, out var abs))
				return abs.ToString();
			return url;
		}

		void Navigate(string url, bool addToHistory)
		{
			if (IsDestroyed || url == null)
				return;
			int nav = ++navigation;
			if (addToHistory)
			{
				if (historyIndex + 1 < history.Count)
					history.RemoveRange(historyIndex + 1, history.Count - historyIndex - 1);
				if (historyIndex < 0 || history[historyIndex] != url)
					history.Add(url);
				historyIndex = history.Count - 1;
			}
			Url = url;
			IsLoading = true;
			var c = client ?? new WebViewClient();
			c.OnPageStarted(this, url, null);
			ReportProgress(10);
			StandIn.Device.RunInBackground(() =>
			{
				byte[] page = Fetch(c, url, true, out string error, out int errorCode);
				var resources = new List<string>();
				if (page != null)
					foreach (var res in References(url, Encoding.UTF8.GetString(page)))
						if (Fetch(c, res, false, out _, out _) != null)
							resources.Add(res);
				StandIn.Device.Post(() =>
				{
					if (nav != navigation)
						return;
					PageContent = page == null ? "" : Encoding.UTF8.GetString(page);
					LoadedResources = resources;
					if (page == null && error != null)
						c.OnReceivedError(this, new WebResourceRequest(url, true), new WebResourceError(errorCode, error));
					IsLoading = false;
					ReportProgress(100);
					c.OnPageFinished(this, url);
				});
			});
		}

		void ReportProgress(int progress)
		{
			Progress = progress;
			chromeClient?.OnProgressChanged(this, progress);
		}

		static readonly Regex reference = new Regex("<(?:script|img)[^>]*?\\ssrc\\s*=\\s*[\"']([^\"']+)[\"']|<link[^>]*?\\shref\\s*=\\s*[\"']([^\"']+)[\"']", RegexOptions.IgnoreCase);

		static IEnumerable<string> References(string pageUrl, string html)
		{
			if (!System.Uri.TryCreate(pageUrl, UriKind.Absolute, out var baseUri))
				yield break;
			foreach (Match m in reference.Matches(html))
			{
				string r = m.Groups[1].Success ? m.Groups[1].Value : m.Groups[2].Value;
				if (System.Uri.TryCreate(baseUri, r, out var abs) && (abs.Scheme == "http" || abs.Scheme == "https" || abs.Scheme == "file"))
					yield return abs.ToString();
			}
		}

		/// <summary>Runs on a worker: the client's interception first, else the network or the file system.</summary>
		byte[] Fetch(WebViewClient c, string url, bool mainFrame, out string error, out int errorCode)
		{
			error = null;
			errorCode = 0;
			try
			{
				var intercepted = c.ShouldInterceptRequest(this, url);
				if (intercepted != null)
				{
					if (intercepted.Data == null)
						return new byte[0];
					using (var ms = new MemoryStream())
					{
						intercepted.Data.CopyTo(ms);
						return ms.ToArray();
					}
				}
				if (url.StartsWith("about:", StringComparison.OrdinalIgnoreCase))
					return new byte[0];
				if (url.StartsWith("file:", StringComparison.OrdinalIgnoreCase))
				{
					string path = System.Uri.UnescapeDataString(new System.Uri(url).AbsolutePath);
					const string assets = "/android_asset/";
					if (path.StartsWith(assets))
						path = Path.Combine(StandIn.Device.AssetsDir ?? "", path.Substring(assets.Length));
					if (!File.Exists(path))
					{
						error = "net::ERR_FILE_NOT_FOUND";
						errorCode = ErrorFileNotFound;
						return null;
					}
					return File.ReadAllBytes(path);
				}
				return Get(c, url, false);
			}
			catch (HttpRequestException ex) when (ex.InnerException is AuthenticationException && mainFrame)
			{
				var handler = new SslErrorHandler();
				StandIn.Device.RunOnUi(() => c.OnReceivedSslError(this, handler, new SslError(SslError.SslUntrusted, url)));
				if (handler.Proceeded)
				{
					try { return Get(c, url, true); }
					catch (Exception again) { error = again.Message; }
				}
				else
					return new byte[0];
			}
			catch (Exception ex)
			{
				error = ex.Message;
			}
			errorCode = url.StartsWith("file:", StringComparison.OrdinalIgnoreCase) ? ErrorFile : ErrorHostLookup;
			return null;
		}

		byte[] Get(WebViewClient c, string url, bool ignoreCertificate)
		{
			var handler = new HttpClientHandler { UseCookies = CookieManager.Instance.AcceptCookie(), CookieContainer = CookieManager.Instance.Cookies };
			if (ignoreCertificate)
				handler.ServerCertificateCustomValidationCallback = (m, cert, chain, errors) => true;
			using (var http = new HttpClient(handler) { Timeout = TimeSpan.FromSeconds(30) })
			{
				if (!string.IsNullOrEmpty(Settings.UserAgentString))
					http.DefaultRequestHeaders.TryAddWithoutValidation("User-Agent", Settings.UserAgentString);
				using (var response = http.GetAsync(url).GetAwaiter().GetResult())
					return response.Content.ReadAsByteArrayAsync().GetAwaiter().GetResult();
			}
		}
	}
}
