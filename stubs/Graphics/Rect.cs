// Stand-in for Android's graphics (Android.Graphics.Rect): an integer rectangle (drawable bounds); drawing with it hands on to SkiaSharp.
namespace Android.Graphics
{
	public partial class Rect
	{
		public int Left, Top, Right, Bottom;

		public Rect() { }
		public Rect(int left, int top, int right, int bottom) { Set(left, top, right, bottom); }

		public void Set(int left, int top, int right, int bottom) { Left = left; Top = top; Right = right; Bottom = bottom; }
		public int Width() => Right - Left;
		public int Height() => Bottom - Top;
		public override string ToString() => $"Rect({Left}, {Top} - {Right}, {Bottom})";
	}
}
