// Stand-in for Android's graphics (Android.Graphics.ColorFilter), whose drawing hands on to SkiaSharp: only named by the UI stand-in's ImageView overload.
namespace Android.Graphics
{
	public partial class ColorFilter
	{
	}
}
