using System.IO;
using StandIn;
using Xunit;
namespace Tests
{
	public static class ScratchRes
	{
		public static class Color { public const int note = 1; public const int alias = 2; }
		public static class Drawable { public const int tile = 3; public const int patch = 4; }
		public static class Array { public const int tiles = 5; }
		public static class Layout { public const int row = 6; }
		public static class Id { public const int web = 7; }
	}
	public class TmpUiScratchTests
	{
		[Fact]
		public void Scratch()
		{
			var dir = Path.Combine(Path.GetTempPath(), "scratchres" + System.Guid.NewGuid());
			Directory.CreateDirectory(Path.Combine(dir, "values")); Directory.CreateDirectory(Path.Combine(dir, "drawable")); Directory.CreateDirectory(Path.Combine(dir, "layout"));
			File.WriteAllText(Path.Combine(dir, "values", "v.xml"), "<resources><color name=\"note\">#ff0000</color><color name=\"alias\">@color/note</color><string name=\"a\">Alpha</string><string-array name=\"tiles\"><item>@string/a</item><item>Beta</item></string-array></resources>");
			File.WriteAllText(Path.Combine(dir, "drawable", "patch.9.png"), "");
			File.WriteAllText(Path.Combine(dir, "layout", "row.xml"), "<LinearLayout xmlns:android=\"http://schemas.android.com/apk/res/android\"><TextView/><org.apache.cordova.engine.SystemWebView android:id=\"@+id/web\"/></LinearLayout>");
			Device.Boot(null, typeof(ScratchRes), dir);
			var ctx = Android.App.Application.Context;
			Assert.Equal(Android.Graphics.Color.Red, ctx.Resources.GetColor(ScratchRes.Color.alias));
			Assert.IsType<Android.Graphics.Drawables.BitmapDrawable>(ctx.Resources.GetDrawable(ScratchRes.Drawable.tile));
			Assert.IsType<Android.Graphics.Drawables.NinePatchDrawable>(ctx.Resources.GetDrawable(ScratchRes.Drawable.patch));
			var ad = Android.Widget.ArrayAdapter.CreateFromResource(ctx, ScratchRes.Array.tiles, ScratchRes.Layout.row);
			var sp = new Android.Widget.Spinner(ctx) { Adapter = ad };
			sp.SetSelection(1);
			Assert.Equal(new[] { "Beta" }, Screen.VisibleTexts(sp));
			Assert.IsType<Org.Apache.Cordova.Engine.SystemWebView>(sp.GetChildAt(0).FindViewById(ScratchRes.Id.web));
			var ad2 = Android.Widget.ArrayAdapter.CreateFromResource(ctx, ScratchRes.Array.tiles, 17367048);
			var sp2 = new Android.Widget.Spinner(ctx) { Adapter = ad2 };
			Assert.Equal(new[] { "Alpha" }, Screen.VisibleTexts(sp2));
		}
	}
}
