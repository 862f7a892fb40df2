using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.Json;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Webkit;
using AppLib;
using Org.Apache.Cordova;
using Org.Apache.Cordova.Engine;
using StandIn;
using Xunit;

namespace Tests
{
	/// <summary>
	/// The institute code "demo" becomes the host of the ERP addresses checked below.
	/// </summary>
	public class WebApp : DortaZa.Application
	{
		public override void OnCreate()
		{
			base.OnCreate();
			MainAppState = new DortaZa.ApplicationState { InstCode = "demo" };
		}
	}

	/// <summary>
	/// The host gives the fragment a web view with a fixed id, and it routes the doc viewer to
	/// DocScreen.
	/// </summary>
	public class WebHostScreen : DortaZa.Activity
	{
		public const int WebId = 0x7f0a0001;
		public SystemWebView Web;
		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			Web = new SystemWebView(this) { Id = WebId };
			SetContentView(Web);
		}
		public override Intent GetDocViewerIntent() => new Intent(this, typeof(DocScreen));
	}

	public class DocScreen : DocViewerBase
	{
		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			Dv = new WebView(this);
			SetContentView(Dv);
			InitViewer();
		}
	}

	public class WebTests
	{
		const string Www = "file:///android_asset/www/";

		static string Assets()
		{
			// A fresh directory per call keeps tests apart; each page's body is its own name, so
			// content checks can tell pages apart.
			var dir = Path.Combine(Path.GetTempPath(), "web-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(Path.Combine(dir, "www"));
			foreach (var page in new[] { "index", "next", "filereader", "doc" })
				File.WriteAllText(Path.Combine(dir, "www", page + ".html"), "<html><body>" + page + "</body></html>");
			return dir;
		}

		static T Host<T>(Android.Support.V4.App.Fragment fragment) where T : Android.App.Activity
		{
			var host = (T)Device.Launch(typeof(T));
			// The host must be an AppCompatActivity to reach the support fragment manager.
			Device.RunOnUi(() => ((Android.Support.V7.App.AppCompatActivity)(object)host).SupportFragmentManager.BeginTransaction().Add(0, fragment).Commit());
			Device.WaitIdle();
			return host;
		}

		// Job 23: the app web screen keeps allowed links in the view, opens others outside, reports its pages.
		[Fact]
		public void AppWebFragmentLoadsAllowedPagesAndSendsOthersOut()
		{
			Device.Boot(assetsDir: Assets());
			var fragment = new AppWebFragment { AppUrl = Www + "index.html", WhiteListedUrls = new List<string> { Www } };
			var host = Host<WebHostScreen>(fragment);
			var events = new List<string>();
			Device.RunOnUi(() => fragment.Initialize(host.Web, WebHostScreen.WebId, p => events.Add("progress " + p), e => events.Add("error " + e), s => events.Add("start " + s), f => events.Add("finish " + f)));

			fragment.LoadUrl();
			Device.WaitIdle();
			// Events come in this order: start, progress 10, progress 100, finish.
			Assert.Equal(new[] { "start " + Www + "index.html", "progress 10", "progress 100", "finish " + Www + "index.html" }, events);
			Assert.Contains("index", host.Web.PageContent);
			// The page stays invisible until the page itself asks the bridge to show it.
			Assert.Equal(ViewStates.Invisible, host.Web.Visibility);
			host.Web.Exec("BrowserTabBridge", "SetBrowserVisibility", "[\"Visible\"]");
			Device.WaitIdle();
			Assert.Equal(ViewStates.Visible, host.Web.Visibility);

			host.Web.ClickLink(Www + "next.html");
			// This link is outside the whitelisted prefix, so it goes to another app and the view
			// stays on next.html.
			host.Web.ClickLink("https://elsewhere.example/page");
			Device.WaitIdle();
			Assert.Equal(Www + "next.html", host.Web.Url);
			Assert.Equal("https://elsewhere.example/page", Device.HandedToOtherApps.Single().Data.ToString());

			Device.RunOnUi(() => fragment.GoBack());
			Device.WaitIdle();
			Assert.Equal(Www + "index.html", host.Web.Url);
			events.Clear();
			Device.RunOnUi(() => fragment.Refresh());
			Device.WaitIdle();
			Assert.Equal("finish " + Www + "index.html", events.Last());

			events.Clear();
			// Loading this address fails, and the failure must reach the error callback.
			fragment.LoadUrl("http://127.0.0.1:1/app");
			Device.WaitIdle();
			Assert.Contains("error http://127.0.0.1:1/app", events);
			Device.RunOnUi(() => fragment.SetErrorPage());
			Device.WaitIdle();
			Assert.Equal(Www + "filereader.html", host.Web.Url);
			Assert.Contains("filereader", host.Web.PageContent);
		}
	
		static string B64(string text) => Convert.ToBase64String(Encoding.UTF8.GetBytes(text));

		static string Call(SystemWebView web, string action, params string[] args)
		{
			// Arguments are sent as a JSON array; an unknown action would come back as
			// InvalidAction.
			var callback = web.Exec("STBridge", action, JsonSerializer.Serialize(args));
			Device.WaitIdle();
			Assert.NotEqual(PluginResult.Status.InvalidAction, callback.Result?.ResultStatus);
			// The result is null when the call returned no result.
			return callback.Result?.Message;
		}

		// Job 22 (and 24): the ERP web screen serves its installed theme decrypted, and the page's STBridge calls work.
		[Fact]
		public void ErpWebFragmentServesThemeAndAnswersBridgeCalls()
		{
			Device.Boot(typeof(WebApp), assetsDir: Assets());
			var fragment = new ErpAppWebFragment { PackVersion = 3, HomePageName = "home", TempStoragePath = Path.GetTempPath() };
			var host = Host<WebHostScreen>(fragment);
			int homeLoaded = 0;
			Device.RunOnUi(() => { fragment.FragmentView = host.Web; fragment.Initialize(host.Web, WebHostScreen.WebId, () => homeLoaded++); });

			// The private encryption helper writes the theme files in the same form the client
			// reads them.
			var client = typeof(ErpAppWebFragment).GetField("mWebViewClientEx", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(fragment);
			var encrypt = client.GetType().GetMethod("EncryptTextToFile", BindingFlags.NonPublic | BindingFlags.Instance);
			var theme = Path.Combine(DortaZa.PlatformUtils.GetAppDataDirectoryPath(), "theme");
			Directory.CreateDirectory(theme);
			// The version must match PackVersion 3; index.fle maps request paths to encrypted
			// files, one "path|file" pair per line.
			File.WriteAllText(Path.Combine(theme, "theme.ver"), "3");
			encrypt.Invoke(client, new object[] { "/app/index.html|index.bin\n/app/app.js|app.bin", Path.Combine(theme, "index.fle") });
			encrypt.Invoke(client, new object[] { "<html><script src=\"app.js\"></script>home page</html>", Path.Combine(theme, "index.bin") });
			encrypt.Invoke(client, new object[] { "var app = 1;", Path.Combine(theme, "app.bin") });
			Assert.False(fragment.ResourcePrepared);
			// Nothing is served from the theme until PrepareResources has run.
			fragment.PrepareResources();
			Assert.True(fragment.ResourcePrepared);

			fragment.LoadUrl();
			Device.WaitIdle();
			Assert.Equal("http://demo.cloudapp.net/app/index.html#home", host.Web.Url);
			Assert.Contains("home page", host.Web.PageContent);
			// The script referenced by the page is also served from the theme, and it is the only
			// extra resource loaded.
			Assert.Equal(new[] { "http://demo.cloudapp.net/app/app.js" }, host.Web.LoadedResources);
			Assert.Equal(1, homeLoaded);

			Call(host.Web, "SetLocalData", "box", "note", "secret text");
			Assert.Equal("secret text", Call(host.Web, "GetLocalData", "box", "note"));
			var stored = File.ReadAllBytes(Path.Combine(DortaZa.FileUtils.GetAppDataDirectoryPath(), "LocalResources", "box", "note"));
			// Local data is stored in a form that does not show the plain text.
			Assert.DoesNotContain("secret", Encoding.UTF8.GetString(stored));
			Call(host.Web, "SetLocalResource", "box", "style", "plain text");
			Assert.Equal("plain text", Call(host.Web, "GetLocalResource", "box", "style"));
			Assert.Equal("abc", Call(host.Web, "DecryptData", Call(host.Web, "EncryptData", "abc")));
			// An asset is handed over byte for byte, binary and non-ASCII alike.
			var asset = new byte[] { 0x89, 0x50, 0x00, 0xC3, 0xA9, 0xFF };
			File.WriteAllBytes(Path.Combine(Device.AssetsDir, "www", "logo.png"), asset);
			Assert.Equal(asset, fragment.GetLocalAssetFile("www/logo.png"));
			Call(host.Web, "SetClipboardText", "copied");
			Assert.Equal("copied", Call(host.Web, "GetClipboardText"));

			Call(host.Web, "ShareText", B64("hello"));
			Call(host.Web, "OpenExternalB64EncodedUrl", B64("https://elsewhere.example/x"));
			// The handed-over intents keep the order of the calls: the share first, then the
			// address.
			Assert.Equal("hello", Device.HandedToOtherApps[0].GetStringExtra(Intent.ExtraText));
			Assert.Equal("https://elsewhere.example/x", Device.HandedToOtherApps[1].Data.ToString());

			Call(host.Web, "InitDeleteCache");
			// InitDeleteCache empties LocalResources but leaves the directory itself in place.
			Assert.Empty(Directory.GetFileSystemEntries(Path.Combine(DortaZa.FileUtils.GetAppDataDirectoryPath(), "LocalResources")));
			Assert.Equal(PluginResult.Status.InvalidAction, host.Web.Exec("STBridge", "NoSuchAction", "[]").Result.ResultStatus);

			// Job 24: the doc viewer opens with the address the page asked for.
			Call(host.Web, "OpenUrlInDocViewer", B64(Www + "doc.html"));
			var viewer = Assert.IsType<DocScreen>(Device.CurrentActivity);
			Assert.Equal(Www + "doc.html", viewer.Dv.Url);
			Assert.Contains("doc", viewer.Dv.PageContent);
		}
	}
}
