// Stand-in for the Android support libraries' app plumbing (Android.Support.V4.Content.LocalBroadcastManager and
// FileProvider, Android.Support.V7.App.AppCompatActivity): the app's in-process broadcasts (one manager per app;
// SendBroadcastSync runs the receivers on the caller's thread with the same intent object, SendBroadcast posts them to
// the UI thread) and content URIs for the app's files under the roots its FileProvider exposes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.Content;

namespace Android.Support.V4.Content
{
	public partial class LocalBroadcastManager : Java.Lang.Object
	{
		readonly List<(BroadcastReceiver Receiver, IntentFilter Filter)> receivers = new List<(BroadcastReceiver, IntentFilter)>();

		internal LocalBroadcastManager() { }

		public static LocalBroadcastManager GetInstance(Context context) => StandIn.Device.LocalBroadcasts;

		public void RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter) { lock (receivers) receivers.Add((receiver, filter)); }

		public void UnregisterReceiver(BroadcastReceiver receiver) { lock (receivers) receivers.RemoveAll(r => r.Receiver == receiver); }

		List<BroadcastReceiver> Matching(Intent intent)
		{
			lock (receivers) return receivers.Where(r => r.Filter.Matches(intent)).Select(r => r.Receiver).ToList();
		}

		/// <summary>Posts the delivery to the UI thread; false when no receiver takes the action.</summary>
		public bool SendBroadcast(Intent intent)
		{
			var targets = Matching(intent);
			if (targets.Count == 0) return false;
			StandIn.Device.Post(() => { foreach (var r in targets) r.OnReceive(StandIn.Device.Application, intent); });
			return true;
		}

		/// <summary>Runs the receivers now, on the caller's thread, with the same intent object.</summary>
		public void SendBroadcastSync(Intent intent)
		{
			foreach (var r in Matching(intent)) r.OnReceive(StandIn.Device.Application, intent);
		}
	}

	public partial class FileProvider : Java.Lang.Object
	{
		/// <summary>content://&lt;authority&gt;/&lt;root&gt;/&lt;path&gt; for a file under one of the provider's roots.</summary>
		public static Android.Net.Uri GetUriForFile(Context context, string authority, Java.IO.File file)
		{
			if (authority != StandIn.FileProviderRoots.Authority)
				throw new Java.Lang.IllegalArgumentException("Couldn't find meta-data for provider with authority " + authority);
			var full = Path.GetFullPath(file.Path);
			foreach (var name in StandIn.FileProviderRoots.Names)
			{
				var root = Path.GetFullPath(StandIn.FileProviderRoots.Root(name));
				if (full.StartsWith(root + Path.DirectorySeparatorChar))
				{
					var rel = full.Substring(root.Length + 1).Split(Path.DirectorySeparatorChar).Select(Uri.EscapeDataString);
					return Android.Net.Uri.Parse("content://" + authority + "/" + name + "/" + string.Join("/", rel));
				}
			}
			throw new Java.Lang.IllegalArgumentException("Failed to find configured root that contains " + full);
		}
	}
}

namespace Android.Support.V7.App
{
	public partial class AppCompatActivity : Android.App.Activity
	{
	}
}
