// Stand-in for Android's graphics (Android.Graphics.Paint): colour, text size and anti-aliasing, handed on to
// SkiaSharp's SKPaint/SKFont.
using System;
using SkiaSharp;

namespace Android.Graphics
{
	public partial class Paint : IDisposable
	{
		public enum Align { Left = 0, Center = 1, Right = 2 }

		public Color Color { get; set; } = Color.Black;
		public float TextSize { get; set; } = 12f;
		public Align TextAlign { get; set; } = Align.Left;
		public bool AntiAlias { get; set; }

		static SKTypeface defaultTypeface;

		// The device's default font: sans-serif where the machine has one.
		internal static SKTypeface DefaultTypeface => defaultTypeface ??= SKFontManager.Default.MatchFamily("sans-serif")
			?? SKFontManager.Default.MatchFamily("DejaVu Sans") ?? SKTypeface.Default;

		internal SKPaint ToSkPaint() => new SKPaint { Color = Color.ToSk(), IsAntialias = AntiAlias };

		internal SKFont ToSkFont() => new SKFont(DefaultTypeface, TextSize) { Edging = AntiAlias ? SKFontEdging.Antialias : SKFontEdging.Alias };

		public void Dispose() { }
	}
}
