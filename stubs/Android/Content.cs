// Stand-in for the Android framework (Android.Content, Android.Content.PM, Android.Content.Res.AssetManager): the
// context the app reaches the device through (activities, services, broadcasts, preferences, system services, app
// folders, content), intents with their extras, receivers and filters, shared preferences kept as one XML file per
// name under the app's data folder, the clipboard, the content resolver (FileProvider and media store URIs), the
// package manager's component switches, and the app's assets folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;

namespace Android.Content
{
	public enum FileCreationMode { Private = 0, WorldReadable = 1, WorldWriteable = 2, Append = 32768, MultiProcess = 4 }

	[Flags]
	public enum ActivityFlags { GrantReadUriPermission = 1, GrantWriteUriPermission = 2, ClearTop = 67108864, NewTask = 268435456, SingleTop = 536870912 }

	public partial class ActivityNotFoundException : Java.Lang.RuntimeException
	{
		public ActivityNotFoundException(string message) : base(message) { }
	}

	public partial class Context : Java.Lang.Object
	{
		public const string ClipboardService = "clipboard";
		public const string ConnectivityService = "connectivity";
		public const string PowerService = "power";
		public const string InputMethodService = "input_method";

		public Context() { }
		public Context(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

		public Context ApplicationContext => StandIn.Device.Application;
		public string PackageName => StandIn.Device.PackageName;
		public PackageManager PackageManager => new PackageManager();
		public Android.Content.Res.Resources Resources => new Android.Content.Res.Resources();
		public Android.Content.Res.AssetManager Assets => new Android.Content.Res.AssetManager();
		public ContentResolver ContentResolver => new ContentResolver();

		public Java.IO.File FilesDir => Folder(StandIn.Device.FilesDir);
		public Java.IO.File CacheDir => Folder(StandIn.Device.CacheDir);

		static Java.IO.File Folder(string path)
		{
			Directory.CreateDirectory(path);
			return new Java.IO.File(path);
		}

		public ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode) => StandIn.Device.Preferences(name ?? "null");

		/// <summary>The system service of that name (StandIn.Device.SystemServices), or null when there is none.</summary>
		public Java.Lang.Object GetSystemService(string name) =>
			name != null && StandIn.Device.SystemServices.TryGetValue(name, out var make) ? make(this) : null;

		public Permission CheckSelfPermission(string permission) =>
			StandIn.Device.SdkInt < 23 || StandIn.Device.GrantedPermissions.Contains(permission) ? Permission.Granted : Permission.Denied;

		/// <summary>Starts an activity of the app (on the UI thread, after the caller's current work) or hands an
		/// implicit intent to another app (at once; ActivityNotFoundException when none takes it).</summary>
		public virtual void StartActivity(Intent intent)
		{
			if (StandIn.Device.ComponentType(intent) == null) StandIn.Device.HandToOtherApp(intent);
			else StandIn.Device.Post(() => StandIn.Device.StartActivityNow(intent, null, -1));
		}

		public ComponentName StartService(Intent service) => StandIn.Device.StartService(this, service);
		public bool StopService(Intent service) => StandIn.Device.StopService(service);

		public void SendBroadcast(Intent intent) => StandIn.Device.Broadcast(intent);
		/// <summary>
		/// In this stub, receiverPermission is ignored and every matching receiver gets the
		/// broadcast. Android delivers only to receivers that hold that permission.
		/// </summary>
		public void SendOrderedBroadcast(Intent intent, string receiverPermission) => StandIn.Device.Broadcast(intent);

		/// <summary>
		/// This stub always returns null. Android returns the current sticky broadcast matching the
		/// filter, if there is one.
		/// </summary>
		public Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter)
		{
			StandIn.Device.Register(this, receiver, filter);
			return null;
		}

		public void UnregisterReceiver(BroadcastReceiver receiver) => StandIn.Device.Unregister(receiver);
	}

	public partial class ContextWrapper : Context
	{
		public ContextWrapper() { }
		public ContextWrapper(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
	}

	public partial class ComponentName : Java.Lang.Object
	{
		public ComponentName(string pkg, string cls) { PackageName = pkg; ClassName = cls; }
		public ComponentName(Context context, Java.Lang.Class cls) : this(context.PackageName, cls.Name) { Type = cls.Type; }
		public ComponentName(Context context, Type cls) : this(context.PackageName, cls.FullName) { Type = cls; }

		public string PackageName { get; }
		public string ClassName { get; }
		internal Type Type { get; }
		public override string ToString() => "ComponentInfo{" + PackageName + "/" + ClassName + "}";
	}

	public partial class Intent : Java.Lang.Object
	{
		/// <summary>
		/// These strings lack Android's "android." prefix (Android uses
		/// android.intent.action.VIEW), so their values differ from the platform's.
		/// </summary>
		public const string ActionView = "intent.action.VIEW";
		public const string ActionSend = "intent.action.SEND";
		public const string ActionChooser = "intent.action.CHOOSER";
		public const string ExtraText = "intent.extra.TEXT";
		public const string ExtraIntent = "intent.extra.INTENT";
		public const string ExtraTitle = "intent.extra.TITLE";

		Bundle extras;

		public Intent() { }
		public Intent(string action) { Action = action; }
		public Intent(string action, Android.Net.Uri uri) { Action = action; Data = uri; }
		public Intent(Context packageContext, Type type) { SetClass(packageContext, type); }
		public Intent(Intent original)
		{
			Action = original.Action;
			Data = original.Data;
			Type = original.Type;
			Component = original.Component;
			Flags = original.Flags;
			if (original.extras != null) extras = new Bundle(original.extras);
		}

		public string Action { get; set; }
		public Android.Net.Uri Data { get; set; }
		public string Type { get; set; }
		public ComponentName Component { get; set; }
		public ActivityFlags Flags { get; set; }
		/// <summary>A copy of the extras, or null when there are none.</summary>
		public Bundle Extras => extras == null ? null : new Bundle(extras);

		public Intent SetAction(string action) { Action = action; return this; }
		public Intent SetData(Android.Net.Uri data) { Data = data; Type = null; return this; }
		public Intent SetType(string type) { Type = type; Data = null; return this; }
		public Intent SetDataAndType(Android.Net.Uri data, string type) { Data = data; Type = type; return this; }
		public Intent SetClass(Context packageContext, Type cls) { Component = new ComponentName(packageContext, cls); return this; }
		public Intent AddFlags(ActivityFlags flags) { Flags |= flags; return this; }

		Bundle Put() => extras ??= new Bundle();
		public Intent PutExtra(string name, string value) { Put().PutString(name, value); return this; }
		public Intent PutExtra(string name, int value) { Put().PutInt(name, value); return this; }
		public Intent PutExtra(string name, bool value) { Put().PutBoolean(name, value); return this; }
		public Intent PutExtra(string name, long value) { Put().PutLong(name, value); return this; }
		public Intent PutExtra(string name, float value) { Put().PutFloat(name, value); return this; }
		public Intent PutExtra(string name, double value) { Put().PutDouble(name, value); return this; }
		public Intent PutExtra(string name, string[] value) { Put().PutStringArray(name, value); return this; }
		public Intent PutExtra(string name, Java.Lang.Object value) { Put().PutObject(name, value); return this; }

		public string GetStringExtra(string name) => extras?.GetString(name);
		public int GetIntExtra(string name, int defaultValue) => extras == null ? defaultValue : extras.GetInt(name, defaultValue);
		public bool GetBooleanExtra(string name, bool defaultValue) => extras == null ? defaultValue : extras.GetBoolean(name, defaultValue);
		public Java.Lang.Object GetParcelableExtra(string name) => extras?.GetObject(name);

		/// <summary>The system's app chooser for <paramref name="target"/>.</summary>
		public static Intent CreateChooser(Intent target, string title) =>
			new Intent(ActionChooser).PutExtra(ExtraIntent, target).PutExtra(ExtraTitle, title);

		public override string ToString() =>
			"Intent { " + string.Join(" ", new[] { Action == null ? null : "act=" + Action, Data == null ? null : "dat=" + Data,
				Type == null ? null : "typ=" + Type, Flags == 0 ? null : "flg=0x" + ((int)Flags).ToString("x"),
				Component == null ? null : "cmp=" + Component.ClassName, extras == null ? null : "(has extras)" }.Where(x => x != null)) + " }";
	}

	public partial class IntentFilter : Java.Lang.Object
	{
		readonly List<string> actions = new List<string>();

		public IntentFilter() { }
		public IntentFilter(string action) { AddAction(action); }

		public int Priority { get; set; }
		public void AddAction(string action) => actions.Add(action);
		/// <summary>
		/// This stub matches on the action alone. Android also tests the intent's categories and
		/// data against the filter.
		/// </summary>
		internal bool Matches(Intent intent) => intent.Action != null && actions.Contains(intent.Action);
	}

	public abstract partial class BroadcastReceiver : Java.Lang.Object
	{
		public abstract void OnReceive(Context context, Intent intent);
	}

	public partial interface ISharedPreferences : IDisposable
	{
		IDictionary<string, object> All { get; }
		bool Contains(string key);
		string GetString(string key, string defValue);
		bool GetBoolean(string key, bool defValue);
		int GetInt(string key, int defValue);
		long GetLong(string key, long defValue);
		float GetFloat(string key, float defValue);
		ISharedPreferencesEditor Edit();
	}

	public partial interface ISharedPreferencesEditor : IDisposable
	{
		ISharedPreferencesEditor PutString(string key, string value);
		ISharedPreferencesEditor PutBoolean(string key, bool value);
		ISharedPreferencesEditor PutInt(string key, int value);
		ISharedPreferencesEditor PutLong(string key, long value);
		ISharedPreferencesEditor PutFloat(string key, float value);
		ISharedPreferencesEditor Remove(string key);
		ISharedPreferencesEditor Clear();
		bool Commit();
		void Apply();
	}

	/// <summary>One preferences file (shared_prefs/name.xml, Android's map format): read on first use, written on commit.</summary>
	internal sealed partial class SharedPreferencesFile : Java.Lang.Object, ISharedPreferences
	{
		readonly string path;
		Dictionary<string, object> map;

		internal SharedPreferencesFile(string path) { this.path = path; }

		Dictionary<string, object> Map
		{
			get
			{
				if (map != null) return map;
				map = new Dictionary<string, object>();
				if (File.Exists(path))
					foreach (var e in XDocument.Load(path).Root.Elements())
					{
						var key = (string)e.Attribute("name");
						var v = (string)e.Attribute("value");
						map[key] = e.Name.LocalName switch
						{
							"boolean" => bool.Parse(v),
							"int" => int.Parse(v, System.Globalization.CultureInfo.InvariantCulture),
							"long" => long.Parse(v, System.Globalization.CultureInfo.InvariantCulture),
							"float" => float.Parse(v, System.Globalization.CultureInfo.InvariantCulture),
							_ => e.Value,
						};
					}
				return map;
			}
		}

		T Get<T>(string key, T defValue)
		{
			lock (this)
			{
				if (!Map.TryGetValue(key, out var v) || v == null) return defValue;
				if (v is T t) return t;
				throw new Java.Lang.ClassCastException(v.GetType().Name + " cannot be cast to " + typeof(T).Name);
			}
		}

		public IDictionary<string, object> All { get { lock (this) return new Dictionary<string, object>(Map); } }
		public bool Contains(string key) { lock (this) return Map.ContainsKey(key); }
		public string GetString(string key, string defValue) => Get(key, defValue);
		public bool GetBoolean(string key, bool defValue) => Get(key, defValue);
		public int GetInt(string key, int defValue) => Get(key, defValue);
		public long GetLong(string key, long defValue) => Get(key, defValue);
		public float GetFloat(string key, float defValue) => Get(key, defValue);
		public ISharedPreferencesEditor Edit() => new Editor(this);

		internal void Apply(List<Action<Dictionary<string, object>>> changes)
		{
			lock (this)
			{
				foreach (var change in changes) change(Map);
				Directory.CreateDirectory(Path.GetDirectoryName(path));
				var doc = new XDocument(new XElement("map", Map.Select(kv => kv.Value switch
				{
					string s => new XElement("string", new XAttribute("name", kv.Key), s),
					bool b => new XElement("boolean", new XAttribute("name", kv.Key), new XAttribute("value", b ? "true" : "false")),
					int i => new XElement("int", new XAttribute("name", kv.Key), new XAttribute("value", i)),
					long l => new XElement("long", new XAttribute("name", kv.Key), new XAttribute("value", l)),
					float f => new XElement("float", new XAttribute("name", kv.Key), new XAttribute("value", f.ToString("R", System.Globalization.CultureInfo.InvariantCulture))),
					_ => null,
				})));
				var tmp = path + ".tmp";
				doc.Save(tmp);
				File.Move(tmp, path, true);
			}
		}

		sealed class Editor : Java.Lang.Object, ISharedPreferencesEditor
		{
			readonly SharedPreferencesFile owner;
			readonly List<Action<Dictionary<string, object>>> changes = new List<Action<Dictionary<string, object>>>();
			bool clear;

			public Editor(SharedPreferencesFile owner) { this.owner = owner; }

			ISharedPreferencesEditor Set(string key, object value)
			{
				changes.Add(m => { if (value == null) m.Remove(key); else m[key] = value; });
				return this;
			}

			public ISharedPreferencesEditor PutString(string key, string value) => Set(key, value);
			public ISharedPreferencesEditor PutBoolean(string key, bool value) => Set(key, value);
			public ISharedPreferencesEditor PutInt(string key, int value) => Set(key, value);
			public ISharedPreferencesEditor PutLong(string key, long value) => Set(key, value);
			public ISharedPreferencesEditor PutFloat(string key, float value) => Set(key, value);
			public ISharedPreferencesEditor Remove(string key) => Set(key, null);
			public ISharedPreferencesEditor Clear() { clear = true; return this; }

			public bool Commit()
			{
				var all = changes.ToList();
				if (clear) all.Insert(0, m => m.Clear());
				changes.Clear();
				clear = false;
				owner.Apply(all);
				// This stub always returns true, and a failed write throws. Android's Commit
				// returns false instead.
				return true;
			}

			/// <summary>
			/// In this stub the file is written before Apply returns. Android updates memory at
			/// once and writes the file in the background.
			/// </summary>
			public void Apply() => Commit();
		}
	}

	public partial class ClipboardManager : Java.Lang.Object
	{
		/// <summary>The device's one clipboard text.</summary>
		public string Text
		{
			get => StandIn.Device.ClipboardText;
			set => StandIn.Device.ClipboardText = value;
		}
	}

	public static partial class ContentUris
	{
		public static Android.Net.Uri WithAppendedId(Android.Net.Uri contentUri, long id) =>
			Android.Net.Uri.Parse(contentUri.ToString().TrimEnd('/') + "/" + id.ToString(System.Globalization.CultureInfo.InvariantCulture));
	}

	/// <summary>
	/// The device's content providers as the app meets them: the app's FileProvider (content://&lt;authority&gt;/&lt;root&gt;/...,
	/// columns _display_name and _size), the media store (content://media/external/&lt;kind&gt;/media[/id], column _data
	/// = the file, _id; StandIn.Device.AddToMediaStore), and file: URIs. Unknown providers give a null cursor.
	/// </summary>
	public partial class ContentResolver : Java.Lang.Object
	{
		public Stream OpenInputStream(Android.Net.Uri uri)
		{
			var path = FileOf(uri) ?? throw new Java.IO.FileNotFoundException("No content provider: " + uri);
			return File.OpenRead(path);
		}

		public Android.Database.ICursor Query(Android.Net.Uri uri, string[] projection, string selection, string[] selectionArgs, string sortOrder)
		{
			if (uri.Scheme != "content") return null;
			var segments = uri.PathSegments;
			if (uri.Authority == "media" && segments.Count >= 3 && segments[2] == "media")
			{
				var kind = segments[1];
				string id = segments.Count > 3 ? segments[3] : null;
				if (id == null && selection == "_id=?" && selectionArgs?.Length == 1) id = selectionArgs[0];
				else if (id == null && selection != null) throw new Java.Lang.IllegalArgumentException("Unsupported selection: " + selection);
				var rows = new List<Dictionary<string, object>>();
				if (id != null && long.TryParse(id, out var n) && StandIn.Device.MediaPath(kind, n) is string p)
					rows.Add(new Dictionary<string, object> { ["_id"] = n, ["_data"] = p, ["_display_name"] = Path.GetFileName(p) });
				return new Android.Database.RowsCursor(projection ?? new[] { "_id", "_data", "_display_name" }, rows);
			}
			if (uri.Authority == StandIn.FileProviderRoots.Authority && FileOf(uri) is string file)
			{
				var row = new Dictionary<string, object> { ["_display_name"] = Path.GetFileName(file), ["_size"] = new FileInfo(file).Length };
				return new Android.Database.RowsCursor((projection ?? row.Keys.ToArray()).Where(row.ContainsKey).ToArray(), new List<Dictionary<string, object>> { row });
			}
			return null;
		}

		internal static string FileOf(Android.Net.Uri uri)
		{
			if (uri.Scheme == "file") return uri.Path;
			if (uri.Scheme != "content") return null;
			var segments = uri.PathSegments;
			if (uri.Authority == "media" && segments.Count == 4 && long.TryParse(segments[3], out var id))
				return StandIn.Device.MediaPath(segments[1], id);
			if (uri.Authority == StandIn.FileProviderRoots.Authority && segments.Count >= 1 && StandIn.FileProviderRoots.Root(segments[0]) is string root)
				return Path.Combine(new[] { root }.Concat(segments.Skip(1)).ToArray());
			return null;
		}
	}
}

namespace Android.Content.PM
{
	public enum Permission { Denied = -1, Granted = 0 }

	public enum ScreenOrientation
	{
		Unspecified = -1, Landscape = 0, Portrait = 1, User = 2, Behind = 3, Sensor = 4, Nosensor = 5,
		SensorLandscape = 6, SensorPortrait = 7, ReverseLandscape = 8, ReversePortrait = 9, FullSensor = 10, Locked = 14,
	}

	public enum ComponentEnabledState { Default = 0, Enabled = 1, Disabled = 2 }

	[Flags]
	public enum ComponentEnableOption { DontKillApp = 1 }

	/// <summary>The device's package manager for this app: switches the app's components on and off.</summary>
	public partial class PackageManager : Java.Lang.Object
	{
		/// <summary>
		/// This stub ignores flags. On Android, leaving out DontKillApp kills the app when the
		/// component state changes.
		/// </summary>
		public void SetComponentEnabledSetting(ComponentName componentName, ComponentEnabledState newState, ComponentEnableOption flags) =>
			StandIn.Device.SetComponentState(componentName, newState);
	}
}

namespace Android.Content.Res
{
	/// <summary>The app's assets: files under StandIn.Device.AssetsDir.</summary>
	public partial class AssetManager : Java.Lang.Object
	{
		public Stream Open(string fileName)
		{
			var path = StandIn.Device.AssetsDir == null ? null : Path.Combine(StandIn.Device.AssetsDir, fileName);
			if (path == null || !File.Exists(path)) throw new Java.IO.FileNotFoundException(fileName);
			return File.OpenRead(path);
		}
	}
}

namespace StandIn
{
	/// <summary>The paths the app's FileProvider exposes (as its file_paths XML would): files, cache, external.</summary>
	internal static class FileProviderRoots
	{
		internal static string Authority => Device.FileProviderAuthority ?? Device.PackageName + ".provider";

		internal static readonly string[] Names = { "files", "cache", "external" };

		internal static string Root(string name) => name switch
		{
			"files" => Device.FilesDir,
			"cache" => Device.CacheDir,
			"external" => Device.ExternalStorageDir,
			_ => null,
		};
	}
}
