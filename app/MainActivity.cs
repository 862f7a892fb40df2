using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Support.V4.Content;
using Android.Views;
using AppLib;

namespace DortaZaApp
{
	/// <summary>The launcher: hosts the ERP web fragment, gets its theme ready (or downloads it) and loads its page;
	/// answers the fragment's intents with the app's screens. Sets the push registration and the boot sync going, and
	/// while resumed lets the sync's broadcasts show their status message.</summary>
	[Activity(Label = "@string/app_name", MainLauncher = true)]
	public class MainActivity : DortaZa.Activity
	{
		public ErpAppWebFragment Erp { get; private set; }
		AppServiceBroadcastReceiver syncReceiver;

		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			SetContentView(Resource.Layout.main);
			var state = ((DortaZa.Application)Application).MainAppState;
			Erp = new ErpAppWebFragment
			{
				PackVersion = 1,
				HomePageName = "home",
				ApiUrl = state.ApiUrl,
				InstCode = state.InstCode,
				AppInternalVersion = state.AppInternalVersion,
				StorageUrl = state.StorageUrl,
				VolatileStorageId = state.VolatileStorageId,
				TempStoragePath = state.TempStoragePath,
			};
			SupportFragmentManager.BeginTransaction().Add(Resource.Id.erp_container, Erp).Commit();
			StartErp(state);
			StartService(new Intent(this, typeof(DortaZa.EvtavikGcmRegistrationService)));
			StartService(new Intent(this, typeof(InstMsgSyncService)).PutExtra(Constants.KEY_REASON, Constants.VAL_BOOTSTRAP));
		}

		protected override void OnResume()
		{
			base.OnResume();
			var filter = new IntentFilter();
			foreach (var action in new[] { Constants.RCV_INTENT_SYNC_STARTED, Constants.RCV_INTENT_ALRM_SYNC, Constants.RCV_INTENT_SYNC_FAILED,
				Constants.RCV_INTENT_UPDATES_UI, Constants.RCV_INTENT_NETWORK_SETTINGS, Constants.RCV_INTENT_NEW_MSG })
				filter.AddAction(action);
			syncReceiver = new AppServiceBroadcastReceiver(this, (action, code, intent) => true);
			LocalBroadcastManager.GetInstance(this).RegisterReceiver(syncReceiver, filter);
		}

		protected override void OnPause()
		{
			base.OnPause();
			LocalBroadcastManager.GetInstance(this).UnregisterReceiver(syncReceiver);
		}

		async void StartErp(DortaZa.ApplicationState state)
		{
			// The committed transaction runs from the UI thread's queue: after this yield the fragment is attached.
			await Task.Yield();
			Erp.FragmentView = FindViewById(Resource.Id.erp_container);
			Erp.Initialize(Erp.FragmentView, Resource.Id.erp_web_view, () => Erp.SetBrowserVisibility(ViewStates.Visible));
			Erp.PrepareResources();
			if (!Erp.ResourcePrepared)
			{
				var error = await Erp.DownloadAndExtractUpdatePackage(state.AppUrl + "/app/theme.zip", state.AppUrl + "/app/cordova.js", null);
				if (!string.IsNullOrEmpty(error))
				{
					ShowAlert(error);
					return;
				}
				Erp.PrepareResources();
			}
			Erp.LoadUrl();
		}

		public override Intent GetDocViewerIntent() => new Intent(this, typeof(DocViewerActivity));
		public override Intent GetTextMessageIntent() => new Intent(this, typeof(TextMessageActivity));
		public override Intent GetGalleryPhotoMessageIntent() => new Intent(this, typeof(GalleryPhotoMessageActivity));
		public override Intent GetFileMessageIntent() => new Intent(this, typeof(FileMessageActivity));
	}
}
