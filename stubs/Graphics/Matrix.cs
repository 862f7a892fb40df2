// Stand-in for Android's graphics (Android.Graphics.Matrix): a 2D transform held as a SkiaSharp SKMatrix.
using SkiaSharp;

namespace Android.Graphics
{
	public partial class Matrix
	{
		internal SKMatrix Sk = SKMatrix.Identity;

		public void SetRotate(float degrees) { Sk = SKMatrix.CreateRotationDegrees(degrees); }
		public void SetScale(float sx, float sy) { Sk = SKMatrix.CreateScale(sx, sy); }
		// Post: the new transform is applied after the ones already held.
		public bool PostRotate(float degrees) { Sk = SKMatrix.Concat(SKMatrix.CreateRotationDegrees(degrees), Sk); return true; }
		public bool PostScale(float sx, float sy) { Sk = SKMatrix.Concat(SKMatrix.CreateScale(sx, sy), Sk); return true; }
	}
}
