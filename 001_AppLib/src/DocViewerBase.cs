/*
 * Activity base that sets up the WebView held in Dv for cookies, JavaScript and DOM storage, then
 * loads the document URL from the launching intent; Dv must be assigned before InitViewer runs.
 */
using Android.OS;
using Android.Webkit;
using String = System.String;
using Android.Support.V7.App;

namespace AppLib
{
    public class DocViewerBase : AppCompatActivity
    {
        public WebView Dv { get; set; }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        public void InitViewer()
        {
            CookieManager.Instance.SetAcceptCookie(true);

            // Third-party cookie control exists only from API 21, so older devices skip it.
            if ((int)Build.VERSION.SdkInt >= 21)
                CookieManager.Instance.SetAcceptThirdPartyCookies(Dv, true);

            Dv.Settings.JavaScriptEnabled = true;
            Dv.Settings.DomStorageEnabled = true;

            Dv.SetWebViewClient(new WebViewClient());
            Dv.SetWebChromeClient(new WebChromeClient());

            var url = this.Intent.GetStringExtra(ConX.IntentExtraDocUrl);

            // A missing or empty extra leaves the view unloaded.
            if (!String.IsNullOrEmpty(url))
                Dv.LoadUrl(url);
        }
    }
}
