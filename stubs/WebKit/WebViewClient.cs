// Stand-in for the Android framework's web view clients (Android.Webkit.WebViewClient, WebChromeClient and the
// request/response/error/SSL types they are handed). The bases do what a plain client does: the view keeps every
// link, nothing is intercepted, an SSL error is cancelled.
using System.IO;
using Android.Graphics;
using Android.Net.Http;

namespace Android.Webkit
{
	public partial class WebViewClient : Java.Lang.Object
	{
		public virtual bool ShouldOverrideUrlLoading(WebView view, string url) => false;
		public virtual bool ShouldOverrideUrlLoading(WebView view, IWebResourceRequest request) => ShouldOverrideUrlLoading(view, request.Url.ToString());
		public virtual WebResourceResponse ShouldInterceptRequest(WebView view, string url) => null;
		public virtual void OnPageStarted(WebView view, string url, Bitmap favicon) { }
		public virtual void OnPageFinished(WebView view, string url) { }
		public virtual void OnReceivedError(WebView view, IWebResourceRequest request, WebResourceError error) { }
		public virtual void OnReceivedSslError(WebView view, SslErrorHandler handler, SslError error) { handler.Cancel(); }
	}

	public partial class WebChromeClient : Java.Lang.Object
	{
		public virtual void OnProgressChanged(WebView view, int newProgress) { }
	}

	public partial interface IWebResourceRequest
	{
		Android.Net.Uri Url { get; }
		bool IsForMainFrame { get; }
	}

	public partial class WebResourceRequest : Java.Lang.Object, IWebResourceRequest
	{
		public WebResourceRequest(string url, bool mainFrame) { Url = Android.Net.Uri.Parse(url); IsForMainFrame = mainFrame; }
		public Android.Net.Uri Url { get; }
		public bool IsForMainFrame { get; }
	}

	public partial class WebResourceResponse : Java.Lang.Object
	{
		public WebResourceResponse(string mimeType, string encoding, Stream data) { MimeType = mimeType; Encoding = encoding; Data = data; }
		public string MimeType { get; set; }
		public string Encoding { get; set; }
		public Stream Data { get; set; }
	}

	public partial class WebResourceError : Java.Lang.Object
	{
		public WebResourceError(int errorCode, string description) { ErrorCode = errorCode; Description = description; }
		public int ErrorCode { get; }
		public string Description { get; }
	}

	public partial class SslErrorHandler : Java.Lang.Object
	{
		/// <summary>
		/// Nothing sets Proceeded: this handler has no Proceed method, unlike Android's, so a
		/// client cannot let the load go on.
		/// </summary>
		public bool Proceeded { get; private set; }
		public bool Cancelled { get; private set; }
		public void Cancel() { Cancelled = true; }
	}
}

namespace Android.Net.Http
{
	public partial class SslError : Java.Lang.Object
	{
		public const int SslUntrusted = 3;
		public SslError(int error, string url) { PrimaryError = error; Url = url; }
		public int PrimaryError { get; }
		public string Url { get; }
	}
}
