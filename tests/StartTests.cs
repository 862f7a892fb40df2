using System;
using System.IO;
using System.Text;
using Android.Content;
using Android.Gms.Gcm;
using Android.Gms.Iid;
using Android.Support.V4.Content;
using AppLib;
using DortaZaApp;
using StandIn;
using Xunit;
using Constants = AppLib.Constants;

namespace Tests
{
	public class StartTests
	{
		// Job 30: the app launches on the device with its state built; the launcher registers for push, runs the boot
		// sync (offline: the connection receiver restarts it once back online), toasts the sync's status messages while
		// resumed, hosts the ERP fragment, and its four intents start the four screens, each set up by its Init.
		[Fact]
		public void AppLaunchesWithErpFragmentAndItsIntentsReachTheFourScreens()
		{
			var output = AppContext.BaseDirectory;
			Device.Boot(typeof(MainApplication), typeof(Resource), Path.Combine(output, "Resources"), Path.Combine(output, "Assets"));
			var state = ((DortaZa.Application)Device.Application).MainAppState;
			Assert.IsType<InstituteDal>(state.InstDal);
			Assert.All(new[] { state.TempStoragePath, state.MessageFilesPath, state.ThumbnailImagesPath }, d => Assert.True(Directory.Exists(d)));

			// The network is off before launch, so the boot sync cannot run yet and the connection
			// receiver must be enabled to restart it later.
			Device.SetNetwork(Network.None);
			var main = (MainActivity)Device.Launch(typeof(MainActivity));
			Device.WaitIdle();
			var token = InstanceID.GetInstance(main).GetToken(state.GcmId1, GoogleCloudMessaging.InstanceIdScope);
			Assert.Equal(token, DortaZa.PlatformUtils.GetStringPreference(state.PNGeneral, state.PKGcmToken, ""));
			lock (GcmPubSub.Subscriptions) Assert.Contains((token, "/topics/demo"), GcmPubSub.Subscriptions);
			Assert.True(Device.IsComponentEnabled(typeof(InternetChangeBCReceiver)));
			// The counter is registered before WiFi comes back, so it catches the restarted sync;
			// the count must be exactly one.
			var syncStarts = 0;
			var counter = new AppServiceBroadcastReceiver(main, (action, code, intent) => { syncStarts++; return false; });
			LocalBroadcastManager.GetInstance(main).RegisterReceiver(counter, new IntentFilter(Constants.RCV_INTENT_SYNC_STARTED));
			Device.SetNetwork(Network.WiFi);
			Device.WaitIdle();
			Assert.Equal(1, syncStarts);
			// After the restart the receiver is disabled again, so later network changes start no
			// second sync.
			Assert.False(Device.IsComponentEnabled(typeof(InternetChangeBCReceiver)));
			// SendBroadcastSync delivers before it returns, so the toast is already recorded when
			// the check runs.
			LocalBroadcastManager.GetInstance(main).SendBroadcastSync(new Intent(Constants.RCV_INTENT_NEW_MSG).PutExtra(Constants.INTENT_KEY_STATUS_MSG, "3 unread"));
			Device.WaitIdle();
			Assert.Equal(new[] { "3 unread" }, Screen.Toasts);
			Assert.Same(main.Erp, main.SupportFragmentManager.FindFragmentById(Resource.Id.erp_container));
			Assert.Same(main, main.Erp.RootActivity);
			Assert.Equal(state.AppUrl + "/app/index.html#home", main.Erp.WebSource);

			var url = "file:///android_asset/www/filereader.html";
			// The viewer takes the address as Base64 of its UTF-8 bytes, not as plain text.
			Device.RunOnUi(() => main.Erp.OpenUrlInDocViewer(Convert.ToBase64String(Encoding.UTF8.GetBytes(url))));
			Device.WaitIdle();
			var doc = Assert.IsType<DocViewerActivity>(Device.CurrentActivity);
			Assert.Equal(url, doc.Dv.Url);
			Assert.Contains("could not be loaded", doc.Dv.PageContent);
			Device.PressBack();
			Device.WaitIdle();

			var text = Assert.IsType<TextMessageActivity>(Device.StartActivity(main.GetTextMessageIntent()));
			Assert.Same(text, text.EtMessage.Screen);
			Assert.Equal(Android.Views.ViewStates.Gone, text.BtnDone.Visibility);
			Device.PressBack();
			Device.WaitIdle();

			var gallery = Assert.IsType<GalleryPhotoMessageActivity>(Device.StartActivity(main.GetGalleryPhotoMessageIntent()));
			Assert.Equal(state.TempStoragePath, gallery.TempStoragePath);
			Device.WaitIdle();

			// The count is read before the file screen starts, so the check sees exactly the one
			// pick that its Init triggers.
			var picks = Plugin.FilePicker.CrossFilePicker.PickCount;
			var file = Assert.IsType<FileMessageActivity>(Device.StartActivity(main.GetFileMessageIntent()));
			Assert.Equal(state.TempStoragePath, file.TempStoragePath);
			Device.WaitIdle();
			Assert.Equal(picks + 1, Plugin.FilePicker.CrossFilePicker.PickCount);
			// Once the pick is done, the file screen is gone and the launcher is on top again.
			Assert.Same(main, Device.CurrentActivity);
			Assert.Empty(Device.Crashes);
		}
	}
}
