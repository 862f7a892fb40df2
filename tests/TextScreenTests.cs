using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Views;
using Android.Widget;
using AppLib;
using DortaZaApp;
using StandIn;
using Xunit;

namespace Tests
{
	public class TextScreenTests
	{
		/// <summary>
		/// Each test boots a fresh device and launches the main screen first, so closing the text
		/// screen has a screen to return to.
		/// </summary>
		static TextMessageActivity Open()
		{
			Device.Boot(typeof(MainApplication), typeof(Resource), Path.Combine(AppContext.BaseDirectory, "Resources"));
			var main = Device.Launch(typeof(MainActivity));
			Device.WaitIdle();
			var screen = (TextMessageActivity)Device.StartActivity(new Android.Content.Intent(main, typeof(TextMessageActivity)));
			Device.WaitIdle();
			return screen;
		}

		// Job 19 (up to the hidden system service that Done and the send buttons ask for): counter and limit, keypad
		// up/down show and hide Done, Back confirms when there is text.
		[Fact]
		public void CounterLimitKeypadAndBack()
		{
			var s = Open();
			Assert.Equal(ViewStates.Visible, s.TvChar.Visibility);
			Assert.Equal(ViewStates.Gone, s.TvFor.Visibility);
			Assert.Equal(ViewStates.Invisible, s.BtnCancel.Visibility);

			Assert.True(Screen.Type(s.EtMessage, "Hello"));
			Assert.Equal("5", s.TvChar.Text);
			Assert.Equal(ViewStates.Visible, s.BtnDone.Visibility);
			Screen.PressImeAction(s.EtMessage, Android.Views.InputMethods.ImeAction.Done);
			Assert.Equal(ViewStates.Gone, s.BtnDone.Visibility);

			// 5 + 4996 = 5001 characters is one over the limit: the counter and total turn red,
			// both send buttons disable and the tap is refused.
			Screen.Type(s.EtMessage, new string('x', 4996));
			Assert.Equal("5001", s.TvChar.Text);
			Assert.Equal(Color.Red, s.TvChar.TextColor);
			Assert.Equal(Color.Red, s.TvTotal.TextColor);
			Assert.False(s.BtnSendAsText.Enabled || s.BtnSendAsImage.Enabled);
			Assert.False(Screen.Tap(s.BtnSendAsText));

			// Cutting back to exactly 5000 restores grey and re-enables sending, so the limit
			// itself is allowed.
			Device.RunOnUi(() => s.EtMessage.Text = s.EtMessage.Text.Substring(0, 5000));
			Assert.Equal("5000", s.TvChar.Text);
			Assert.Equal(Color.Gray, s.TvChar.TextColor);
			Assert.Equal(Color.Gray, s.TvTotal.TextColor);
			Assert.True(s.BtnSendAsText.Enabled && s.BtnSendAsImage.Enabled);

			// The back key first takes the keypad down (Done hides), then reaches the screen.
			Assert.Equal(ViewStates.Visible, s.BtnDone.Visibility);
			Device.PressBack();
			Assert.Equal(ViewStates.Gone, s.BtnDone.Visibility);
			Assert.False(Screen.KeyboardShown);
			Assert.Null(Screen.TopDialog);

			// With text present, Back raises a confirm that cannot be cancelled; Negative keeps
			// the screen and Positive finishes it.
			Device.PressBack();
			var confirm = Screen.TopDialog;
			Assert.False(confirm.Cancelable);
			confirm.Tap(DialogButton.Negative);
			Device.WaitIdle();
			Assert.Same(s, Device.CurrentActivity);
			Assert.False(s.IsFinishing);

			Device.PressBack();
			Screen.TopDialog.Tap(DialogButton.Positive);
			Device.WaitIdle();
			Assert.True(s.IsFinishing);
			Assert.IsType<MainActivity>(Device.CurrentActivity);

			var empty = (TextMessageActivity)Device.StartActivity(new Android.Content.Intent(Device.CurrentActivity, typeof(TextMessageActivity)));
			// Whitespace-only text counts as empty, so Back finishes at once with no confirm.
			Device.RunOnUi(() => empty.EtMessage.Text = "   ");
			Device.PressBack();
			Device.WaitIdle();
			Assert.True(empty.IsFinishing);
			Assert.IsType<MainActivity>(Device.CurrentActivity);
			Assert.Empty(Device.Crashes);
		}

		// Job 19: the 17 tiles, through CardStyle, carry what CreateTextImage reads: kind 2 draws the flat background,
		// kind 1 a nine-patch and kind 3 a tiled bitmap (the drawable id), the text colour, and the paddings.
		[Fact]
		public void TilesCarryKindsColoursAndPaddingsThatTheImageReads()
		{
			var s = Open();
			// MsgTiles and the tile getters are reached by reflection and by name, so renaming
			// them fails this test at run time, not at compile time.
			var tiles = (Array)typeof(TextMessageBase).GetProperty("MsgTiles", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(s);
			object Get(object tile, string getter) => tile.GetType().GetMethod(getter).Invoke(tile, null);
			// There must be one tile for each entry of the adapter's list, and in the same order.
			Assert.Equal(tiles.Length, ArrayAdapter.CreateFromResource(s, s.AdapterDataResId, s.AdapterViewResId).Count);

			var res = s.Resources;
			Color Text(int id) => res.GetColor(id);
			var expected = new (int Kind, int Drawable, Color Text, int Pad)[]
			{
				(2, 0, Color.Gray, 15),
				(1, s.ThemeYellowNoteResId, Text(s.ThemeYellowNoteTxtClrId), 40),
				(1, s.ThemeBlueNoteResId, Text(s.ThemeBlueNoteTxtClrId), 40),
				(1, s.ThemeGreenNoteResId, Text(s.ThemeGreenNoteTxtClrId), 40),
				(1, s.ThemeClassicBoardResId, Text(s.ThemeClassicBoardTxtClrId), 40),
				(1, s.ThemeBlackBoardResId, Color.White, 40),
				(1, s.ThemeGreenBoardResId, Color.White, 40),
				(3, s.ThemeCorkBoardResId, Text(s.ThemeCorkBoardTxtClrId), 40),
				(1, s.ThemeCalmIvoryResId, Text(s.ThemeCalmIvoryTxtClrId), 40),
				(1, s.ThemeBrightBlueResId, Text(s.ThemeBrightBlueTxtClrId), 45),
				(1, s.ThemeVintageResId, Text(s.ThemeVintageTxtClrId), 50),
				(1, s.ThemeAngelPinkResId, Text(s.ThemeAngelPinkTxtClrId), 40),
				(1, s.ThemeElegantStripsResId, Text(s.ThemeElegantStripsTxtClrId), 35),
				(1, s.ThemeVibrantResId, Text(s.ThemeVibrantTxtClrId), 40),
				(1, s.ThemeVividResId, Text(s.ThemeVividTxtClrId), 40),
				(3, s.ThemeBrickWallResId, Text(s.ThemeBrickWallTxtClrId), 40),
				(3, s.ThemeRedLeatherResId, Text(s.ThemeRedLeatherTxtClrId), 40),
			};
			Assert.Equal(expected.Length, tiles.Length);
			for (var i = 0; i < tiles.Length; i++)
			{
				var tile = tiles.GetValue(i);
				var e = expected[i];
				Assert.Equal(e.Kind, Get(tile, "GetTileKind"));
				Assert.Equal(e.Text, Get(tile, "GetTextColor"));
				// A zero alpha would draw invisible text even if the colour matched.
				Assert.NotEqual(0, ((Color)Get(tile, "GetTextColor")).A);
				// Horizontal and vertical padding are twice left and top; a padding of 40 gives 80
				// for each.
				Assert.Equal(new object[] { e.Pad, e.Pad, 2 * e.Pad, 2 * e.Pad },
					new[] { "GetPaddingLeft", "GetPaddingTop", "GetHorizontalPadding", "GetVerticalPadding" }.Select(g => Get(tile, g)).ToArray());
				if (e.Kind == 2)
					Assert.Equal(Color.White, Get(tile, "GetBackgroundColor"));
				else
				{
					Assert.Equal(e.Drawable, Get(tile, "GetBackgroundResId"));
					var drawable = res.GetDrawable(e.Drawable);
					// Kind 1 must resolve to a nine-patch and kind 3 to a plain bitmap, which is
					// how the image is drawn.
					Assert.IsType(e.Kind == 1 ? typeof(NinePatchDrawable) : typeof(BitmapDrawable), drawable);
				}
			}
		}
	}
}
