// Stand-in for Android's text layout (Android.Text.Layout, Android.Text.StaticLayout): text wrapped at a width,
// aligned per line and drawn on a Canvas; measuring and drawing are handed on to SkiaSharp.
using System;
using System.Collections.Generic;
using Android.Graphics;
using SkiaSharp;

namespace Android.Text
{
	public abstract partial class Layout : IDisposable
	{
		public enum Alignment { AlignNormal = 0, AlignOpposite = 1, AlignCenter = 2 }

		public abstract int Height { get; }
		public abstract int LineCount { get; }
		public abstract void Draw(Canvas canvas);
		public virtual void Dispose() { }
	}

	public partial class StaticLayout : Layout
	{
		readonly TextPaint paint;
		readonly int width;
		readonly Alignment align;
		readonly List<string> lines = new List<string>();
		readonly float lineHeight, ascent, padTop, padBottom;

		// Breaks at new lines, then wraps each paragraph at the last space that fits the width (a word wider than
		// the width is cut). Each line is (descent - ascent) * spacingmult + spacingadd high; includepad adds room
		// above the first and below the last line for the font's tallest glyphs.
		public StaticLayout(string source, TextPaint paint, int width, Alignment align, float spacingmult, float spacingadd, bool includepad)
		{
			this.paint = paint;
			this.width = width;
			this.align = align;
			using (SKFont font = paint.ToSkFont())
			{
				SKFontMetrics metrics = font.Metrics;
				ascent = metrics.Ascent;
				lineHeight = (float)Math.Round((metrics.Descent - metrics.Ascent) * spacingmult + spacingadd);
				padTop = includepad ? (float)Math.Ceiling(metrics.Ascent - metrics.Top) : 0;
				padBottom = includepad ? (float)Math.Ceiling(metrics.Bottom - metrics.Descent) : 0;
				foreach (string paragraph in (source ?? string.Empty).Replace("\r\n", "\n").Split('\n'))
					Wrap(paragraph, font);
			}
		}

		void Wrap(string text, SKFont font)
		{
			do
			{
				int fit = (int)font.BreakText(text, Math.Max(width, 0));
				if (fit >= text.Length) { lines.Add(text); return; }
				int cut = text.LastIndexOf(' ', fit);
				if (cut <= 0) cut = Math.Max(fit, 1);
				lines.Add(text.Substring(0, cut).TrimEnd(' '));
				text = text.Substring(cut).TrimStart(' ');
			}
			while (text.Length > 0);
		}

		public override int LineCount => lines.Count;
		public override int Height => (int)(padTop + lineHeight * lines.Count + padBottom);
		public int Width => width;

		public override void Draw(Canvas canvas)
		{
			using (SKFont font = paint.ToSkFont())
			using (SKPaint skPaint = paint.ToSkPaint())
			{
				for (int i = 0; i < lines.Count; i++)
				{
					float lineWidth = font.MeasureText(lines[i]);
					float x = align == Alignment.AlignCenter ? (width - lineWidth) / 2 : align == Alignment.AlignOpposite ? width - lineWidth : 0;
					canvas.Sk.DrawText(lines[i], x, padTop + i * lineHeight - ascent, SKTextAlign.Left, font, skPaint);
				}
			}
		}
	}
}
