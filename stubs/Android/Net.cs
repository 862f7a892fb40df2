// Stand-in for the Android framework (Android.Net, Android.Net.Wifi): URIs as the app parses and builds them, and
// the connectivity manager reporting the connection the device is set to (StandIn.Device.Network).
using System;
using System.Collections.Generic;
using System.Linq;

namespace Android.Net
{
	/// <summary>A URI: scheme ":" ["//" authority] path ["?" query] ["#" fragment]; Path and segments are decoded.</summary>
	public partial class Uri : Java.Lang.Object
	{
		readonly string text;

		Uri(string text)
		{
			this.text = text;
			var rest = text;
			var hash = rest.IndexOf('#');
			if (hash >= 0) { Fragment = System.Uri.UnescapeDataString(rest.Substring(hash + 1)); rest = rest.Substring(0, hash); }
			var colon = rest.IndexOf(':');
			var slash = rest.IndexOfAny(new[] { '/', '?' });
			if (colon > 0 && (slash < 0 || colon < slash))
			{
				Scheme = rest.Substring(0, colon);
				rest = rest.Substring(colon + 1);
			}
			if (rest.StartsWith("//"))
			{
				var end = rest.IndexOfAny(new[] { '/', '?' }, 2);
				Authority = end < 0 ? rest.Substring(2) : rest.Substring(2, end - 2);
				rest = end < 0 ? "" : rest.Substring(end);
			}
			var q = rest.IndexOf('?');
			if (q >= 0) { Query = System.Uri.UnescapeDataString(rest.Substring(q + 1)); rest = rest.Substring(0, q); }
			EncodedPath = rest;
		}

		public static Uri Parse(string uriString) => new Uri(uriString ?? throw new ArgumentNullException(nameof(uriString)));

		public string Scheme { get; }
		public string Authority { get; }
		public string Host => Authority?.Split('@').Last().Split(':')[0];
		public string EncodedPath { get; }
		public string Path => string.IsNullOrEmpty(EncodedPath) ? null : System.Uri.UnescapeDataString(EncodedPath);
		public string Query { get; }
		public string Fragment { get; }
		public IList<string> PathSegments => EncodedPath.Split('/', StringSplitOptions.RemoveEmptyEntries).Select(System.Uri.UnescapeDataString).ToList();

		public override string ToString() => text;
		public override bool Equals(object obj) => obj is Uri u && u.text == text;
		public override int GetHashCode() => text.GetHashCode();
	}

	public enum ConnectivityType { Mobile = 0, Wifi = 1, Wimax = 6, Ethernet = 9 }

	public partial class NetworkInfo : Java.Lang.Object
	{
		internal NetworkInfo(ConnectivityType type) { Type = type; }
		public ConnectivityType Type { get; }
		public bool IsConnected => true;
	}

	/// <summary>Reports the connection the device is set to (StandIn.Device.SetNetwork).</summary>
	public partial class ConnectivityManager : Java.Lang.Object
	{
		public const string ConnectivityAction = "android.net.conn.CONNECTIVITY_CHANGE";

		public NetworkInfo ActiveNetworkInfo => StandIn.Device.Network switch
		{
			StandIn.Network.WiFi => new NetworkInfo(ConnectivityType.Wifi),
			StandIn.Network.Mobile => new NetworkInfo(ConnectivityType.Mobile),
			_ => null,
		};
	}
}

namespace Android.Net.Wifi
{
	/// <summary>The Wi-Fi service (the app imports the namespace; the connection itself is ConnectivityManager's).</summary>
	public partial class WifiManager : Java.Lang.Object
	{
	}
}
