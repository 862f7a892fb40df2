// Stand-in for the Android device's screen and its user (namespace StandIn): what the app has shown (toasts, dialogs,
// the soft keyboard, the current activity's views) and the user's acts on it (tap, type, drag, pick, back key).
// The user's acts run on the device's UI thread.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;

namespace StandIn
{
	public static partial class Screen
	{
		/// <summary>Every toast shown, in order.</summary>
		public static List<string> Toasts { get; } = new List<string>();
		/// <summary>Every dialog shown, in order (closed ones too: see IsShowing).</summary>
		public static List<Android.App.Dialog> Dialogs { get; } = new List<Android.App.Dialog>();
		public static List<Android.App.Dialog> OpenDialogs { get { lock (Dialogs) return Dialogs.Where(d => d.IsShowing).ToList(); } }
		/// <summary>The dialog on top (the last shown that is still open), or null.</summary>
		public static Android.App.Dialog TopDialog => OpenDialogs.LastOrDefault();
		/// <summary>Whether the soft keyboard is up (an edit field took focus; hidden by the app or the back key).</summary>
		public static bool KeyboardShown { get; internal set; }

		/// <summary>Forgets toasts, dialogs and the keyboard (the device calls it on Boot).</summary>
		public static void Reset()
		{
			lock (Toasts) Toasts.Clear();
			lock (Dialogs) Dialogs.Clear();
			KeyboardShown = false;
		}

		/// <summary>The user taps a view: its click handlers run when it is shown and enabled. Returns whether one ran.</summary>
		public static bool Tap(View view) => Device.RunOnUi(() => view.Shown && view.PerformClick());

		/// <summary>The user taps a shown, enabled edit field (the keyboard comes up) and types <paramref name="text"/>
		/// into it. Returns whether it could.</summary>
		public static bool Type(EditText field, string text) => Device.RunOnUi(() =>
		{
			if (!field.Shown || !field.Enabled) return false;
			field.RequestFocus();
			field.Text = field.Text + text;
			return true;
		});

		/// <summary>The user presses the keyboard's action key (e.g. Done) for the focused edit field.</summary>
		public static void PressImeAction(EditText field, ImeAction action) => Device.RunOnUi(() => field.OnEditorAction(action));

		/// <summary>The user drags a seek bar's thumb to <paramref name="progress"/> and lets go.</summary>
		public static void Drag(SeekBar bar, int progress) => Device.RunOnUi(() => bar.Drag(progress));

		/// <summary>
		/// The back key, as the device routes it: to the edit field holding the keyboard (pre-IME key events, then the
		/// keyboard goes down), else to the dialog on top (cancels it when cancelable). Returns whether it was taken
		/// there; when false the key goes on to the activity.
		/// </summary>
		public static bool BackToKeyboardOrDialog() => Device.RunOnUi(() =>
		{
			if (KeyboardShown)
			{
				var field = FocusedEditText();
				if (field != null)
				{
					var taken = field.OnKeyPreIme(Keycode.Back, new KeyEvent(KeyEventActions.Down, Keycode.Back));
					taken |= field.OnKeyPreIme(Keycode.Back, new KeyEvent(KeyEventActions.Up, Keycode.Back));
					if (!taken) KeyboardShown = false;
					return true;
				}
				KeyboardShown = false;
				return true;
			}
			var top = TopDialog;
			if (top != null)
			{
				top.Back();
				return true;
			}
			return false;
		});

		static EditText FocusedEditText() =>
			OpenDialogs.Select(d => d.View).Concat(ShownRoots()).Where(v => v != null)
				.SelectMany(v => v.SelfAndDescendants()).OfType<EditText>().LastOrDefault(e => e.IsFocused);

		static IEnumerable<View> ShownRoots() { var a = Device.CurrentActivity?.ContentView; return a == null ? new View[0] : new[] { a }; }

		/// <summary>What the screen shows: the current activity, its visible texts, open dialogs, toasts.</summary>
		public static string Describe() => Device.RunOnUi(() =>
		{
			var sb = new StringBuilder();
			var activity = Device.CurrentActivity;
			sb.AppendLine("Activity: " + (activity == null ? "(none)" : activity.GetType().FullName));
			var root = activity?.ContentView;
			if (root != null)
				foreach (var t in VisibleTexts(root)) sb.AppendLine("  text: " + t);
			foreach (var d in OpenDialogs)
			{
				sb.AppendLine("Dialog: " + d.GetType().Name + (string.IsNullOrEmpty(d.Title) ? "" : " title=\"" + d.Title + "\"") +
					(d.Message == null ? "" : " message=\"" + d.Message + "\"") +
					(d.ButtonTexts.Count == 0 ? "" : " buttons=[" + string.Join(", ", d.ButtonTexts) + "]"));
				if (d.View != null)
					foreach (var t in VisibleTexts(d.View)) sb.AppendLine("  text: " + t);
			}
			lock (Toasts)
				foreach (var t in Toasts) sb.AppendLine("Toast: " + t);
			if (KeyboardShown) sb.AppendLine("Keyboard: shown");
			return sb.ToString();
		});

		/// <summary>The texts shown by the visible views under <paramref name="root"/>, in layout order.</summary>
		public static List<string> VisibleTexts(View root)
		{
			var list = new List<string>();
			void Walk(View v)
			{
				if (v.Visibility != ViewStates.Visible) return;
				if (!string.IsNullOrEmpty(v.ShownText)) list.Add(v.ShownText);
				if (v is ViewGroup g)
					for (var i = 0; i < g.ChildCount; i++) Walk(g.GetChildAt(i));
			}
			Walk(root);
			return list;
		}
	}
}
