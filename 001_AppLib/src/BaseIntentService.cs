using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Support.V4.Content;

namespace AppLib
{
    public class BaseIntentService : IntentService
    {
		protected PowerManager.WakeLock WakeLock;
		protected string ServiceCommand;

		public BaseIntentService(string serviceIdentifier) : base(serviceIdentifier)
		{

		}

		protected override void OnHandleIntent(Intent intent)
		{
			ServiceCommand = intent.GetStringExtra("ServiceCommand");
		}

		protected Boolean AcquireWakeLock()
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

		protected void ReleaseWakeLock()
		{
			// Null check makes a repeated release harmless; the field is cleared so a second call
			// does nothing.
			if (WakeLock != null)
			{
				WakeLock.Release();

				WakeLock = null;
			}
		}

		/// <summary>
		/// Always delivers in-process first; strategies 2 and 4 also send system-wide, and 3 does
		/// so only when a non-empty key was given.
		/// </summary>
		public void BroadcastCompletion(String action, Int32 backupStrategy, Int32 code, String key = "")
		{
			try
			{
				Intent intent = new Intent(action);

				intent.PutExtra("Code", code);

				intent.PutExtra("Key", key);

				LocalBroadcastManager.GetInstance(Application).SendBroadcastSync(intent);

				if (backupStrategy == 4)
				{
					SendOrderedBroadcast(intent, null);
				}
				else if (backupStrategy == 2)
				{
					SendOrderedBroadcast(intent, null);
				}
				else if (backupStrategy == 3)
				{
					// A null key would be stored as null and compare unequal to the empty string,
					// so it would also be sent system-wide.
					if (intent.GetStringExtra("Key") != "")
					{
						SendOrderedBroadcast(intent, null);
					}
				}
			}
			catch (Exception ex)
			{ }
		}

		public void BroadcastCompletion(Intent intent, Int32 backupStrategy)
		{
			try
			{
				// Unlike the string overload, strategy 4 here skips the in-process delivery and
				// only sends system-wide.
				if (backupStrategy == 4)
				{
					SendOrderedBroadcast(intent, null);
				}
				else
				{
					LocalBroadcastManager.GetInstance(Application).SendBroadcastSync(intent);

					if (backupStrategy == 2)
					{
						SendOrderedBroadcast(intent, null);
					}
					else if (backupStrategy == 3)
					{
						if (intent.GetStringExtra("Key") != "")
						{
							SendOrderedBroadcast(intent, null);
						}
					}
				}
			}
			catch (Exception ex)
			{ }
		}
	}
}
