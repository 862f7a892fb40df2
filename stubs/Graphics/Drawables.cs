// Stand-in for Android's graphics (Android.Graphics.Drawables): drawables with bounds that draw on a Canvas
// (bitmaps stretched or tiled, nine-patches stretched), handed on to SkiaSharp.
using System;
using System.IO;
using Android.Graphics;
using SkiaSharp;

namespace Android.Graphics.Drawables
{
	public abstract partial class Drawable : IDisposable
	{
		public Rect Bounds { get; } = new Rect();

		public void SetBounds(int left, int top, int right, int bottom) { Bounds.Set(left, top, right, bottom); }

		public virtual int IntrinsicWidth => -1;
		public virtual int IntrinsicHeight => -1;

		public abstract void Draw(Canvas canvas);

		// An image file as a drawable: "*.9.png" gives a NinePatchDrawable, other images a BitmapDrawable, null when
		// the file is no image.
		public static Drawable CreateFromPath(string pathName)
		{
			Bitmap bmp = BitmapFactory.DecodeFile(pathName);
			if (bmp == null) return null;
			if (pathName.EndsWith(".9.png", StringComparison.OrdinalIgnoreCase)) return new NinePatchDrawable(bmp, null, null, pathName);
			return new BitmapDrawable(bmp);
		}

		internal static SKRect ToSk(Rect r) => new SKRect(r.Left, r.Top, r.Right, r.Bottom);

		public virtual void Dispose() { }
	}

	public partial class BitmapDrawable : Drawable
	{
		public BitmapDrawable(Bitmap bitmap) { Bitmap = bitmap; }

		public Bitmap Bitmap { get; }
		public Shader.TileMode? TileModeX { get; set; }
		public Shader.TileMode? TileModeY { get; set; }
		public override int IntrinsicWidth => Bitmap?.Width ?? -1;
		public override int IntrinsicHeight => Bitmap?.Height ?? -1;

		public void SetTileModeXY(Shader.TileMode xmode, Shader.TileMode ymode) { TileModeX = xmode; TileModeY = ymode; }

		// Without tile modes the bitmap is stretched over the bounds; with them it repeats from the canvas origin,
		// filling the bounds.
		public override void Draw(Canvas canvas)
		{
			if (Bitmap == null) return;
			using (var paint = new SKPaint { IsAntialias = true })
			using (SKImage image = SKImage.FromBitmap(Bitmap.Sk))
			{
				if (TileModeX == null && TileModeY == null)
				{
					canvas.Sk.DrawImage(image, ToSk(Bounds), new SKSamplingOptions(SKFilterMode.Linear, SKMipmapMode.None), paint);
					return;
				}
				using (SKShader shader = image.ToShader(Shader.ToSk(TileModeX ?? Shader.TileMode.Clamp), Shader.ToSk(TileModeY ?? Shader.TileMode.Clamp)))
				{
					paint.Shader = shader;
					canvas.Sk.DrawRect(ToSk(Bounds), paint);
				}
			}
		}
	}

	public partial class NinePatchDrawable : Drawable
	{
		readonly Bitmap image;
		readonly SKRectI center;

		// The bitmap is a nine-patch image as drawn: when its 1-px border carries black marks, they say (top row,
		// left column) which middle part stretches and the border is left out; with no marks the whole image
		// stretches. The compiled chunk is not read.
		public NinePatchDrawable(Bitmap bitmap, byte[] chunk, Rect padding, string srcName)
		{
			SKBitmap src = bitmap.Sk;
			int x0 = -1, x1 = -1, y0 = -1, y1 = -1;
			for (int x = 1; x < src.Width - 1; x++)
				if (IsMark(src.GetPixel(x, 0))) { if (x0 < 0) x0 = x; x1 = x; }
			for (int y = 1; y < src.Height - 1; y++)
				if (IsMark(src.GetPixel(0, y))) { if (y0 < 0) y0 = y; y1 = y; }
			if (src.Width > 2 && src.Height > 2 && (x0 >= 0 || y0 >= 0))
			{
				var inner = new SKBitmap();
				src.ExtractSubset(inner, new SKRectI(1, 1, src.Width - 1, src.Height - 1));
				image = new Bitmap(inner.Copy(), false);
				inner.Dispose();
				center = new SKRectI(x0 < 0 ? 0 : x0 - 1, y0 < 0 ? 0 : y0 - 1, x0 < 0 ? image.Width : x1, y0 < 0 ? image.Height : y1);
			}
			else
			{
				image = bitmap;
				center = new SKRectI(0, 0, bitmap.Width, bitmap.Height);
			}
		}

		static bool IsMark(SKColor c) => c.Alpha == 255 && c.Red == 0 && c.Green == 0 && c.Blue == 0;

		public override int IntrinsicWidth => image.Width;
		public override int IntrinsicHeight => image.Height;

		public override void Draw(Canvas canvas)
		{
			using (var paint = new SKPaint { IsAntialias = true })
			using (SKImage img = SKImage.FromBitmap(image.Sk))
				canvas.Sk.DrawImageNinePatch(img, center, ToSk(Bounds), SKFilterMode.Linear, paint);
		}
	}
}
