// Stand-in for the Android framework's web view settings and cookie store (Android.Webkit.WebSettings, CacheModes,
// CookieManager): settings are kept; cookies are kept for the web views' HTTP requests while accepted.
using System.Net;

namespace Android.Webkit
{
	public enum CacheModes { Default = -1, Normal = 0, CacheElseNetwork = 1, NoCache = 2, CacheOnly = 3 }

	public partial class WebSettings : Java.Lang.Object
	{
		public bool JavaScriptEnabled { get; set; }
		public bool DomStorageEnabled { get; set; }
		public CacheModes CacheMode { get; set; } = CacheModes.Default;
		public string UserAgentString { get; set; }
	}

	public partial class CookieManager : Java.Lang.Object
	{
		static readonly CookieManager instance = new CookieManager();
		bool accept = true;
		public static CookieManager Instance => instance;
		public CookieContainer Cookies { get; } = new CookieContainer();
		public bool AcceptThirdPartyCookies { get; private set; }
		public void SetAcceptCookie(bool accept) { this.accept = accept; }
		public bool AcceptCookie() => accept;
		public void SetAcceptThirdPartyCookies(WebView webView, bool accept) { AcceptThirdPartyCookies = accept; }
	}
}
