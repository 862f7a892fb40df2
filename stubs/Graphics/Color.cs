// Stand-in for Android's graphics (Android.Graphics.Color): an ARGB colour value; drawing hands on to SkiaSharp.
using System;
using System.Globalization;
using SkiaSharp;

namespace Android.Graphics
{
	public partial struct Color : IEquatable<Color>
	{
		readonly uint argb;

		public Color(int argb) { this.argb = unchecked((uint)argb); }
		public Color(int r, int g, int b) : this(r, g, b, 255) { }
		public Color(int r, int g, int b, int a) { argb = ((uint)(a & 0xFF) << 24) | ((uint)(r & 0xFF) << 16) | ((uint)(g & 0xFF) << 8) | (uint)(b & 0xFF); }

		public byte A => (byte)(argb >> 24);
		public byte R => (byte)(argb >> 16);
		public byte G => (byte)(argb >> 8);
		public byte B => (byte)argb;

		public int ToArgb() => unchecked((int)argb);
		public static Color Argb(int a, int r, int g, int b) => new Color(r, g, b, a);

		// "#RRGGBB" or "#AARRGGBB" (and the short "#RGB"/"#ARGB" of resource files).
		public static Color ParseColor(string colorString)
		{
			string s = colorString?.Trim() ?? throw new ArgumentNullException(nameof(colorString));
			// Names such as "red" throw here, though Android's ParseColor accepts them; Android
			// also rejects the short forms this stub takes.
			if (!s.StartsWith("#")) throw new ArgumentException("Unknown color: " + colorString);
			s = s.Substring(1);
			if (s.Length == 3 || s.Length == 4)
			{
				string l = string.Empty;
				foreach (char c in s) l += new string(c, 2);
				s = l;
			}
			if ((s.Length != 6 && s.Length != 8) || !uint.TryParse(s, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out uint v))
				throw new ArgumentException("Unknown color: " + colorString);
			return new Color(unchecked((int)(s.Length == 6 ? v | 0xFF000000 : v)));
		}

		public static Color Transparent => new Color(0);
		public static Color Black => new Color(unchecked((int)0xFF000000));
		public static Color White => new Color(unchecked((int)0xFFFFFFFF));
		public static Color Gray => new Color(unchecked((int)0xFF808080));
		public static Color Red => new Color(unchecked((int)0xFFFF0000));

		public static implicit operator int(Color c) => c.ToArgb();
		public static bool operator ==(Color a, Color b) => a.argb == b.argb;
		public static bool operator !=(Color a, Color b) => a.argb != b.argb;
		public bool Equals(Color other) => argb == other.argb;
		public override bool Equals(object obj) => obj is Color c && Equals(c);
		public override int GetHashCode() => (int)argb;
		public override string ToString() => "#" + argb.ToString("X8");

		internal SKColor ToSk() => new SKColor(argb);
	}
}
