using System;

#if __UNIFIED__
using Foundation;
using UIKit;
using Android.Views;
using Android.App;
using Android.Content;
using Android.OS;
#else
using Android.Views;
using Android.App;
using Android.Content;
using Android.OS;
#endif

namespace DortaZa
{
	/// <summary>
	/// A Progress Indicator is a class that controls display of a signal to the 
	/// runtime user to indicate when an event is occuring.
	/// 
	/// When the Activity of an application is going to be started that has either 
	/// a long loading procedure or network access that requires more than 
	/// time to show the UI, then the ProgressIndicator provides an Android Native
	/// Dialog with the PROGRESS style.
	/// </summary>
	public class ProgressIndicator
	{
		readonly Activity _activity;
		readonly OnProgressIndicatorCanceled _handler;

		ProgressDialog _progressDialog;
		PowerManager.WakeLock _wakeLock;

		bool _showAsCancelable;
		bool _cancelOnTouchOutside;
		bool _holdWakeLock;
		bool _needsInvoke;
		int _actionId;

		public ProgressIndicator(Activity activity, int actionId, bool cancelable, bool cancelOnTouchOutside, bool holdWakeLock, OnProgressIndicatorCanceled handler)
		{
			_activity = activity;
			_actionId = actionId;
			_showAsCancelable = cancelable;
			_cancelOnTouchOutside = cancelOnTouchOutside;
			_holdWakeLock = holdWakeLock;
			_handler = handler;
		}

        public void Show(string message)
        {
            // A second Show first closes the indicator it replaces, whose later events no longer reach this one.
            if (_progressDialog != null)
            {
                _progressDialog.DismissEvent -= OnDialogDismissed;
                _progressDialog.CancelEvent -= OnDialogCanceled;
                Cancel();
            }
            _activity.LockScreenOrientation();

            if (_holdWakeLock)
            {
                PowerManager pm = PowerManager.FromContext(global::Android.App.Application.Context);
                try
                {
                    _wakeLock = pm.NewWakeLock(WakeLockFlags.ScreenDim, "ProgressIndicator.ShowProgress");

                    if (_wakeLock != null)
                    {
                        _wakeLock.Acquire();
                    }
                } finally
                {
                    if(pm != null)pm.Dispose();
                }
            }
            
            _needsInvoke = true;
            _progressDialog = ProgressDialog.Show(_activity, string.Empty, message, true, _showAsCancelable);

            _progressDialog.DismissEvent += OnDialogDismissed;
        	_progressDialog.CancelEvent += OnDialogCanceled;
            _progressDialog.SetCanceledOnTouchOutside(_cancelOnTouchOutside);
        }

		public void ResetMessage(string message)
		{
            if (_progressDialog != null)
                _progressDialog.SetMessage(message);
        }

		/// <summary>
		/// Clears the ProgressIndicator from the Activity.
		/// </summary>
		public void Cancel()
		{
			ReleaseResources();
			_needsInvoke = false;
		}

        void ReleaseResources()
        {
            try
            {
                if (_wakeLock != null)
                {
                    _wakeLock.Release();
                    _wakeLock.Dispose();
                    _wakeLock = null;
                }
            }
            catch (Exception) { }

            if (_progressDialog != null)
            {
                _progressDialog.Cancel();
                _progressDialog.Dispose();
                _progressDialog = null;
            }

            _activity.ReleaseScreenOrientationLock();
        }

        void OnDialogDismissed(System.Object sender, EventArgs e)
        {
            ReleaseResources();

            if (_needsInvoke && _handler != null)
            {
                _handler(_actionId);
            }

            _needsInvoke = false;
        }

		void OnDialogCanceled(System.Object sender, EventArgs e)
		{
			ReleaseResources();

			if (_needsInvoke && _handler != null)
			{
				_handler(_actionId);
			}

			_needsInvoke = false;
		}
	}
}
