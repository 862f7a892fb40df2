using System;
using System.IO;
using Android.Views;
using AppLib;
using Xunit;

namespace Tests
{
	public class AppLibTests
	{
		// Job 25: session string encryption round trip and the file size text.
		[Fact]
		public void SessionStringRoundTripsAndFileSizeTextScales()
		{
			var secret = Utils.EncryptSessionString("{\"InstCode\":\"X1\"}");
			Assert.NotEqual("", secret);
			Assert.NotEqual("{\"InstCode\":\"X1\"}", secret);
			Assert.Equal("{\"InstCode\":\"X1\"}", Utils.DecryptSessionString(secret));
			Assert.Equal("", Utils.DecryptSessionString("not base64!"));
			Assert.Equal("", Utils.DecryptSessionString(Convert.ToBase64String(new byte[16])));
			Assert.Equal("", Utils.EncryptSessionString(""));

			var dir = Path.Combine(Path.GetTempPath(), "applib-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			string SizeText(int length)
			{
				var path = Path.Combine(dir, length + ".bin");
				File.WriteAllBytes(path, new byte[length]);
				return Global.GetFileSizeText(path);
			}
			Assert.Equal("500 bytes", SizeText(500));
			Assert.Equal("2 KB", SizeText(2560));
			Assert.Equal(1.5.ToString("F1") + " MB", SizeText(1572864));
			Directory.Delete(dir, true);
		}

		// Job 29: the pointer index of a pointer-up action (action 6 in the low byte, index 2 above it).
		[Fact]
		public void PointerIndexComesFromTheActionsIndexBits()
		{
			Assert.Equal(2, Compat.GetPointerIndex((MotionEventActions)0x0206));
			Assert.Equal(0, Compat.GetPointerIndex((MotionEventActions)0x0006));
		}
	}
}
