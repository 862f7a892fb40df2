namespace AppLib.WebViews {
	using Android.Graphics;
	using Android.Net.Http;
	using Android.Webkit;
	using Org.Apache.Cordova.Engine;
	using System;
	using System.Collections.Generic;
	using AppLib;

	/// <summary>
	/// WebView client that keeps allowed URLs in the view and hands every other navigation to the
	/// fragment to open outside the app.
	/// </summary>
	internal class AppWebViewClient : SystemWebViewClient {
		public OnInternetError InternetError;
		public OnPageStart PageStart;
		public OnPageFinish PageFinish;
		public AppWebFragment WebFragment;
		string appUrl;
		string secUrl;
		string defDownloadFileName;
		string fileDownloadTitle;
		List<string> allowedUrlPrefixes;
		public string AppUrl { get { return appUrl; } set { appUrl = value; } }
		public string SecUrl { get { return secUrl; } set { secUrl = value; } }
		public string DefDownloadFileName { get { return defDownloadFileName; } set { defDownloadFileName = value; } }
		public string FileDownloadTitle { get { return fileDownloadTitle; } set { fileDownloadTitle = value; } }
		public List<string> AllowedUrlPrefixes { get { return allowedUrlPrefixes; } set { allowedUrlPrefixes = value; } }

		public AppWebViewClient(SystemWebViewEngine engine, AppWebFragment fragment)
			: base(engine) {
			WebFragment = fragment;
		}
		public override bool ShouldOverrideUrlLoading(Android.Webkit.WebView view, string url) {
			bool allowed = false;
			// A URL containing this marker is allowed before the prefix list is checked; prefixes
			// match case-insensitively, and a null list allows nothing else.
			if (url.Contains(ttkhap6fItlCkmOJ4w.EXokVoh79jkm8LCy3A.xXnHeYExGd(184)))
				allowed = true;
			else if (AllowedUrlPrefixes != null)
				foreach (string prefix in AllowedUrlPrefixes)
				if (url.StartsWith(prefix, StringComparison.OrdinalIgnoreCase)) {
					allowed = true;
					break;
				}
			if (allowed) {
				// Allowed URLs ending in any of these suffixes are still sent out, so a matching
				// link never loads in the view even under an allowed prefix.
				if (url.EndsWith(ttkhap6fItlCkmOJ4w.EXokVoh79jkm8LCy3A.xXnHeYExGd(216), StringComparison.OrdinalIgnoreCase) || url.EndsWith(ttkhap6fItlCkmOJ4w.EXokVoh79jkm8LCy3A.xXnHeYExGd(228), StringComparison.OrdinalIgnoreCase) || url.EndsWith(ttkhap6fItlCkmOJ4w.EXokVoh79jkm8LCy3A.xXnHeYExGd(240), StringComparison.OrdinalIgnoreCase) || url.EndsWith(ttkhap6fItlCkmOJ4w.EXokVoh79jkm8LCy3A.xXnHeYExGd(254), StringComparison.OrdinalIgnoreCase) || url.EndsWith(ttkhap6fItlCkmOJ4w.EXokVoh79jkm8LCy3A.xXnHeYExGd(266), StringComparison.OrdinalIgnoreCase) || url.EndsWith(ttkhap6fItlCkmOJ4w.EXokVoh79jkm8LCy3A.xXnHeYExGd(280), StringComparison.OrdinalIgnoreCase) || url.EndsWith(ttkhap6fItlCkmOJ4w.EXokVoh79jkm8LCy3A.xXnHeYExGd(292), StringComparison.OrdinalIgnoreCase))
					allowed = false;
			}
			// Returning false lets the WebView load the page itself; returning true means this
			// client has taken the navigation.
			if (allowed)
				return false;

			// The navigation is consumed even with no fragment, so a blocked link then goes
			// nowhere.
			if (WebFragment != null)
				WebFragment.OpenExternalUrl(url);
			return true;
		}
		/// <summary>
		/// Request-based overload, kept identical to the string overload so both Android entry
		/// points filter the same way.
		/// </summary>
		public override bool ShouldOverrideUrlLoading(Android.Webkit.WebView view, IWebResourceRequest request) {
			string url = request.Url.ToString();
			bool allowed = false;
			if (url.Contains(ttkhap6fItlCkmOJ4w.EXokVoh79jkm8LCy3A.xXnHeYExGd(184)))
				allowed = true;
			else if (AllowedUrlPrefixes != null)
				foreach (string prefix in AllowedUrlPrefixes)
				if (url.StartsWith(prefix, StringComparison.OrdinalIgnoreCase)) {
					allowed = true;
					break;
				}
			if (allowed) {
				if (url.EndsWith(ttkhap6fItlCkmOJ4w.EXokVoh79jkm8LCy3A.xXnHeYExGd(216), StringComparison.OrdinalIgnoreCase) || url.EndsWith(ttkhap6fItlCkmOJ4w.EXokVoh79jkm8LCy3A.xXnHeYExGd(228), StringComparison.OrdinalIgnoreCase) || url.EndsWith(ttkhap6fItlCkmOJ4w.EXokVoh79jkm8LCy3A.xXnHeYExGd(240), StringComparison.OrdinalIgnoreCase) || url.EndsWith(ttkhap6fItlCkmOJ4w.EXokVoh79jkm8LCy3A.xXnHeYExGd(254), StringComparison.OrdinalIgnoreCase) || url.EndsWith(ttkhap6fItlCkmOJ4w.EXokVoh79jkm8LCy3A.xXnHeYExGd(266), StringComparison.OrdinalIgnoreCase) || url.EndsWith(ttkhap6fItlCkmOJ4w.EXokVoh79jkm8LCy3A.xXnHeYExGd(280), StringComparison.OrdinalIgnoreCase) || url.EndsWith(ttkhap6fItlCkmOJ4w.EXokVoh79jkm8LCy3A.xXnHeYExGd(292), StringComparison.OrdinalIgnoreCase))
					allowed = false;
			}
			if (allowed)
				return false;
			if (WebFragment != null)
				WebFragment.OpenExternalUrl(url);
			return true;
		}
		public override void OnReceivedError(Android.Webkit.WebView view, IWebResourceRequest request, WebResourceError error) {
			if (InternetError != null)
				InternetError(request.Url.ToString());
			base.OnReceivedError(view, request, error);
		}
		/// <summary>
		/// Any certificate error cancels the load; there is no path that proceeds past it.
		/// </summary>
		public override void OnReceivedSslError(Android.Webkit.WebView view, SslErrorHandler handler, SslError error) {
			handler.Cancel();
		}
		public override void OnPageStarted(Android.Webkit.WebView view, string url, Bitmap favicon) {
			base.OnPageStarted(view, url, favicon);
			if (PageStart != null) {
				PageStart(url);
			}
		}
		public override void OnPageFinished(Android.Webkit.WebView view, string url) {
			base.OnPageFinished(view, url);
			if (PageFinish != null) {
				PageFinish(url);
			}
		}
		/// <summary>
		/// Null means no interception, so every request goes to the network as normal.
		/// </summary>
		public override WebResourceResponse ShouldInterceptRequest(Android.Webkit.WebView view, string url) {
			return null;
		}
	}
}
