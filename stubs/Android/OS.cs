// Stand-in for the Android framework (Android.OS, Android.Runtime): bundles of saved state and extras, the device's
// build level (StandIn.Device.SdkInt), the power manager's counted wake locks, the external storage folder (under
// the device's data folder), binders, and the binding attributes/enums the app's code names.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;

namespace Android.OS
{
	/// <summary>A map of typed values. A missing key or a value of another type gives the default, as on the device.</summary>
	public partial class Bundle : Java.Lang.Object
	{
		readonly Dictionary<string, object> values = new Dictionary<string, object>();

		public Bundle() { }
		public Bundle(Bundle b) { if (b != null) PutAll(b); }

		public int Size() { lock (values) return values.Count; }
		public bool ContainsKey(string key) { lock (values) return values.ContainsKey(key); }
		public void Remove(string key) { lock (values) values.Remove(key); }
		public void Clear() { lock (values) values.Clear(); }
		public void PutAll(Bundle bundle)
		{
			List<KeyValuePair<string, object>> items;
			lock (bundle.values) items = bundle.values.ToList();
			lock (values) foreach (var kv in items) values[kv.Key] = kv.Value;
		}

		void Put(string key, object value) { lock (values) values[key] = value; }
		T Get<T>(string key, T defaultValue) { lock (values) return values.TryGetValue(key, out var v) && v is T t ? t : defaultValue; }

		public void PutString(string key, string value) => Put(key, value);
		public void PutInt(string key, int value) => Put(key, value);
		public void PutBoolean(string key, bool value) => Put(key, value);
		public void PutLong(string key, long value) => Put(key, value);
		public void PutFloat(string key, float value) => Put(key, value);
		public void PutDouble(string key, double value) => Put(key, value);
		public void PutStringArray(string key, string[] value) => Put(key, value?.ToArray());
		internal void PutObject(string key, Java.Lang.Object value) => Put(key, value);

		public string GetString(string key) => Get<string>(key, null);
		public string GetString(string key, string defaultValue) => Get<string>(key, null) ?? defaultValue;
		public int GetInt(string key) => Get(key, 0);
		public int GetInt(string key, int defaultValue) => Get(key, defaultValue);
		public bool GetBoolean(string key) => Get(key, false);
		public bool GetBoolean(string key, bool defaultValue) => Get(key, defaultValue);
		public long GetLong(string key) => Get(key, 0L);
		public long GetLong(string key, long defaultValue) => Get(key, defaultValue);
		public float GetFloat(string key) => Get(key, 0f);
		public float GetFloat(string key, float defaultValue) => Get(key, defaultValue);
		public double GetDouble(string key) => Get(key, 0d);
		public double GetDouble(string key, double defaultValue) => Get(key, defaultValue);
		public string[] GetStringArray(string key) => Get<string[]>(key, null);
		internal Java.Lang.Object GetObject(string key) => Get<Java.Lang.Object>(key, null);
	}

	public enum BuildVersionCodes
	{
		Honeycomb = 11, JellyBean = 16, Kitkat = 19, Lollipop = 21, M = 23, N = 24, O = 26, P = 28, Q = 29, R = 30,
	}

	public static partial class Build
	{
		public static partial class VERSION
		{
			/// <summary>The device's API level (StandIn.Device.SdkInt).</summary>
			public static BuildVersionCodes SdkInt => (BuildVersionCodes)StandIn.Device.SdkInt;
		}
	}

	public partial interface IBinder { }

	[Flags]
	public enum WakeLockFlags
	{
		Partial = 1, ScreenDim = 6, ScreenBright = 10, Full = 26, AcquireCausesWakeup = 268435456, OnAfterRelease = 536870912,
	}

	public partial class PowerManager : Java.Lang.Object
	{
		public static PowerManager FromContext(Context context) => (PowerManager)context.GetSystemService(Context.PowerService);

		public WakeLock NewWakeLock(WakeLockFlags levelAndFlags, string tag)
		{
			var wakeLock = new WakeLock(levelAndFlags, tag);
			lock (StandIn.Device.WakeLocks) StandIn.Device.WakeLocks.Add(wakeLock);
			return wakeLock;
		}

		/// <summary>A reference-counted wake lock: each Acquire needs a Release; one Release too many throws.</summary>
		public partial class WakeLock : Java.Lang.Object
		{
			int held;

			internal WakeLock(WakeLockFlags flags, string tag) { Flags = flags; Tag = tag; }

			public WakeLockFlags Flags { get; }
			public WakeLockFlags Level => Flags & (WakeLockFlags)0xFFFF;
			public string Tag { get; }
			public int HeldCount { get { lock (this) return held; } }

			public void Acquire() { lock (this) held++; }

			public void Release()
			{
				lock (this)
				{
					if (held == 0) throw new Java.Lang.RuntimeException("WakeLock under-locked " + Tag);
					held--;
				}
			}
		}
	}

	public static partial class Environment
	{
		/// <summary>The shared storage folder (&lt;data folder&gt;/sdcard on this device).</summary>
		public static Java.IO.File ExternalStorageDirectory
		{
			get
			{
				System.IO.Directory.CreateDirectory(StandIn.Device.ExternalStorageDir);
				return new Java.IO.File(StandIn.Device.ExternalStorageDir);
			}
		}
	}
}

namespace Android.Runtime
{
	public enum JniHandleOwnership { DoNotTransfer = 0, TransferLocalRef = 1, TransferGlobalRef = 2 }

	/// <summary>Marks a parameter whose enum type was generated from Java int constants; nothing reads it.</summary>
	[AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
	public partial class GeneratedEnumAttribute : Attribute { }
}
