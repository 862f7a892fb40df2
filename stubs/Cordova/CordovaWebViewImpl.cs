// Stand-in for Apache Cordova's web view side (Org.Apache.Cordova.CordovaWebViewImpl, ConfigXmlParser): the Cordova
// web view drives a SystemWebView through its engine, keeps the plug-ins it was started with and routes a page's
// exec(service, action, args) to them; the parser reads the app's config.xml (res/xml, else assets) when there is one.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Android.Content;
using Org.Apache.Cordova.Engine;
using Org.Json;

namespace Org.Apache.Cordova
{
	public partial class CordovaWebViewImpl : Java.Lang.Object
	{
		readonly Dictionary<string, CordovaPlugin> plugins = new Dictionary<string, CordovaPlugin>();
		int callbackIds;

		public CordovaWebViewImpl(SystemWebViewEngine engine) { Engine = engine; }

		public SystemWebViewEngine Engine { get; }
		public ICordovaInterface CordovaInterface { get; private set; }
		public CordovaPreferences Preferences { get; private set; }
		public bool IsInitialized => CordovaInterface != null;
		public Android.Views.View View => Engine.View;

		public void Init(ICordovaInterface cordova, IList<PluginEntry> pluginEntries, CordovaPreferences preferences)
		{
			if (IsInitialized)
				throw new InvalidOperationException("Already initialized!");
			CordovaInterface = cordova;
			Preferences = preferences ?? new CordovaPreferences();
			Engine.Init(this);
			foreach (var entry in pluginEntries ?? new List<PluginEntry>())
			{
				var plugin = entry.Plugin ?? Create(entry.PluginClass);
				if (plugin == null)
				{
					StandIn.Device.AddLog("Cordova: no plug-in class " + entry.PluginClass + " for " + entry.Service);
					continue;
				}
				plugin.PrivateInitialize(entry.Service, cordova, this, Preferences);
				plugins[entry.Service] = plugin;
			}
		}

		static CordovaPlugin Create(string className)
		{
			if (string.IsNullOrEmpty(className))
				return null;
			// Class names match without regard to case here, unlike the case-sensitive lookup of
			// Java class names.
			var type = AppDomain.CurrentDomain.GetAssemblies().SelectMany(a => { try { return a.GetTypes(); } catch (Exception) { return new Type[0]; } })
				.FirstOrDefault(t => typeof(CordovaPlugin).IsAssignableFrom(t) && !t.IsAbstract && string.Equals(t.FullName, className, StringComparison.OrdinalIgnoreCase));
			return type == null ? null : (CordovaPlugin)Activator.CreateInstance(type);
		}

		public CordovaPlugin GetPlugin(string service) => plugins.TryGetValue(service, out var plugin) ? plugin : null;

		public void LoadUrl(string url) { LoadUrlIntoView(url, true); }
		/// <summary>
		/// recreatePlugins is ignored in this stub; Cordova resets its plug-ins before loading when
		/// it is true.
		/// </summary>
		public void LoadUrlIntoView(string url, bool recreatePlugins) { Engine.LoadUrl(url); }
		public string Url => Engine.Url;
		public void StopLoading() { Engine.StopLoading(); }
		public void ClearCache() { Engine.ClearCache(); }
		public void ClearCache(bool includeDiskFiles) { Engine.ClearCache(); }
		public void ClearHistory() { Engine.ClearHistory(); }
		public bool CanGoBack() => Engine.CanGoBack();

		public void HandleDestroy()
		{
			foreach (var plugin in plugins.Values)
				plugin.OnDestroy();
			Engine.Destroy();
		}

		/// <summary>A page's exec(service, action, args): the plug-in registered under the service runs the action
		/// with the arguments (a JSON array text); the returned context holds what the plug-in answered. An unknown
		/// service, an action the plug-in refuses or arguments that are no JSON array are answered as Cordova does.</summary>
		public CallbackContext Exec(string service, string action, string argsJson)
		{
			var callback = new CallbackContext(service + ++callbackIds, this);
			var plugin = GetPlugin(service);
			if (plugin == null)
			{
				callback.SendPluginResult(new PluginResult(PluginResult.Status.ClassNotFoundException));
				return callback;
			}
			try
			{
				if (!plugin.Execute(action, new JSONArray(string.IsNullOrEmpty(argsJson) ? "[]" : argsJson), callback))
					callback.SendPluginResult(new PluginResult(PluginResult.Status.InvalidAction));
			}
			catch (JSONException e)
			{
				callback.SendPluginResult(new PluginResult(PluginResult.Status.JsonException, e.Message));
			}
			return callback;
		}
	}

	public partial class ConfigXmlParser : Java.Lang.Object
	{
		public CordovaPreferences Preferences { get; } = new CordovaPreferences();
		public List<PluginEntry> PluginEntries { get; } = new List<PluginEntry>();
		public string LaunchUrl { get; private set; } = "file:///android_asset/www/index.html";

		public void Parse(Context context)
		{
			foreach (var path in new[] { StandIn.Device.ResDir == null ? null : Path.Combine(StandIn.Device.ResDir, "xml", "config.xml"),
				StandIn.Device.AssetsDir == null ? null : Path.Combine(StandIn.Device.AssetsDir, "config.xml") })
				if (path != null && File.Exists(path))
				{
					Parse(XDocument.Load(path));
					return;
				}
		}

		void Parse(XDocument doc)
		{
			foreach (var element in doc.Descendants())
				switch (element.Name.LocalName)
				{
					case "preference":
						Preferences.Set((string)element.Attribute("name"), (string)element.Attribute("value"));
						break;
					case "content":
						var src = (string)element.Attribute("src");
						if (!string.IsNullOrEmpty(src))
							LaunchUrl = src.Contains(":") ? src : "file:///android_asset/www/" + src;
						break;
					case "feature":
						var param = element.Elements().Where(e => e.Name.LocalName == "param");
						string Param(string name) => (string)param.FirstOrDefault(e => (string)e.Attribute("name") == name)?.Attribute("value");
						var className = Param("android-package");
						if (className != null)
							PluginEntries.Add(new PluginEntry((string)element.Attribute("name"), className, Param("onload") == "true"));
						break;
				}
		}
	}
}
