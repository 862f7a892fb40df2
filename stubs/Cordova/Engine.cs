// Stand-in for Apache Cordova's system web view engine (Org.Apache.Cordova.Engine: SystemWebView, SystemWebViewEngine,
// SystemWebViewClient, SystemWebChromeClient): the engine hands the Cordova web view's calls to the SystemWebView;
// the Cordova clients are plain web view clients that know their engine.
using Android.Content;
using Android.Webkit;

namespace Org.Apache.Cordova.Engine
{
	public partial class SystemWebView : WebView
	{
		public SystemWebView(Context context) : base(context) { }
		public SystemWebView(Context context, Android.Util.IAttributeSet attrs) : base(context, attrs) { }

		/// <summary>The Cordova web view that started this view (set by its Init).</summary>
		public CordovaWebViewImpl CordovaWebView { get; internal set; }

		/// <summary>A script on the page calls exec(service, action, args).</summary>
		public CallbackContext Exec(string service, string action, string argsJson) => CordovaWebView.Exec(service, action, argsJson);
	}

	public partial class SystemWebViewEngine : Java.Lang.Object
	{
		readonly SystemWebView webView;

		public SystemWebViewEngine(SystemWebView webView) { this.webView = webView; }

		public Android.Views.View View => webView;
		public CordovaWebViewImpl CordovaWebView { get; private set; }

		internal void Init(CordovaWebViewImpl parentWebView)
		{
			CordovaWebView = parentWebView;
			webView.CordovaWebView = parentWebView;
			if (webView.WebViewClient == null)
				webView.SetWebViewClient(new SystemWebViewClient(this));
			if (webView.WebChromeClient == null)
				webView.SetWebChromeClient(new SystemWebChromeClient(this));
		}

		internal void LoadUrl(string url) { webView.LoadUrl(url); }
		internal string Url => webView.Url;
		internal void StopLoading() { webView.StopLoading(); }
		internal void ClearCache() { webView.ClearCache(true); }
		internal void ClearHistory() { webView.ClearHistory(); }
		internal bool CanGoBack() => webView.CanGoBack();
		internal void Destroy() { webView.Destroy(); }
	}

	public partial class SystemWebViewClient : WebViewClient
	{
		public SystemWebViewClient(SystemWebViewEngine parentEngine) { ParentEngine = parentEngine; }
		public SystemWebViewEngine ParentEngine { get; }
	}

	public partial class SystemWebChromeClient : WebChromeClient
	{
		public SystemWebChromeClient(SystemWebViewEngine parentEngine) { ParentEngine = parentEngine; }
		public SystemWebViewEngine ParentEngine { get; }
	}
}
