// Stand-in for the Android framework's smaller parts the app names: Android.Provider (documents and media store
// URIs), Android.Database (cursors over the content resolver's rows), Android.Util (attribute sets, display
// metrics), Android.Preferences (imported only), Android.Manifest / Android.Resource (the platform's
// permission names and resource ids), Android.Bluetooth (imported only).
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;

namespace Android.Provider
{
	public static partial class DocumentsContract
	{
		/// <summary>content://&lt;…documents provider&gt;/document/&lt;id&gt;.</summary>
		public static bool IsDocumentUri(Context context, Android.Net.Uri uri) =>
			uri != null && uri.Scheme == "content" && uri.Authority != null && uri.Authority.EndsWith(".documents") &&
			uri.PathSegments.Count == 2 && uri.PathSegments[0] == "document";

		public static string GetDocumentId(Android.Net.Uri documentUri)
		{
			var segments = documentUri.PathSegments;
			if (segments.Count < 2 || segments[0] != "document") throw new Java.Lang.IllegalArgumentException("Invalid URI: " + documentUri);
			return segments[1];
		}
	}

	public static partial class MediaStore
	{
		public static partial class Images
		{
			public static partial class Media { public static Android.Net.Uri ExternalContentUri => Android.Net.Uri.Parse("content://media/external/images/media"); }
		}

		public static partial class Video
		{
			public static partial class Media { public static Android.Net.Uri ExternalContentUri => Android.Net.Uri.Parse("content://media/external/video/media"); }
		}

		public static partial class Audio
		{
			public static partial class Media { public static Android.Net.Uri ExternalContentUri => Android.Net.Uri.Parse("content://media/external/audio/media"); }
		}
	}
}

namespace Android.Database
{
	public partial interface ICursor : IDisposable
	{
		int Count { get; }
		int GetColumnIndexOrThrow(string columnName);
		bool MoveToFirst();
		bool MoveToNext();
		string GetString(int columnIndex);
	}

	/// <summary>Rows held in memory. Reading with no current row throws, as a cursor at -1 does.</summary>
	internal sealed partial class RowsCursor : Java.Lang.Object, ICursor
	{
		readonly string[] columns;
		readonly List<Dictionary<string, object>> rows;
		int position = -1;

		internal RowsCursor(string[] columns, List<Dictionary<string, object>> rows) { this.columns = columns; this.rows = rows; }

		public int Count => rows.Count;

		public int GetColumnIndexOrThrow(string columnName)
		{
			var i = Array.IndexOf(columns, columnName);
			if (i < 0) throw new Java.Lang.IllegalArgumentException("column '" + columnName + "' does not exist");
			return i;
		}

		public bool MoveToFirst() { position = 0; return rows.Count > 0; }
		public bool MoveToNext() { position++; return position < rows.Count; }

		public string GetString(int columnIndex)
		{
			if (position < 0 || position >= rows.Count) throw new CursorIndexOutOfBoundsException("Index " + position + " requested, with a size of " + rows.Count);
			return rows[position].TryGetValue(columns[columnIndex], out var v) ? Convert.ToString(v, System.Globalization.CultureInfo.InvariantCulture) : null;
		}
	}

	public partial class CursorIndexOutOfBoundsException : Java.Lang.RuntimeException
	{
		public CursorIndexOutOfBoundsException(string message) : base(message) { }
	}
}

namespace Android.Util
{
	public partial interface IAttributeSet { }

	public partial class DisplayMetrics : Java.Lang.Object
	{
		public int WidthPixels { get; set; }
		public int HeightPixels { get; set; }
		public float Density { get; set; }
	}
}

namespace Android.Preferences
{
	public static partial class PreferenceManager
	{
	}
}

namespace Android
{
	public partial class Manifest
	{
		public partial class Permission
		{
			public const string ReadExternalStorage = "android.permission.READ_EXTERNAL_STORAGE";
		}
	}

	/// <summary>The platform's own resource ids (android.R).</summary>
	public partial class Resource
	{
		public partial class Id
		{
			public const int Home = 0x01000001;
		}

		public partial class Layout
		{
			public const int SimpleSpinnerDropDownItem = 0x01000002;
		}
	}
}

namespace Android.Bluetooth
{
	/// <summary>The device has no Bluetooth to offer (the app only imports the namespace).</summary>
	public partial class BluetoothAdapter : Java.Lang.Object
	{
	}
}
