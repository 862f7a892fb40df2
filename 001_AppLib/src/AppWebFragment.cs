/*
 * Hosts a Cordova web view inside a support-library fragment and gives the owning activity
 * navigation helpers. When the fragment is attached it records its activity. The caller must then
 * pass Initialize an inflated view that holds a SystemWebView. Initialize parses the Cordova
 * config, registers a bridge plugin, configures the web view, wires an AppWebViewClient with the
 * URL and download settings copied from the public properties, and initializes the engine.
 * LoadUrl, Refresh, GoBack and the other helpers use fields assigned there, so Initialize must run
 * first. AppWebFragmentCordovaInterface is the host object handed to the engine, and it finds its
 * activity through the fragment's RootActivity.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Org.Apache.Cordova;
using Org.Apache.Cordova.Engine;
using DortaZa;
using System;
using System.Collections.Generic;

using String = System.String;
using Android.Webkit;
using AppLib.WebViews;

namespace AppLib
{
    public class AppWebFragment : Android.Support.V4.App.Fragment
    {
        /// <summary>
        /// These settings are read only once, in Initialize, where they are handed to the web view
        /// client, so they must be set before that call.
        /// </summary>
        string appUrl;
        string appWwwUrl;
        string appSecUrl;
        string appDefDownloadFileName;
        string appFileDownloadTitle;
        List<string> whiteListedUrls;
        public string AppUrl { get => appUrl; set => appUrl = value; }
        public string AppWwwUrl { get => appWwwUrl; set => appWwwUrl = value; }
        public string AppSecUrl { get => appSecUrl; set => appSecUrl = value; }
        public string AppDefDownloadFileName { get => appDefDownloadFileName; set => appDefDownloadFileName = value; }
        public string AppFileDownloadTitle { get => appFileDownloadTitle; set => appFileDownloadTitle = value; }
        public List<string> WhiteListedUrls { get => whiteListedUrls; set => whiteListedUrls = value; }
        CordovaWebViewImpl cordovaWebView;
        AppWebFragmentCordovaInterface cordovaInterface;
        SystemWebView systemWebView;
        AppWebViewClient webViewClient;
        /// <summary>
        /// Assigned in OnAttach and returned by the Cordova interface as its Activity.
        /// </summary>
        DortaZa.Activity rootActivity;
        public DortaZa.Activity RootActivity { get => rootActivity; set => rootActivity = value; }
        Android.Views.View fragmentView;
        public Android.Views.View FragmentView { get => fragmentView; set => fragmentView = value; }

        public AppWebFragment()
        {

            // Created before the fragment is attached; this works because the interface reads
            // RootActivity only when Activity is requested.
            cordovaInterface = new AppWebFragmentCordovaInterface(this);
        }

        public override void OnAttach(Android.App.Activity activity)
        {
            base.OnAttach(activity);
            // The cast throws InvalidCastException if the host activity is not a DortaZa.Activity.
            RootActivity = (DortaZa.Activity)activity;
        }
        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        public override void OnDestroy()
        {
            base.OnDestroy();

            // systemWebView is only assigned in Initialize, so the catch lets destroy finish when
            // that field is null or when Cordova's teardown throws.
            try
            {
                systemWebView.CordovaWebView.HandleDestroy();
            }
            catch (Exception)
            {

            }
        }

        public override Android.Views.View OnCreateView(Android.Views.LayoutInflater inflater, Android.Views.ViewGroup container, Bundle savedInstanceState)
        {
            // Returns the base view; the web view comes from the view later passed to Initialize.
            return base.OnCreateView(inflater, container, savedInstanceState);
        }

        public void Initialize(Android.Views.View view, int resId, OnProgressChanged delProgressChanged = null, OnInternetError delIntError = null, OnPageStart delPageStart = null, OnPageFinish delPageFinish = null)
        {
            // Loads the app's Cordova config from the application context, then overrides the load
            // timeout with 60000 milliseconds, which is 60 seconds.
            ConfigXmlParser configXmlParser = new ConfigXmlParser();
            configXmlParser.Parse(Android.App.Application.Context);
            configXmlParser.Preferences.Set("LoadUrlTimeoutValue", 60000);

            // Added before Init so the engine receives the bridge plugin in the entry list it is
            // given.
            configXmlParser.PluginEntries.Add(new PluginEntry("BrowserTabBridge", new BrowserTabBridgePlugin(this)));

            // resId must identify a SystemWebView inside view, or the cast fails or the field
            // stays null.
            systemWebView = (SystemWebView)view.FindViewById(resId);            

            systemWebView.Settings.JavaScriptEnabled = true;
            systemWebView.Settings.CacheMode = CacheModes.Default;
            systemWebView.Settings.UserAgentString = "com.solrevan.SolreVan_lt %7b%22pl%22%3a%22Android%22%7d %7b%22p%22%3a%22solrevan%22%7d";
            // Stays hidden until the caller shows it through SetBrowserVisibility.
            systemWebView.Visibility = Android.Views.ViewStates.Invisible;
            SystemWebViewEngine systemWebViewEngine = new SystemWebViewEngine(systemWebView);
            
            cordovaWebView = new CordovaWebViewImpl(systemWebViewEngine);
            webViewClient = new AppWebViewClient(systemWebViewEngine, this);
            webViewClient.AppUrl = AppUrl;
            webViewClient.SecUrl = AppSecUrl;
            webViewClient.DefDownloadFileName = AppDefDownloadFileName;
            webViewClient.FileDownloadTitle = AppFileDownloadTitle;
            webViewClient.AllowedUrlPrefixes = WhiteListedUrls;

            // Each handler is assigned only when supplied, so a null argument leaves the client's
            // existing value in place.
            if (delIntError != null)
            {
                webViewClient.InternetError = delIntError;
            }

            if (delPageStart != null)
            {
                webViewClient.PageStart = delPageStart;
            }

            if (delPageFinish != null)
            {
                webViewClient.PageFinish = delPageFinish;
            }

            systemWebView.SetWebViewClient(webViewClient);

            cordovaWebView.Init(cordovaInterface, configXmlParser.PluginEntries, configXmlParser.Preferences);
            cordovaWebView.ClearCache();

            // Without a progress callback no chrome client is set here.
            if (delProgressChanged != null)
            {
                systemWebView.SetWebChromeClient(new AppWebChromeClient(systemWebViewEngine, delProgressChanged));
            }

        }
        public void LoadUrl(String url = "")
        {
            // A null or empty argument falls back to AppUrl: LoadUrl() loads AppUrl, while
            // LoadUrl("x") loads "x".
            if (String.IsNullOrEmpty(url))
            {
                cordovaWebView.LoadUrl(AppUrl);
            }
            else
            {
                cordovaWebView.LoadUrl(url);
            }
        }

        public void SetErrorPage()
        {
            // Loads a bundled asset page straight into the web view rather than through Cordova;
            // Invalidate requests a redraw.
            systemWebView.LoadUrl("file:///android_asset/www/filereader.html");
            systemWebView.Invalidate();
        }

        public void ClearHistory()
        {
            cordovaWebView.ClearHistory();
        }

        public void Refresh()
        {
            // Stopping first cancels any load in progress before the current Cordova URL is
            // requested again.
            cordovaWebView.StopLoading();
            cordovaWebView.LoadUrl(cordovaWebView.Url);
        }

        public void SetBrowserVisibility(ViewStates state)
        {
            systemWebView.Visibility = state;
        }

        public void GoBack()
        {
            // Does nothing when the web view has no back history.
            if (systemWebView.CanGoBack())
            {
                systemWebView.GoBack();
            }
        }

        /// <summary>
        /// Empty hook that subclasses can override.
        /// </summary>
        public virtual void OnLogoutInitiated()
        {
        }

        public void OpenExternalUrl(string url)
        {
            // Hands the URL to whichever app handles ACTION_VIEW; if no app does, StartActivity
            // throws ActivityNotFoundException.
            StartActivity(new Intent(Intent.ActionView, Android.Net.Uri.Parse(url)));
        }
    }

    public class AppWebFragmentCordovaInterface : Java.Lang.Object, ICordovaInterface
    {
        AppWebFragment fragment;
        Java.Util.Concurrent.IExecutorService threadPool;
        private AppWebFragment Fragment
        {
            get => fragment;
            set => fragment = value;
        }

        public AppWebFragmentCordovaInterface(AppWebFragment fragment)
        {
            Fragment = fragment;
        }

        /// <summary>
        /// Reports every permission as granted without checking it.
        /// </summary>
        public bool HasPermission(string p0)
        {

            return true;
        }

        public Java.Lang.Object OnMessage(string p0, Java.Lang.Object p1)
        {
            return null;
        }

        public void RequestPermission(CordovaPlugin p0, int p1, string p2)
        {
        }

        public void RequestPermissions(CordovaPlugin p0, int p1, string[] p2)
        {
        }

        public void SetActivityResultCallback(CordovaPlugin p0)
        {
        }

        public void StartActivityForResult(CordovaPlugin p0, Intent p1, int p2)
        {
        }

        public Java.Util.Concurrent.IExecutorService ThreadPool => threadPool;

        /// <summary>
        /// Null until the fragment has been attached.
        /// </summary>
        public Android.App.Activity Activity => Fragment.RootActivity;


    }
}
