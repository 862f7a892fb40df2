namespace AppLib {
	using Android.App;
	using Android.Content;
	using Android.Widget;
	using System;

	public delegate bool ApiCallback(string action, int code, Intent intent);

	// Registered by a screen with its callback; the system never builds it through the empty constructor.
	[BroadcastReceiver(Enabled = false)]
	public class AppServiceBroadcastReceiver : BroadcastReceiver {
		readonly ApiCallback callback;
		readonly Activity activity;

		public AppServiceBroadcastReceiver() {
		}

		public AppServiceBroadcastReceiver(Activity activity, ApiCallback callback) {
			this.activity = activity;
			this.callback = callback;
		}

		/// <summary>
		/// Adds a fixed extra to the intent before passing it on, and hands the result to the
		/// callback on the UI thread.
		/// </summary>
		public override void OnReceive(Context context, Intent intent) {
			try {
				intent.PutExtra(ttkhap6fItlCkmOJ4w.EXokVoh79jkm8LCy3A.xXnHeYExGd(306), ttkhap6fItlCkmOJ4w.EXokVoh79jkm8LCy3A.xXnHeYExGd(324));
				// A missing code extra reads as 0.
				var code = intent.GetIntExtra(ttkhap6fItlCkmOJ4w.EXokVoh79jkm8LCy3A.xXnHeYExGd(334), 0);
				activity.RunOnUiThread(() => {
					// The toast shows only when the callback returns true and the message extra is
					// non-empty.
					if (callback(intent.Action, code, intent)) {
						var message = intent.GetStringExtra(ttkhap6fItlCkmOJ4w.EXokVoh79jkm8LCy3A.xXnHeYExGd(7498));
						if (!string.IsNullOrEmpty(message))
							Toast.MakeText(activity, message, ToastLength.Short).Show();
					}
				});
			} catch (System.Exception) { }
		}
	}
}
