using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;
using DortaZa;
using StandIn;
using Xunit;

namespace Tests
{
	/// <summary>The ids of the small res folder that ScreenTests writes (as an app's generated Resource class).</summary>
	public static class ScreenRes
	{
		/// <summary>
		/// The names match the @+id entries of the layout that Write produces.
		/// </summary>
		public static class Id { public const int drawer = 0x7f0a0001, toolbar = 0x7f0a0002, nav = 0x7f0a0003, list = 0x7f0a0004; }
		public static class Layout { public const int drawer_screen = 0x7f0c0001; }

		public static string Write()
		{
			var dir = Path.Combine(Path.GetTempPath(), "screen-res-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(Path.Combine(dir, "layout"));
			Directory.CreateDirectory(Path.Combine(dir, "values"));
			File.WriteAllText(Path.Combine(dir, "values", "strings.xml"), "<resources><string name=\"hello\">Hello drawer</string></resources>");
			// The toolbar and the strings.xml text sit inside the drawer, so a drawer launch shows
			// "Hello drawer".
			File.WriteAllText(Path.Combine(dir, "layout", "drawer_screen.xml"),
				"<android.support.v4.widget.DrawerLayout xmlns:android=\"http://schemas.android.com/apk/res/android\" android:id=\"@+id/drawer\">" +
				"<LinearLayout><android.support.v7.widget.Toolbar android:id=\"@+id/toolbar\" /><TextView android:text=\"@string/hello\" /></LinearLayout>" +
				"<android.support.design.widget.NavigationView android:id=\"@+id/nav\" /></android.support.v4.widget.DrawerLayout>");
			return dir;
		}
	}

	public class ScreenState
	{
		public int Count { get; set; }
		public string Name { get; set; }
		public bool Flag { get; set; }
		public float Ratio { get; set; }
		public double Amount { get; set; }
		public long Ticks { get; set; }
	}

	/// <summary>A screen of an app: records what DortaZa.Activity reports to it.</summary>
	public class RecordingScreen : DortaZa.Activity
	{
		public readonly List<string> Events = new List<string>();
		protected override void OnCreate(Bundle savedInstanceState)
		{
			// Set before base.OnCreate. After recreation the test expects the restored values in
			// this object's type.
			SessionState = new ScreenState();
			// Lets a pending alert be shown again after recreation.
			ResumeAlertOnActivityRecreate = true;
			base.OnCreate(savedInstanceState);
			if (Intent.GetBooleanExtra("drawer", false) || Intent.GetBooleanExtra("toolbar", false))
			{
				SetContentView(ScreenRes.Layout.drawer_screen);
				InitializeToolBar(ScreenRes.Id.toolbar);
				if (Intent.GetBooleanExtra("drawer", false))
					InitializeNavigationDrawer(ScreenRes.Id.drawer, ScreenRes.Id.nav);
			}
		}
		protected override void OnAlertButtonTapped(AlertButton btn, int actionId)
		{
			Events.Add(btn + " " + actionId);
			// Action 7 opens a second alert from the button, and that alert must be the one that
			// returns.
			if (actionId == 7) ShowAlert("Then");
		}
		protected override void OnAlertDismissed(int actionId) => Events.Add("dismissed " + actionId);
		protected override void OnProgressIndicatorCanceled(int actionId) => Events.Add("progress canceled " + actionId);
	}

	public class NamesAdapter : ListViewAdapter<string>
	{
		public static List<string> Source = new List<string>();
		public NamesAdapter(DortaZa.Activity activity) : base(activity) { }
		/// <summary>
		/// A copy, so a change to Source shows only after the next reload.
		/// </summary>
		public override List<string> QueryAdapterData() => new List<string>(Source);
		public override View GetView(int position, View convertView, ViewGroup parent) =>
			new TextView(parent.Context) { Text = this[position] };
	}

	public class NamesActivity : ListViewActivity
	{
		public int Refreshed;
		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			SetContentView(new ListView(this) { Id = ScreenRes.Id.list });
			// ListViewAdapter wants a DortaZa.Activity, which a ListViewActivity is not.
			InitializeListView(ScreenRes.Id.list, new NamesAdapter(null));
		}
		public override void OnListViewRefreshed() => Refreshed++;
	}

	public class NamesFragment : ListViewFragment
	{
		public int Refreshed;
		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			var list = new ListView(Activity);
			InitializeListView(list, new NamesAdapter((DortaZa.Activity)Activity));
			return list;
		}
		public override void OnListViewRefreshed() => Refreshed++;
	}

	public class FragmentHostScreen : DortaZa.Activity
	{
		public readonly NamesFragment Names = new NamesFragment();
		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			SetContentView(new FrameLayout(this) { Id = ScreenRes.Id.list });
			FragmentManager.BeginTransaction().Add(ScreenRes.Id.list, Names).Commit();
		}
	}

	public class ScreenTests
	{
		static RecordingScreen Launch(string extra = null)
		{
			// Extras are booleans set true, "drawer" or "toolbar".
			var intent = new Android.Content.Intent(Device.Application, typeof(RecordingScreen));
			if (extra != null) intent.PutExtra(extra, true);
			return (RecordingScreen)Device.StartActivity(intent);
		}

		// Job 1: SessionState and a pending alert survive recreation; the alert shows again on resume, once.
		[Fact]
		public void StateAndPendingAlertSurviveRecreation()
		{
			Device.Boot(typeof(DortaZa.Application));
			var screen = Launch();
			Device.RunOnUi(() =>
			{
				var s = (ScreenState)screen.SessionState;
				s.Count = 7; s.Name = "seven"; s.Flag = true; s.Ratio = 1.5f; s.Amount = 2.25; s.Ticks = 1L << 40;
				screen.ShowAlert("Keep going?", "Yes", actionId: 3, title: "Question", negativeBtnText: "No");
			});
			// A pause without a stop (the permission prompt) keeps the one alert.
			Device.RunOnUi(() => screen.RequestPermissions(new[] { "android.permission.CAMERA" }, 1));
			Device.WaitIdle();
			// Still one: the pause must not show the alert a second time.
			Assert.Single(Screen.OpenDialogs);

			var fresh = (RecordingScreen)Device.Recreate();
			Assert.NotSame(screen, fresh);
			var state = (ScreenState)fresh.SessionState;
			Assert.Equal((7, "seven", true, 1.5f, 2.25, 1L << 40), (state.Count, state.Name, state.Flag, state.Ratio, state.Amount, state.Ticks));
			var alert = Assert.Single(Screen.OpenDialogs);
			Assert.Equal(("Question", "Keep going?"), (alert.Title, alert.Message));
			Assert.Equal(new[] { "Yes", "No" }, alert.ButtonTexts);

			// A tapped alert is over, so the next recreation shows none.
			alert.Tap(DialogButton.Negative);
			Assert.Equal(new[] { "Negative 3" }, fresh.Events);
			fresh = (RecordingScreen)Device.Recreate();
			Assert.Empty(Screen.OpenDialogs);

			// A cancelled alert stays gone; an alert shown from a button is the one that comes back.
			Device.RunOnUi(() => fresh.ShowAlert("Cancel me", isCancelable: true));
			// Back on a cancelable alert cancels it, and it must not come back.
			Device.PressBack();
			Device.WaitIdle();
			fresh = (RecordingScreen)Device.Recreate();
			Assert.Empty(Screen.OpenDialogs);
			Device.RunOnUi(() => fresh.ShowAlert("First", actionId: 7));
			Screen.TopDialog.Tap("Ok");
			// Recreating right after the tap: the alert opened in OnAlertButtonTapped has become
			// the pending one.
			Device.Recreate();
			Assert.Equal("Then", Assert.Single(Screen.OpenDialogs).Message);
			Assert.Empty(Device.Crashes);
		}

		// Job 2: each of three buttons reaches OnAlertButtonTapped; cancel reaches OnAlertDismissed; a custom view
		// locks the orientation until the alert ends.
		[Fact]
		public void AlertButtonsCancelAndOrientationLock()
		{
			Device.Boot(typeof(DortaZa.Application));
			var screen = Launch();
			void Show(int id, View view = null) => Device.RunOnUi(() =>
				screen.ShowAlert("Message", "Yes", isCancelable: true, actionId: id, negativeBtnText: "No", neutralBtnText: "Later", msgView: view));

			Show(1);
			Screen.TopDialog.Tap("Yes");
			Show(2);
			Screen.TopDialog.Tap(DialogButton.Negative);
			Show(3);
			Screen.TopDialog.Tap(DialogButton.Neutral);
			Show(4);
			// Touching outside leaves the alert open even when cancelable; Back is what cancels.
			Assert.False(Screen.TopDialog.TouchOutside());
			Device.PressBack();
			Device.WaitIdle();
			Assert.Equal(new[] { "Positive 1", "Negative 2", "Neutral 3", "dismissed 4" }, screen.Events);
			Assert.Empty(Screen.OpenDialogs);
			// Without a custom view the orientation is never locked.
			Assert.DoesNotContain(ScreenOrientation.Portrait, screen.RequestedOrientations);

			Device.Orientation = Android.Content.Res.Orientation.Landscape;
			Device.Rotation = SurfaceOrientation.Rotation270;
			// The view is built on the UI thread.
			Show(5, Device.RunOnUi(() => new TextView(screen) { Text = "custom" }));
			Assert.Equal(ScreenOrientation.ReverseLandscape, screen.RequestedOrientation);
			Assert.Contains("custom", Screen.VisibleTexts(Screen.TopDialog.View));
			Screen.TopDialog.Tap("Later");
			Assert.Equal(ScreenOrientation.Unspecified, screen.RequestedOrientation);

			Device.Rotation = SurfaceOrientation.Rotation90;
			Show(6, Device.RunOnUi(() => new TextView(screen)));
			// At 90 degrees the plain Landscape side is locked.
			Assert.Equal(ScreenOrientation.Landscape, screen.RequestedOrientation);
			Device.PressBack();
			Device.WaitIdle();
			Assert.Equal(ScreenOrientation.Unspecified, screen.RequestedOrientation);
			// Skip(4) passes the events of the first round.
			Assert.Equal(new[] { "Neutral 5", "dismissed 6" }, screen.Events.Skip(4));
			Assert.Empty(Device.Crashes);
		}

		// Job 3: the progress indicator (message, cancel callback, screen-dim wake lock), the strict one (no cancel) and
		// the optional one (a dismiss not from Cancel reports and toasts).
		[Fact]
		public void ProgressIndicators()
		{
			Device.Boot(typeof(DortaZa.Application));
			var screen = Launch();
			Device.RunOnUi(() => screen.ShowProgressIndicator(9, "Loading", isCancelable: true, enableDimScreenWakeLock: true));
			var dialog = Assert.IsType<Android.App.ProgressDialog>(Screen.TopDialog);
			// The dim lock is held only while this indicator shows.
			Assert.Equal(1, Device.HeldWakeLocks(WakeLockFlags.ScreenDim));
			Assert.Equal(ScreenOrientation.Portrait, screen.RequestedOrientation);
			Device.RunOnUi(() => screen.ResetProgressIndicatorMessage("Almost"));
			Assert.Equal("Almost", dialog.Message);
			Assert.False(dialog.TouchOutside());
			Device.PressBack();
			Device.WaitIdle();
			Assert.Equal(new[] { "progress canceled 9" }, screen.Events);
			Assert.Equal(0, Device.HeldWakeLocks(WakeLockFlags.ScreenDim));
			Assert.Equal(ScreenOrientation.Unspecified, screen.RequestedOrientation);

			// Finished by the screen: closed, no callback.
			Device.RunOnUi(() => screen.ShowProgressIndicator(10, "Again"));
			// Without enableDimScreenWakeLock no lock is taken.
			Assert.Equal(0, Device.HeldWakeLocks(WakeLockFlags.ScreenDim));
			Device.RunOnUi(() => screen.FinishProgressIndicator());
			Device.WaitIdle();
			Assert.Empty(Screen.OpenDialogs);
			// Still one event: FinishProgressIndicator reports no cancel.
			Assert.Single(screen.Events);

			var strict = new StrictProgressIndicator(screen);
			Device.RunOnUi(() => strict.Show("Wait"));
			// Back leaves the strict indicator up; only Cancel from code closes it.
			Device.PressBack();
			Assert.True(Screen.TopDialog.IsShowing);
			Device.RunOnUi(() => strict.Cancel());
			Assert.Empty(Screen.OpenDialogs);
			Assert.Equal(ScreenOrientation.Unspecified, screen.RequestedOrientation);

			var killed = 0;
			var optional = new OptionalProgressIndicator(screen, () => killed++);
			Device.RunOnUi(() => optional.Show("Maybe"));
			// Back on the optional indicator calls the callback once and toasts "Cancel Request".
			Device.PressBack();
			Device.WaitIdle();
			Assert.Equal((1, "Cancel Request"), (killed, Screen.Toasts.Last()));
			Device.RunOnUi(() => optional.Show("Maybe again"));
			// Cancel from code does neither, so both counts stay at one.
			Device.RunOnUi(() => optional.Cancel());
			Device.WaitIdle();
			Assert.Equal((1, 1), (killed, Screen.Toasts.Count));
			Assert.Empty(Device.Crashes);
		}

		// Job 11: list screens and list fragments reload their adapter's data on resume and report it.
		[Fact]
		public void ListScreensReloadOnResume()
		{
			Device.Boot(typeof(DortaZa.Application));
			// Static, and read on every reload, so setting it before launch decides the first
			// load.
			NamesAdapter.Source = new List<string> { "Ann", "Bob" };
			var activity = (NamesActivity)Device.Launch(typeof(NamesActivity));
			// The reload completes after Launch returns, so it is waited for.
			Assert.True(Device.WaitUntil(() => activity.Refreshed == 1));
			Assert.Equal(new[] { "Ann", "Bob" }, Device.RunOnUi(() => Screen.VisibleTexts(activity.ListViewControl)));

			var host = (FragmentHostScreen)Device.Launch(typeof(FragmentHostScreen));
			Assert.True(Device.WaitUntil(() => host.Names.Refreshed == 1));
			Assert.Equal(new[] { "Ann", "Bob" }, Device.RunOnUi(() => Screen.VisibleTexts(host.ContentView)));

			// Changed while the list screen is behind the host, so only its next resume shows it.
			NamesAdapter.Source = new List<string> { "Cy" };
			// Back closes the host and resumes the list screen. The fragment is not resumed again,
			// so its count stays 1.
			Device.PressBack();
			Assert.True(Device.WaitUntil(() => activity.Refreshed == 2));
			Assert.Equal(new[] { "Cy" }, Device.RunOnUi(() => Screen.VisibleTexts(activity.ListViewControl)));
			Assert.Equal(1, host.Names.Refreshed);
			Assert.Empty(Device.Crashes);
		}

		// Job 13: the toolbar from the layout becomes the action bar; Home opens the drawer, or finishes without one.
		[Fact]
		public void ToolbarHomeOpensDrawerOrFinishes()
		{
			// Booted with the res folder just written, so the layout and its string can be
			// inflated.
			Device.Boot(typeof(DortaZa.Application), typeof(ScreenRes), ScreenRes.Write());
			var screen = Launch("drawer");
			Assert.Contains("Hello drawer", Screen.Describe());
			var toolbar = screen.FindViewById<Android.Support.V7.Widget.Toolbar>(ScreenRes.Id.toolbar);
			Assert.Same(screen.NavigationMenuView, screen.FindViewById(ScreenRes.Id.nav));
			Screen.Tap(toolbar.HomeButton);
			// With a drawer, Home opens it and the screen stays.
			Assert.True(screen.NavigationDrawer.IsDrawerOpen((int)GravityFlags.Start));
			Assert.False(screen.IsFinishing);

			var plain = Launch("toolbar");
			// Without a drawer, Home shows as up. It finishes the screen and leaves the drawer
			// screen current.
			Assert.True(plain.SupportActionBar.DisplayHomeAsUpEnabled);
			Screen.Tap(plain.FindViewById<Android.Support.V7.Widget.Toolbar>(ScreenRes.Id.toolbar).HomeButton);
			Device.WaitIdle();
			Assert.True(plain.IsFinishing);
			Assert.Same(screen, Device.CurrentActivity);
			Assert.Empty(Device.Crashes);
		}
	}
}
