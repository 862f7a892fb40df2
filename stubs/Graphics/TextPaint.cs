// Stand-in for Android's graphics (Android.Text.TextPaint): the Paint that laid-out text draws with; hands on to SkiaSharp.
namespace Android.Text
{
	public partial class TextPaint : Android.Graphics.Paint
	{
		public TextPaint() { }
	}
}
