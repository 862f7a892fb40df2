using System;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Media;
using Android.OS;

namespace AppLib
{
    public class BaseStarterService : Service
    {
		public Int32 LatestStartId;
		public PowerManager.WakeLock WakeLock;
		public Thread ServiceThread; 
		
		public override IBinder OnBind(Intent intent)
		{
			return null;
		}

		public Boolean AcquireWakeLock()
		{
			try
			{
				var powerManager = PowerManager.FromContext(Application);

				WakeLock = powerManager.NewWakeLock(WakeLockFlags.Partial, "cm_media_service_wakelock");

				WakeLock.Acquire();

				return true;
			}
			catch (Exception ex)
			{
				return false;
			}
		}

		public void ReleaseWakeLock()
		{
			if (WakeLock != null)
			{
				WakeLock.Release();

				WakeLock = null;
			}
		}

		/// <summary>
		/// Stops with the latest start id so a start request that arrived after this one keeps the
		/// service running.
		/// </summary>
		public virtual void ExitService()
		{
			ServiceThread = null;

			ReleaseWakeLock();

			StopSelf(LatestStartId);
		}

		/// <summary>
		/// Sent only system-wide, with no local delivery; failures are silently ignored.
		/// </summary>
		public void BroadcastCompletion(String action, Int32 code)
		{
			try
			{
				Intent intent = new Intent(action);

				intent.PutExtra("Code", code);

				SendOrderedBroadcast(intent, null);
			}
			catch (Exception ex)
			{ }
		}
	}
}
