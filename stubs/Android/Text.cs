// Stand-in for the Android framework (Android.Text): the text-changed event data of text views.
// (Android.Text.Layout/StaticLayout/TextPaint are the graphics stand-in's.)
namespace Android.Text
{
	public partial class TextChangedEventArgs : System.EventArgs
	{
		public TextChangedEventArgs(string text, int start, int beforeCount, int afterCount) { Text = text; Start = start; BeforeCount = beforeCount; AfterCount = afterCount; }
		public string Text { get; }
		public int Start { get; }
		public int BeforeCount { get; }
		public int AfterCount { get; }
	}
}
