using System;
using Android.Webkit;
using Org.Apache.Cordova;
using Org.Apache.Cordova.Engine;

namespace AppLib
{
    /// <summary>
    /// Forwards page-load progress to a listener, at most about once per second except around 100
    /// percent.
    /// </summary>
    public class AppWebChromeClient : SystemWebChromeClient
    {
		private OnProgressChanged OnProgressChangedListener;
		private DateTime LastLoadProgress;
		private Int32 LastProgress;

		public AppWebChromeClient(SystemWebViewEngine engine, OnProgressChanged listener) : base(engine)
		{
			OnProgressChangedListener = listener;
		}

		public override void OnProgressChanged(WebView view, Int32 newProgress)
		{
			base.OnProgressChanged(view, newProgress);

			if (OnProgressChangedListener != null && newProgress != LastProgress)
			{
				Boolean notify = false;
				DateTime now = DateTime.Now;

				// Reaching 100 or restarting from 100 always notifies at once, so page start and
				// finish are never swallowed by the one-second limit.
				if (LastProgress == 100 || newProgress == 100 || (now - LastLoadProgress).TotalSeconds >= 1)
				{
					notify = true;
				}

				if (notify)
				{
					LastProgress = newProgress;

					LastLoadProgress = now;

					OnProgressChangedListener(newProgress);
				}
			}
		}
    }
}
