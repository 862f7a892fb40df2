// Stand-in for Android's graphics (Android.Graphics.Canvas): drawing into a Bitmap, handed on to SkiaSharp's SKCanvas.
using System;
using SkiaSharp;

namespace Android.Graphics
{
	public partial class Canvas : IDisposable
	{
		internal SKCanvas Sk { get; private set; }

		public Canvas(Bitmap bitmap)
		{
			if (!bitmap.IsMutable) throw new InvalidOperationException("Immutable bitmap passed to Canvas constructor");
			Sk = new SKCanvas(bitmap.Sk);
		}

		public int Density { get; set; }

		// Blends the colour over the whole canvas (source-over).
		public void DrawColor(Color color) { Sk.DrawColor(color.ToSk(), SKBlendMode.SrcOver); }

		public void Translate(float dx, float dy) { Sk.Translate(dx, dy); }

		public void Dispose()
		{
			Sk?.Flush();
			Sk?.Dispose();
			Sk = null;
		}
	}
}
