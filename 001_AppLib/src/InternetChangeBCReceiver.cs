namespace AppLib {
	using Android.App;
	using Android.Content;
	using Android.Content.PM;
	using System;

	/// <summary>
	/// Declared disabled; it must be switched on in code to receive connectivity changes.
	/// </summary>
	[BroadcastReceiver(Enabled = false)]
	[IntentFilter(new[] { "android.net.conn.CONNECTIVITY_CHANGE" }, Priority = -1000)]
	public class InternetChangeBCReceiver : BroadcastReceiver {
		public override void OnReceive(Context context, Intent intent) {
			try {
				if (Global.GetInternetConnectionType() != (int)Enums.ConnectionMode.None) {
					var component = new ComponentName(context, Java.Lang.Class.FromType(typeof(InternetChangeBCReceiver)));
					// Disables itself once a connection is back, so the sync service starts once
					// per enable rather than on every later change.
					context.PackageManager.SetComponentEnabledSetting(component, ComponentEnabledState.Disabled, ComponentEnableOption.DontKillApp);
					var serviceIntent = new Intent(context, typeof(InstMsgSyncService)).PutExtra(ttkhap6fItlCkmOJ4w.EXokVoh79jkm8LCy3A.xXnHeYExGd(346), ttkhap6fItlCkmOJ4w.EXokVoh79jkm8LCy3A.xXnHeYExGd(356));
					context.StartService(serviceIntent);
				}
			} catch (System.Exception) { }
		}
	}
}
