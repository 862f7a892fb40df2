/*
 * Shows a cancelable progress dialog over an activity and tells apart a dismissal by the user from
 * one made by code. Cancel sets a flag before dismissing. The dismiss handler added in Show then
 * runs the kill callback and a toast only when the dialog closed without Cancel.
 */
using System;
using Android.App;

namespace DortaZa
{
	public class OptionalProgressIndicator
	{
		readonly Activity _activity;
		readonly OnProgressKilled _onProgressKilled;
		ProgressDialog dialog;
		bool _cancelCalled = false;
		bool _hasOrientationLock = false;

		public OptionalProgressIndicator(Activity activity, OnProgressKilled onProgressKilled)
		{
			_activity = activity;
			_onProgressKilled = onProgressKilled;
		}

		public void Show(string message)
		{
			if (_hasOrientationLock)
			{
				PlatformUtils.LockScreenOrientation(_activity);
			}

			// This is reset on each Show so that an earlier Cancel does not hide a user's
			// dismissal of the new dialog.
			_cancelCalled = false;

			dialog = ProgressDialog.Show(_activity, string.Empty, message, true, true);
			dialog.SetCanceledOnTouchOutside(false);
			dialog.DismissEvent += delegate(object sender, EventArgs e) {
				if (!_cancelCalled)
				{
					if (_onProgressKilled != null)
						_onProgressKilled();
					Android.Widget.Toast.MakeText(_activity, "Cancel Request", Android.Widget.ToastLength.Short).Show();
				}
			};
		}

		public void Cancel()
		{
			_cancelCalled = true;

			try
			{
				if (dialog != null)
				{
					dialog.Cancel();
					dialog.Dispose();
					dialog = null;
				}
			}
			catch (Exception)
			{
			}

			if (_hasOrientationLock)
			{
				PlatformUtils.ReleaseScreenOrientationLock(_activity);
			}
		}
	}
}
