// Stand-in for the Android framework (Android.Content.Res): the app's resources, resolved through the app's
// Resource class ids (StandIn.Device.ResourceClass) against its res folder (StandIn.Device.ResDir): colours,
// strings and arrays from values/*.xml, drawables from drawable*/ (a blank placeholder where the art is missing);
// the configuration (orientation as the device is held) and the display metrics.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.Graphics;
using Android.Graphics.Drawables;

namespace Android.Content.Res
{
	public enum Orientation { Undefined = 0, Portrait = 1, Landscape = 2, Square = 3 }

	public partial class Configuration : Java.Lang.Object
	{
		public Orientation Orientation => StandIn.Device.Orientation;
	}

	public partial class Resources : Java.Lang.Object
	{
		sealed class Values
		{
			public readonly Dictionary<string, string> Items = new Dictionary<string, string>();
			public readonly Dictionary<string, List<string>> Arrays = new Dictionary<string, List<string>>();
		}

		static readonly object cacheLock = new object();
		static string valuesDir;
		static Values values;

		public partial class NotFoundException : Exception
		{
			public NotFoundException(string message) : base(message) { }
		}

		public Configuration Configuration => new Configuration();

		public Android.Util.DisplayMetrics DisplayMetrics
		{
			get
			{
				var d = new Android.Views.Display();
				return new Android.Util.DisplayMetrics { WidthPixels = d.Width, HeightPixels = d.Height, Density = 3f };
			}
		}

		public Color GetColor(int id)
		{
			var name = NameOf("Color", id) ?? throw NotFound(id);
			return Color.ParseColor(Resolve("color/" + name) ?? throw NotFound(id));
		}

		/// <summary>The drawable file of the app (drawable*/name.*); a blank one of its kind where the file holds no
		/// image, and a blank bitmap where there is no file.</summary>
		public Drawable GetDrawable(int id)
		{
			var name = NameOf("Drawable", id) ?? throw NotFound(id);
			var file = StandIn.Device.ResDir == null || !Directory.Exists(StandIn.Device.ResDir) ? null :
				Directory.GetDirectories(StandIn.Device.ResDir, "drawable*").OrderBy(d => d.Length)
					.SelectMany(d => Directory.GetFiles(d, name + ".*")).FirstOrDefault(f => System.IO.Path.GetFileName(f).Split('.')[0] == name);
			var drawable = file == null ? null : Drawable.CreateFromPath(file);
			if (drawable != null)
				return drawable;
			var blank = Bitmap.CreateBitmap(1, 1, Bitmap.Config.Argb8888);
			return file != null && file.EndsWith(".9.png", StringComparison.OrdinalIgnoreCase)
				? new NinePatchDrawable(blank, null, null, name)
				: new BitmapDrawable(blank);
		}

		internal string GetText(int id) => Resolve("string/" + (NameOf("String", id) ?? throw NotFound(id))) ?? throw NotFound(id);

		internal string[] GetTextArray(int id)
		{
			var name = NameOf("Array", id) ?? throw NotFound(id);
			var v = Load();
			if (!v.Arrays.TryGetValue(name, out var items))
				throw NotFound(id);
			return items.Select(ResolveText).ToArray();
		}

		/// <summary>An attribute value: "@string/x" (or another "@kind/x") resolved, plain text as it is.</summary>
		internal string ResolveText(string value) =>
			value != null && value.StartsWith("@") && !value.StartsWith("@android:") ? Resolve(value.Substring(1)) ?? value : value;

		string Resolve(string kindAndName)
		{
			var v = Load();
			for (var depth = 0; depth < 10 && kindAndName != null; depth++)
			{
				if (!v.Items.TryGetValue(kindAndName, out var s))
					return null;
				if (!s.StartsWith("@"))
					return s;
				kindAndName = s.Substring(1);
			}
			return null;
		}

		static NotFoundException NotFound(int id) => new NotFoundException("Resource ID #0x" + id.ToString("x"));

		static Values Load()
		{
			lock (cacheLock)
			{
				var dir = StandIn.Device.ResDir == null ? null : System.IO.Path.Combine(StandIn.Device.ResDir, "values");
				if (values != null && dir == valuesDir)
					return values;
				var v = new Values();
				if (dir != null && Directory.Exists(dir))
					foreach (var file in Directory.GetFiles(dir, "*.xml"))
						foreach (var e in XDocument.Load(file).Root.Elements())
						{
							var name = (string)e.Attribute("name");
							if (name == null) continue;
							var kind = e.Name.LocalName;
							if (kind.EndsWith("array"))
								v.Arrays[name] = e.Elements("item").Select(i => Unescape(i.Value)).ToList();
							else
								v.Items[(kind == "item" ? (string)e.Attribute("type") : kind) + "/" + name] = Unescape(e.Value);
						}
				valuesDir = dir;
				return values = v;
			}
		}

		static string Unescape(string s)
		{
			s = s.Trim();
			if (s.Length >= 2 && s.StartsWith("\"") && s.EndsWith("\"")) s = s.Substring(1, s.Length - 2);
			return s.Replace("\\n", "\n").Replace("\\t", "\t").Replace("\\'", "'").Replace("\\\"", "\"");
		}

		/// <summary>The name of an id in the app's Resource class (nested class <paramref name="kind"/>), or null.</summary>
		internal static string NameOf(string kind, int id) =>
			Fields(kind).FirstOrDefault(f => Convert.ToInt32(f.GetValue(null)) == id)?.Name;

		/// <summary>The id of a name in the app's Resource class (nested class <paramref name="kind"/>); 0 when it has none.</summary>
		internal static int IdOf(string kind, string name)
		{
			var f = Fields(kind).FirstOrDefault(x => x.Name == name);
			return f == null ? 0 : Convert.ToInt32(f.GetValue(null));
		}

		static IEnumerable<FieldInfo> Fields(string kind)
		{
			var nested = StandIn.Device.ResourceClass?.GetNestedType(kind, BindingFlags.Public | BindingFlags.NonPublic);
			return nested == null ? Enumerable.Empty<FieldInfo>() :
				nested.GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static).Where(f => f.FieldType == typeof(int));
		}
	}
}
