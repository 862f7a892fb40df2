// Stand-in for Android's graphics (Android.Graphics.Shader): tile modes, handed on to SkiaSharp's SKShaderTileMode.
using SkiaSharp;

namespace Android.Graphics
{
	public partial class Shader
	{
		public enum TileMode { Clamp = 0, Repeat = 1, Mirror = 2 }

		internal static SKShaderTileMode ToSk(TileMode mode)
		{
			return mode == TileMode.Repeat ? SKShaderTileMode.Repeat : mode == TileMode.Mirror ? SKShaderTileMode.Mirror : SKShaderTileMode.Clamp;
		}
	}
}
