using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Android.Content;
using Android.Support.V4.Content;
using Android.Views;
using AppLib;
using DortaZaApp;
using StandIn;
using Xunit;
using Constants = AppLib.Constants;

namespace Tests
{
	/// <summary>A plain screen of the app that listens to its services' broadcasts.</summary>
	public class ReceiverScreen : DortaZa.Activity { }

	public class ReceiverTests
	{
		// Job 27: offline, the sync enables InternetChangeBCReceiver; back online it starts the sync once and disables
		// itself. The service's broadcast and a message broadcast reach the screen's callback on the UI thread, and
		// only the message is toasted.
		[Fact]
		public void BroadcastsReachCallbackOnUiAndSyncRestartsOnceOnline()
		{
			Device.Boot(typeof(MainApplication));
			var screen = Device.Launch(typeof(ReceiverScreen));
			var got = new List<(string Action, bool OnUi)>();
			var receiver = new AppServiceBroadcastReceiver(screen, (action, code, intent) => { lock (got) got.Add((action, Device.IsUiThread)); return true; });
			var filter = new IntentFilter(Constants.RCV_INTENT_SYNC_STARTED);
			filter.AddAction(Constants.RCV_INTENT_NEW_MSG);
			LocalBroadcastManager.GetInstance(screen).RegisterReceiver(receiver, filter);

			Device.SetNetwork(Network.None);
			screen.StartService(new Intent(screen, typeof(InstMsgSyncService)).PutExtra(Constants.KEY_REASON, Constants.VAL_BOOTSTRAP));
			Device.WaitIdle();
			Assert.True(Device.IsComponentEnabled(typeof(InternetChangeBCReceiver)));
			Device.SetNetwork(Network.WiFi);
			Device.WaitIdle();
			Assert.False(Device.IsComponentEnabled(typeof(InternetChangeBCReceiver)));
			Device.SetNetwork(Network.None);
			Device.SetNetwork(Network.Mobile);
			Device.WaitIdle();
			Assert.Equal(2, got.Count(g => g.Action == Constants.RCV_INTENT_SYNC_STARTED));

			var text = Constants.INTENT_VAL_NEW_MSG_MSG + 2 + Constants.INTENT_VAL_NEW_MSG_MSG_SUFFIX;
			LocalBroadcastManager.GetInstance(screen).SendBroadcastSync(new Intent(Constants.RCV_INTENT_NEW_MSG).PutExtra(Constants.INTENT_KEY_STATUS_MSG, text));
			Device.WaitIdle();
			Assert.Equal(Constants.RCV_INTENT_NEW_MSG, got.Last().Action);
			Assert.All(got, g => Assert.True(g.OnUi));
			Assert.Equal(new[] { text }, Screen.Toasts);
			Assert.Empty(Device.Crashes);
		}

		// Job 29: the runnable runs on the UI thread a frame after the post, through the animation frame (API 16 up)
		// and through the plain delay below it.
		[Fact]
		public void PostOnAnimationRunsOnUiAFrameLaterAtEitherLevel()
		{
			Device.Boot();
			foreach (var level in new[] { 28, 15 })
			{
				Device.SdkInt = level;
				var view = new View(Device.Application);
				var clock = new Stopwatch();
				var ran = new List<(bool OnUi, long Ms)>();
				Device.RunOnUi(() =>
				{
					clock.Start();
					Compat.PostOnAnimation(view, new Java.Lang.Runnable(() => ran.Add((Device.IsUiThread, clock.ElapsedMilliseconds))));
					Assert.Empty(ran);
				});
				Device.WaitIdle();
				var run = Assert.Single(ran);
				Assert.True(run.OnUi);
				Assert.True(run.Ms >= 15, level + ": " + run.Ms + " ms");
			}
		}
	}
}
