// Stand-in for Android's media framework (Android.Media.ExifInterface, Android.Media.Orientation): reads the EXIF
// orientation of an image file, from a JPEG's Exif (APP1) block, else through SkiaSharp's SKCodec.EncodedOrigin.
using System;
using System.IO;
using SkiaSharp;

namespace Android.Media
{
	// The EXIF orientation values.
	public enum Orientation
	{
		Undefined = 0, Normal = 1, FlipHorizontal = 2, Rotate180 = 3, FlipVertical = 4, Transpose = 5, Rotate90 = 6, Transverse = 7, Rotate270 = 8
	}

	public partial class ExifInterface
	{
		public const string TagOrientation = "Orientation";

		readonly int orientation = -1;

		// Throws FileNotFoundException (an IOException) when the file is missing.
		public ExifInterface(string filename)
		{
			byte[] data = File.ReadAllBytes(filename);
			if (data.Length > 2 && data[0] == 0xFF && data[1] == 0xD8)
			{
				orientation = ReadJpegOrientation(data);
				return;
			}
			using (SKCodec codec = SKCodec.Create(new MemoryStream(data)))
			{
				if (codec != null && codec.EncodedOrigin != SKEncodedOrigin.TopLeft)
					orientation = (int)codec.EncodedOrigin;
			}
		}

		// The tag's value, or defaultValue when the file has no such tag.
		public int GetAttributeInt(string tag, int defaultValue)
		{
			return tag == TagOrientation && orientation >= 0 ? orientation : defaultValue;
		}

		// Walks the JPEG segments up to the image data; in an "Exif" APP1 block reads tag 0x0112 of IFD0. -1 when absent.
		static int ReadJpegOrientation(byte[] d)
		{
			int pos = 2;
			while (pos + 4 <= d.Length && d[pos] == 0xFF)
			{
				int marker = d[pos + 1];
				if (marker == 0xDA || marker == 0xD9) break;
				int len = (d[pos + 2] << 8) | d[pos + 3];
				int seg = pos + 4;
				if (marker == 0xE1 && len >= 16 && seg + len - 2 <= d.Length && d[seg] == 'E' && d[seg + 1] == 'x' && d[seg + 2] == 'i' && d[seg + 3] == 'f')
				{
					int tiff = seg + 6;
					bool le = d[tiff] == 'I';
					Func<int, int> u16 = o => le ? d[o] | (d[o + 1] << 8) : (d[o] << 8) | d[o + 1];
					Func<int, int> u32 = o => le ? d[o] | (d[o + 1] << 8) | (d[o + 2] << 16) | (d[o + 3] << 24) : (d[o] << 24) | (d[o + 1] << 16) | (d[o + 2] << 8) | d[o + 3];
					int ifd = tiff + u32(tiff + 4);
					int end = seg + len - 2;
					if (ifd + 2 > end) return -1;
					int count = u16(ifd);
					for (int i = 0; i < count && ifd + 2 + i * 12 + 12 <= end; i++)
					{
						int e = ifd + 2 + i * 12;
						if (u16(e) == 0x0112) return u16(e + 8);
					}
					return -1;
				}
				pos += 2 + len;
			}
			return -1;
		}
	}
}
