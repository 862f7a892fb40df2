// Stand-in for Android's graphics (Android.Graphics.BitmapFactory): decoding files, bounds-only and with a sample
// size, handed on to SkiaSharp's SKCodec. Like the device, EXIF orientation is not applied while decoding.
using System;
using System.IO;
using System.Threading.Tasks;
using SkiaSharp;

namespace Android.Graphics
{
	public partial class BitmapFactory
	{
		public partial class Options
		{
			public bool InJustDecodeBounds { get; set; }
			public int InSampleSize { get; set; }
			public Bitmap.Config InPreferredConfig { get; set; } = Bitmap.Config.Argb8888;
			public bool InScaled { get; set; } = true;
			public bool InDither { get; set; }
			public bool InMutable { get; set; }
			public int OutWidth { get; set; }
			public int OutHeight { get; set; }
			public string OutMimeType { get; set; }
		}

		public static Bitmap DecodeFile(string pathName) => DecodeFile(pathName, null);

		public static Task<Bitmap> DecodeFileAsync(string pathName) => Task.Run(() => DecodeFile(pathName));

		public static Bitmap DecodeFile(string pathName, Options opts)
		{
			if (opts != null) { opts.OutWidth = -1; opts.OutHeight = -1; opts.OutMimeType = null; }
			if (pathName == null || !File.Exists(pathName)) return null;
			using (SKCodec codec = SKCodec.Create(pathName))
			{
				if (codec == null) return null;
				// The sample size is rounded down to a power of 2.
				int sample = 1;
				while (opts != null && sample * 2 <= opts.InSampleSize) sample *= 2;
				int w = Math.Max(1, codec.Info.Width / sample), h = Math.Max(1, codec.Info.Height / sample);
				if (opts != null)
				{
					opts.OutWidth = w;
					opts.OutHeight = h;
					opts.OutMimeType = "image/" + codec.EncodedFormat.ToString().ToLowerInvariant();
					if (opts.InJustDecodeBounds) return null;
				}
				SKAlphaType alpha = codec.Info.AlphaType == SKAlphaType.Opaque ? SKAlphaType.Opaque : SKAlphaType.Premul;
				// Always the platform colour type here: InPreferredConfig is ignored, while
				// Android decodes to the config it names where it can.
				SKBitmap full = SKBitmap.Decode(codec, new SKImageInfo(codec.Info.Width, codec.Info.Height, SKImageInfo.PlatformColorType, alpha));
				if (full == null) return null;
				if (sample > 1)
				{
					SKBitmap sampled = full.Resize(new SKImageInfo(w, h, SKImageInfo.PlatformColorType, alpha), new SKSamplingOptions(SKFilterMode.Linear, SKMipmapMode.None));
					full.Dispose();
					full = sampled;
				}
				return full == null ? null : new Bitmap(full, opts != null && opts.InMutable);
			}
		}
	}
}
