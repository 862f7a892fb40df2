// Stand-in for Android's graphics (Android.Graphics.Bitmap): pixels held in a SkiaSharp SKBitmap; create, scale,
// transform through a Matrix and compress to JPEG/PNG are handed on to SkiaSharp.
using System;
using System.IO;
using SkiaSharp;

namespace Android.Graphics
{
	public partial class Bitmap : IDisposable
	{
		public partial class Config
		{
			public static readonly Config Argb8888 = new Config("ARGB_8888");
			readonly string name;
			Config(string name) { this.name = name; }
			public override string ToString() => name;
		}

		public partial class CompressFormat
		{
			public static readonly CompressFormat Jpeg = new CompressFormat("JPEG", SKEncodedImageFormat.Jpeg);
			public static readonly CompressFormat Png = new CompressFormat("PNG", SKEncodedImageFormat.Png);
			public static readonly CompressFormat Webp = new CompressFormat("WEBP", SKEncodedImageFormat.Webp);
			readonly string name;
			internal readonly SKEncodedImageFormat Sk;
			CompressFormat(string name, SKEncodedImageFormat sk) { this.name = name; Sk = sk; }
			public override string ToString() => name;
		}

		SKBitmap sk;

		internal Bitmap(SKBitmap sk, bool mutable) { this.sk = sk; IsMutable = mutable; }

		internal SKBitmap Sk => sk ?? throw new InvalidOperationException(IsRecycled ? "Can't use a recycled bitmap" : "Bitmap disposed");

		public bool IsMutable { get; }
		public bool IsRecycled { get; private set; }
		public int Width => Sk.Width;
		public int Height => Sk.Height;
		public int RowBytes => Sk.RowBytes;
		public int ByteCount => IsRecycled ? 0 : Sk.ByteCount;
		public int AllocationByteCount => IsRecycled ? 0 : Sk.ByteCount;

		public static Bitmap CreateBitmap(int width, int height, Config config)
		{
			if (width <= 0 || height <= 0) throw new ArgumentException("width and height must be > 0");
			// The config is ignored in this stub, and pixels always use Skia's platform colour
			// type; Android allocates in the config given.
			var bmp = new SKBitmap(new SKImageInfo(width, height, SKImageInfo.PlatformColorType, SKAlphaType.Premul));
			bmp.Erase(SKColors.Transparent);
			return new Bitmap(bmp, true);
		}

		// The part (x, y, width, height) of source drawn through m; the result is the bounding box of the
		// transformed part. An identity transform of a whole immutable source returns the source itself.
		public static Bitmap CreateBitmap(Bitmap source, int x, int y, int width, int height, Matrix m, bool filter)
		{
			if (x < 0 || y < 0 || width <= 0 || height <= 0 || x + width > source.Width || y + height > source.Height)
				throw new ArgumentException("x, y, width, height must lie inside the source bitmap");
			SKMatrix matrix = m?.Sk ?? SKMatrix.Identity;
			if (!source.IsMutable && x == 0 && y == 0 && width == source.Width && height == source.Height && matrix.IsIdentity)
				return source;
			SKRect bounds = matrix.MapRect(new SKRect(0, 0, width, height));
			int w = (int)Math.Round(bounds.Width), h = (int)Math.Round(bounds.Height);
			if (w <= 0 || h <= 0) throw new ArgumentException("width and height must be > 0");
			var bmp = new SKBitmap(new SKImageInfo(w, h, SKImageInfo.PlatformColorType, SKAlphaType.Premul));
			bmp.Erase(SKColors.Transparent);
			using (var canvas = new SKCanvas(bmp))
			using (var image = SKImage.FromBitmap(source.Sk))
			using (var paint = new SKPaint { IsAntialias = filter })
			{
				canvas.Translate(-bounds.Left, -bounds.Top);
				canvas.Concat(matrix);
				var sampling = filter ? new SKSamplingOptions(SKFilterMode.Linear, SKMipmapMode.None) : new SKSamplingOptions(SKFilterMode.Nearest);
				canvas.DrawImage(image, new SKRect(x, y, x + width, y + height), new SKRect(0, 0, width, height), sampling, paint);
			}
			return new Bitmap(bmp, true);
		}

		public static Bitmap CreateScaledBitmap(Bitmap src, int dstWidth, int dstHeight, bool filter)
		{
			var m = new Matrix();
			m.SetScale((float)dstWidth / src.Width, (float)dstHeight / src.Height);
			return CreateBitmap(src, 0, 0, src.Width, src.Height, m, filter);
		}

		// Writes the bitmap to the stream in the format; quality (0-100) counts for JPEG/WebP.
		public bool Compress(CompressFormat format, int quality, Stream stream)
		{
			if (IsRecycled) throw new InvalidOperationException("Can't compress a recycled bitmap");
			if (stream == null) throw new ArgumentNullException(nameof(stream));
			if (quality < 0 || quality > 100) throw new ArgumentException("quality must be 0..100");
			using (var image = SKImage.FromBitmap(Sk))
			using (SKData data = image.Encode(format.Sk, quality))
			{
				if (data == null) return false;
				data.SaveTo(stream);
				return true;
			}
		}

		public void Recycle()
		{
			if (IsRecycled) return;
			IsRecycled = true;
			sk?.Dispose();
			sk = null;
		}

		public void Dispose()
		{
			sk?.Dispose();
			sk = null;
		}
	}
}
