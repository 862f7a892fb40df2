// Stand-in for Apache Cordova's plug-in side (Org.Apache.Cordova: CordovaPlugin, CallbackContext, PluginResult,
// PluginEntry, CordovaPreferences, ICordovaInterface): a page's exec(service, action, args) reaches the plug-in's
// Execute, and the plug-in answers through its CallbackContext, which keeps every result it was sent.
using System.Collections.Generic;
using Android.Content;
using Org.Json;

namespace Org.Apache.Cordova
{
	public partial interface ICordovaInterface
	{
		Android.App.Activity Activity { get; }
		Java.Util.Concurrent.IExecutorService ThreadPool { get; }
		bool HasPermission(string p0);
		Java.Lang.Object OnMessage(string p0, Java.Lang.Object p1);
		void RequestPermission(CordovaPlugin p0, int p1, string p2);
		void RequestPermissions(CordovaPlugin p0, int p1, string[] p2);
		void SetActivityResultCallback(CordovaPlugin p0);
		void StartActivityForResult(CordovaPlugin p0, Intent p1, int p2);
	}

	public partial class CordovaPlugin : Java.Lang.Object
	{
		public string ServiceName { get; private set; }
		public ICordovaInterface Cordova { get; private set; }
		public CordovaWebViewImpl WebView { get; private set; }
		public CordovaPreferences Preferences { get; private set; }

		internal void PrivateInitialize(string serviceName, ICordovaInterface cordova, CordovaWebViewImpl webView, CordovaPreferences preferences)
		{
			ServiceName = serviceName;
			Cordova = cordova;
			WebView = webView;
			Preferences = preferences;
		}

		/// <summary>False: the action is not one of this plug-in's.</summary>
		public virtual bool Execute(string action, JSONArray args, CallbackContext callbackContext) => false;
		public virtual void OnDestroy() { }
	}

	public partial class PluginEntry : Java.Lang.Object
	{
		public PluginEntry(string service, CordovaPlugin plugin) { Service = service; Plugin = plugin; PluginClass = plugin?.GetType().FullName; }
		public PluginEntry(string service, string pluginClass, bool onload) { Service = service; PluginClass = pluginClass; Onload = onload; }
		public string Service { get; }
		public string PluginClass { get; }
		public bool Onload { get; }
		public CordovaPlugin Plugin { get; }
	}

	public partial class PluginResult : Java.Lang.Object
	{
		public enum Status { NoResult, Ok, ClassNotFoundException, IllegalAccessException, InstantiationException, MalformedUrlException, IoException, InvalidAction, JsonException, Error }

		public PluginResult(Status status) : this(status, (string)null) { }
		public PluginResult(Status status, string message) { ResultStatus = status; Message = message; }
		public PluginResult(Status status, JSONArray message) { ResultStatus = status; Message = message?.ToString(); }

		public Status ResultStatus { get; }
		/// <summary>The text sent back to the page: a string as given, an array as its JSON text.</summary>
		public string Message { get; }
		public bool KeepCallback { get; set; }
	}

	public partial class CallbackContext : Java.Lang.Object
	{
		readonly List<PluginResult> results = new List<PluginResult>();

		public CallbackContext(string callbackId, CordovaWebViewImpl webView) { CallbackId = callbackId; WebView = webView; }
		public string CallbackId { get; }
		public CordovaWebViewImpl WebView { get; }
		bool finished;

		/// <summary>Every result that reached the page, in order.</summary>
		public List<PluginResult> Results { get { lock (results) return new List<PluginResult>(results); } }
		/// <summary>The last result that reached the page, or null.</summary>
		public PluginResult Result { get { lock (results) return results.Count > 0 ? results[results.Count - 1] : null; } }

		/// <summary>A result sent after the final one is dropped, as the page no longer waits for it.</summary>
		public void SendPluginResult(PluginResult pluginResult)
		{
			lock (results)
			{
				if (finished)
				{
					StandIn.Device.AddLog("Cordova: callback " + CallbackId + " already finished, result dropped");
					return;
				}
				results.Add(pluginResult);
				finished = !pluginResult.KeepCallback;
			}
		}

		public void Success() => SendPluginResult(new PluginResult(PluginResult.Status.Ok));
		public void Success(string message) => SendPluginResult(new PluginResult(PluginResult.Status.Ok, message));
		public void Success(JSONArray message) => SendPluginResult(new PluginResult(PluginResult.Status.Ok, message));
		public void Error(string message) => SendPluginResult(new PluginResult(PluginResult.Status.Error, message));
	}

	public partial class CordovaPreferences : Java.Lang.Object
	{
		readonly Dictionary<string, string> prefs = new Dictionary<string, string>(System.StringComparer.OrdinalIgnoreCase);

		public IDictionary<string, string> All => prefs;
		public void Set(string name, string value) { prefs[name] = value; }
		public void Set(string name, bool value) { Set(name, value ? "true" : "false"); }
		public void Set(string name, int value) { Set(name, value.ToString(System.Globalization.CultureInfo.InvariantCulture)); }
		public void Set(string name, double value) { Set(name, value.ToString(System.Globalization.CultureInfo.InvariantCulture)); }
		public bool Contains(string name) => prefs.ContainsKey(name);
		public string GetString(string name, string defaultValue) => prefs.TryGetValue(name, out var v) ? v : defaultValue;
		public bool GetBoolean(string name, bool defaultValue) => prefs.TryGetValue(name, out var v) && bool.TryParse(v, out var b) ? b : defaultValue;
	}
}
