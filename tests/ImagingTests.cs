using System;
using System.IO;
using System.Runtime.InteropServices;
using AppLib;
using SkiaSharp;
using Xunit;

namespace Tests
{
	public class ImagingTests
	{
		// An image file made with SkiaSharp: noise (so a JPEG stays large) or one flat colour, a red 20x20 mark at the
		// top-left; for a JPEG an optional EXIF orientation (an APP1 segment right after the start marker).
		static string MakeImage(string path, int width, int height, SKEncodedImageFormat format, bool noise = false, int exifOrientation = 0)
		{
			using (var bmp = new SKBitmap(new SKImageInfo(width, height, SKColorType.Bgra8888, SKAlphaType.Premul)))
			{
				if (noise)
				{
					var bytes = new byte[width * height * 4];
					new Random(1).NextBytes(bytes);
					for (int i = 3; i < bytes.Length; i += 4)
						bytes[i] = 255;
					Marshal.Copy(bytes, 0, bmp.GetPixels(), bytes.Length);
				}
				else
					bmp.Erase(SKColors.Blue);
				using (var canvas = new SKCanvas(bmp))
					canvas.DrawRect(0, 0, 20, 20, new SKPaint { Color = SKColors.Red });
				byte[] data = bmp.Encode(format, 90).ToArray();
				if (exifOrientation != 0)
				{
					byte[] app1 = { 0xFF, 0xE1, 0, 34, (byte)'E', (byte)'x', (byte)'i', (byte)'f', 0, 0,
						(byte)'M', (byte)'M', 0, 42, 0, 0, 0, 8, 0, 1, 0x01, 0x12, 0, 3, 0, 0, 0, 1, 0, (byte)exifOrientation, 0, 0, 0, 0, 0, 0 };
					var withExif = new byte[data.Length + app1.Length];
					Array.Copy(data, 0, withExif, 0, 2);
					Array.Copy(app1, 0, withExif, 2, app1.Length);
					Array.Copy(data, 2, withExif, 2 + app1.Length, data.Length - 2);
					data = withExif;
				}
				File.WriteAllBytes(path, data);
			}
			return path;
		}

		static (int Width, int Height, SKEncodedImageFormat Format) Info(string path)
		{
			using (var codec = SKCodec.Create(path))
				return (codec.Info.Width, codec.Info.Height, codec.EncodedFormat);
		}

		static bool IsRed(string path, int x, int y)
		{
			using (var bmp = SKBitmap.Decode(path))
			{
				SKColor c = bmp.GetPixel(x, y);
				return c.Red > 200 && c.Green < 60 && c.Blue < 60;
			}
		}

		static string NewDir()
		{
			var dir = Path.Combine(Path.GetTempPath(), "imaging-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			return dir;
		}

		// Job 26: CompressImageEx scales large photos down (landscape to 1000 wide, portrait to 750 high), turns an
		// EXIF-rotated one upright, and leaves a small PNG as it was.
		[Fact]
		public void CompressImageExScalesRotatesAndLeavesSmallPngAlone()
		{
			StandIn.Device.Boot();
			var dir = NewDir();

			var landscape = MakeImage(Path.Combine(dir, "land.jpg"), 2400, 1600, SKEncodedImageFormat.Jpeg, noise: true);
			Assert.True(new FileInfo(landscape).Length > 102400);
			Assert.True(Imaging.CompressImageEx(landscape));
			var info = Info(landscape);
			Assert.Equal(SKEncodedImageFormat.Jpeg, info.Format);
			Assert.Equal(1000, info.Width);
			Assert.InRange(info.Height, 666, 667);

			var portrait = MakeImage(Path.Combine(dir, "port.jpg"), 1600, 2400, SKEncodedImageFormat.Jpeg, noise: true);
			Assert.True(Imaging.CompressImageEx(portrait));
			info = Info(portrait);
			Assert.Equal(750, info.Height);
			Assert.InRange(info.Width, 499, 500);

			// Stored 300x200 with orientation 6 (turn 90 degrees clockwise to view): written upright, 200x300, the
			// top-left mark now at the top-right.
			var rotated = MakeImage(Path.Combine(dir, "rot.jpg"), 300, 200, SKEncodedImageFormat.Jpeg, exifOrientation: 6);
			Assert.True(Imaging.CompressImageEx(rotated));
			info = Info(rotated);
			Assert.Equal((200, 300), (info.Width, info.Height));
			Assert.True(IsRed(rotated, 190, 10));
			Assert.False(IsRed(rotated, 10, 10));

			var png = MakeImage(Path.Combine(dir, "small.png"), 60, 40, SKEncodedImageFormat.Png);
			var before = File.ReadAllBytes(png);
			Assert.True(Imaging.CompressImageEx(png));
			Assert.Equal(before, File.ReadAllBytes(png));
			// A file that cannot be read is not reported as compressed.
			Assert.False(Imaging.CompressImageEx(Path.Combine(dir, "gone.jpg")));

			Directory.Delete(dir, true);
		}

		// Job 26: DecodeBitmap(Async) makes a thumbnail whose longer side is half the screen's shorter side, and
		// CompressBitmapToFileEx writes it in the format asked, creating the folder.
		[Fact]
		public async System.Threading.Tasks.Task DecodeBitmapMakesHalfScreenThumbnailAndCompressWritesFormatAsked()
		{
			StandIn.Device.Boot();
			var dir = NewDir();
			var metrics = Android.App.Application.Context.Resources.DisplayMetrics;
			int half = Math.Min(metrics.WidthPixels, metrics.HeightPixels) / 2;

			var photo = MakeImage(Path.Combine(dir, "photo.jpg"), 1600, 800, SKEncodedImageFormat.Jpeg);
			var thumb = Imaging.DecodeBitmap(photo);
			Assert.Equal((half, half / 2), (thumb.Width, thumb.Height));
			var asyncThumb = await Imaging.DecodeBitmapAsync(MakeImage(Path.Combine(dir, "tall.png"), 300, 600, SKEncodedImageFormat.Png));
			Assert.Equal((half / 2, half), (asyncThumb.Width, asyncThumb.Height));
			Assert.Null(Imaging.DecodeBitmap(Path.Combine(dir, "missing.jpg")));

			var pngPath = Path.Combine(dir, "out", "t.png");
			Assert.True(Imaging.CompressBitmapToFileEx(thumb, pngPath, Android.Graphics.Bitmap.CompressFormat.Png));
			Assert.Equal((half, half / 2, SKEncodedImageFormat.Png), Info(pngPath));
			var jpgPath = Path.Combine(dir, "out", "t.jpg");
			Assert.True(Imaging.CompressBitmapToFileEx(asyncThumb, jpgPath, Android.Graphics.Bitmap.CompressFormat.Jpeg, 80));
			Assert.Equal((half / 2, half, SKEncodedImageFormat.Jpeg), Info(jpgPath));

			Directory.Delete(dir, true);
		}

		// Job 26: RotatePostImage turns a post's JPEG into a rotated PNG under the new name, makes its thumbnail,
		// drops the old files and updates the post's row; RotateImage turns a file in place.
		[Fact]
		public void RotatePostImageWritesPngUnderNewNameAndUpdatesPost()
		{
			StandIn.Device.Boot();
			var dir = NewDir();
			var images = Path.Combine(dir, "img");
			var thumbs = Path.Combine(dir, "tn");
			Directory.CreateDirectory(images);
			Directory.CreateDirectory(thumbs);
			MakeImage(Path.Combine(images, "p1.jpg"), 300, 200, SKEncodedImageFormat.Jpeg);
			MakeImage(Path.Combine(thumbs, "p1.jpg"), 150, 100, SKEncodedImageFormat.Jpeg);

			var dal = new InstituteDal();
			dal.Database.CreateTable<Post>();
			int postId = dal.SaveItem(new Post { LocalImageFileName = "p1.jpg", FileExtension = ".jpg" });
			Assert.NotEqual(0, postId);

			string changed = null;
			Assert.True(Imaging.RotatePostImage(images, thumbs, "p1.jpg", postId, 90, ref changed, dal));
			Assert.Equal("p1.png", changed);
			var newPath = Path.Combine(images, "p1.png");
			Assert.Equal((200, 300, SKEncodedImageFormat.Png), Info(newPath));
			Assert.True(IsRed(newPath, 190, 10));
			Assert.False(File.Exists(Path.Combine(images, "p1.jpg")));
			Assert.False(File.Exists(Path.Combine(thumbs, "p1.jpg")));
			Assert.True(File.Exists(Path.Combine(thumbs, "p1.png")));

			Post post = dal.GetItem<Post>(postId);
			Assert.Equal("p1.png", post.LocalImageFileName);
			Assert.Equal(".png", post.FileExtension);
			Assert.Equal(Global.GetFileSizeText(newPath), post.FileSizeText);

			Assert.True(Imaging.RotateImage(images, "p1.png", 180));
			Assert.Equal((200, 300, SKEncodedImageFormat.Png), Info(newPath));
			Assert.True(IsRed(newPath, 10, 290));
			Assert.False(Imaging.RotateImage(images, "none.png", 90));

			Directory.Delete(dir, true);
		}
	}
}
