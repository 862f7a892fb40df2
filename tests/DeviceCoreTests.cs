using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Support.V4.Content;
using DortaZa;
using StandIn;
using Xunit;

namespace Tests
{
	/// <summary>A screen of an app that names one event action.</summary>
	public class EventScreen : DortaZa.Activity
	{
		/// <summary>
		/// The only action this screen listens for. Every event in the test is sent with it, so the
		/// strategy alone decides who receives it.
		/// </summary>
		public const string EventAction = "tests.EVENT";
		public readonly List<string> Received = new List<string>();
		protected override string[] GetEventActions() => new[] { EventAction };
		/// <summary>
		/// Delivery may come on a thread other than the test's, so the list is locked. The "n"
		/// extra names the send, so the order can be asserted.
		/// </summary>
		protected override void OnEventReceived(Intent eventIntent) { lock (Received) Received.Add(eventIntent.GetStringExtra("n")); }
	}

	public class RecordingGlobalReceiver : GlobalEventReceiver
	{
		public readonly List<string> Received = new List<string>();
		public override void OnGlobalEventReceived(Context context, Intent intent) { lock (Received) Received.Add(intent.GetStringExtra("n")); }
	}

	/// <summary>Background work of an app; a task waits for the gate when one is set.</summary>
	public static class QueuedWork
	{
		/// <summary>
		/// When null, tasks run straight through. When set, every task waits until it is signalled
		/// or ten seconds pass, so a forgotten gate cannot hang the run.
		/// </summary>
		public static ManualResetEventSlim Gate;
		public static readonly List<string> Done = new List<string>();
		/// <summary>
		/// Running counts all tasks in flight. MaxSequentialRunning keeps the peak of
		/// SequentialRunning, which must stay 1 if sequential tasks never overlap.
		/// </summary>
		public static int Running, SequentialRunning, MaxSequentialRunning;

		public static void Run(Intent intent, bool sequential)
		{
			Interlocked.Increment(ref Running);
			// The increment, the peak and the decrement share the Done lock, so the peak is never
			// taken from a half-updated count.
			if (sequential) lock (Done) MaxSequentialRunning = Math.Max(MaxSequentialRunning, ++SequentialRunning);
			Gate?.Wait(10000);
			lock (Done) { Done.Add(intent.GetStringExtra("task")); if (sequential) SequentialRunning--; }
			Interlocked.Decrement(ref Running);
		}
	}

	public class ConcurrentWork : ConcurrentService
	{
		protected override void ExecuteBackgroundTask(Intent intent) => QueuedWork.Run(intent, false);
	}

	public class SequentialWork : SequencialService
	{
		public SequentialWork() : base("SequentialWork") { }
		protected override void ExecuteBackgroundTask(Intent intent) => QueuedWork.Run(intent, true);
	}

	public class DeviceCoreTests
	{
		// Job 4: events reach the screen and the global receiver as each strategy says.
		[Fact]
		public void SendEventFollowsItsStrategy()
		{
			Device.Boot(typeof(DortaZa.Application));
			var app = (DortaZa.Application)Device.Application;
			var global = new RecordingGlobalReceiver();
			app.GlobalEventReceiver = global;
			var screen = (EventScreen)Device.Launch(typeof(EventScreen));
			void Send(EventFlowStrategy strategy, string name)
			{
				app.SendEvent(new Intent(EventScreen.EventAction).PutExtra("n", name), strategy);
				// Waiting after each send makes deliveries land in send order, so the lists
				// compare exactly.
				Device.WaitIdle();
			}

			foreach (var s in new[] { EventFlowStrategy.LocalOnly, EventFlowStrategy.GlobalOnly, EventFlowStrategy.Both, EventFlowStrategy.GlobalIfNoLocalHandlerExit })
				Send(s, s.ToString());
			// GlobalIfNoLocalHandlerExit reaches both here. The screen's own receipt does not
			// count as a local handler; only the marker below does.
			Assert.Equal(new[] { "LocalOnly", "Both", "GlobalIfNoLocalHandlerExit" }, screen.Received);
			Assert.Equal(new[] { "GlobalOnly", "Both", "GlobalIfNoLocalHandlerExit" }, global.Received);

			// A local AppServiceBroadcastReceiver marks the event as handled, so it no longer goes global.
			var marker = new AppLib.AppServiceBroadcastReceiver(screen, (action, code, intent) => false);
			LocalBroadcastManager.GetInstance(screen).RegisterReceiver(marker, new IntentFilter(EventScreen.EventAction));
			Send(EventFlowStrategy.GlobalIfNoLocalHandlerExit, "marked");
			Send(EventFlowStrategy.Both, "both again");
			// Skip(3) passes the first round, where each side received three of the four
			// strategies.
			Assert.Equal(new[] { "marked", "both again" }, screen.Received.Skip(3));
			Assert.Equal(new[] { "both again" }, global.Received.Skip(3));

			// A finished screen gets nothing.
			Device.RunOnUi(() => screen.Finish());
			Device.WaitIdle();
			Send(EventFlowStrategy.LocalOnly, "after finish");
			Assert.DoesNotContain("after finish", screen.Received);
			Assert.Empty(Device.Crashes);
		}

		// Job 5: queued service tasks run, and each kind's partial wake lock is held until its last task completes (or a refused start).
		[Fact]
		public void QueuedServiceTasksRunUnderOneWakeLockPerKind()
		{
			Device.Boot(typeof(DortaZa.Application));
			var app = (DortaZa.Application)Device.Application;
			// QueuedWork is static and shared across tests, so its record is reset before
			// counting.
			lock (QueuedWork.Done) { QueuedWork.Done.Clear(); QueuedWork.MaxSequentialRunning = 0; }
			// An unset gate holds every task, so the running ones can be counted while the wake
			// locks are checked.
			QueuedWork.Gate = new ManualResetEventSlim();
			try
			{
				app.QueueServiceTask(new Intent().PutExtra("task", "s1"), typeof(SequentialWork));
				app.QueueServiceTask(new Intent().PutExtra("task", "s2"), typeof(SequentialWork));
				app.QueueServiceTask(new Intent().PutExtra("task", "c1"), typeof(ConcurrentWork));
				app.QueueServiceTask(new Intent().PutExtra("task", "c2"), typeof(ConcurrentWork));
				// A plain Service is neither kind. It must start nothing, which keeps the service
				// count at 2.
				app.QueueServiceTask(new Intent().PutExtra("task", "ignored"), typeof(Android.App.Service));
				// Three, not four: both concurrent tasks run at once, while the second sequential
				// task waits behind the first.
				Assert.True(Device.WaitUntil(() => QueuedWork.Running == 3));
				// One lock per kind, even with two tasks queued in each.
				Assert.Equal(1, Device.HeldWakeLocks(WakeLockFlags.Partial, StringResources.LogTagWakeLockSequencial));
				Assert.Equal(1, Device.HeldWakeLocks(WakeLockFlags.Partial, StringResources.LogTagWakeLockConcurrent));
				Assert.Equal(2, Device.Services.Count);
			}
			finally { QueuedWork.Gate.Set(); }
			Device.WaitIdle();

			// Sorted first, because the two kinds finish in no fixed order.
			Assert.Equal(new[] { "c1", "c2", "s1", "s2" }, QueuedWork.Done.OrderBy(x => x));
			Assert.Equal(1, QueuedWork.MaxSequentialRunning);
			Assert.Equal(0, Device.HeldWakeLocks(WakeLockFlags.Partial));
			Assert.Empty(Device.Services);

			// A start the device refuses reaches the caller and holds no wake lock.
			Device.RefusesBackgroundServiceStarts = true;
			Assert.Throws<Java.Lang.IllegalStateException>(() => app.QueueServiceTask(new Intent(), typeof(SequentialWork)));
			Assert.Equal(0, Device.HeldWakeLocks(WakeLockFlags.Partial));
			Assert.Empty(Device.Crashes);
		}

		// Job 10: preferences last, the store link (with its web fallback), opening a file in another app.
		[Fact]
		public void PlatformUtilsPreferencesLinksAndFiles()
		{
			var dataDir = Path.Combine(Path.GetTempPath(), "core-" + Guid.NewGuid().ToString("N"));
			Device.Boot(dataDir: dataDir);
			Assert.True(PlatformUtils.SetStringPreference("Settings", "name", "Ann"));
			Assert.True(PlatformUtils.SetBoolPreference("Settings", "on", true));
			Assert.True(PlatformUtils.SetIntPreference("Settings", "count", 7));
			// Booting again over the same data folder proves the values come from storage and not
			// from memory.
			Device.Boot(dataDir: dataDir);
			Assert.Equal("Ann", PlatformUtils.GetStringPreference("Settings", "name", ""));
			Assert.True(PlatformUtils.GetBoolPreference("Settings", "on", false));
			Assert.Equal(7, PlatformUtils.GetIntPreference("Settings", "count", 0));
			// A preferences file never written gives back the default.
			Assert.Equal(3, PlatformUtils.GetIntPreference("Other", "count", 3));

			var screen = (DortaZa.Activity)Device.Launch(typeof(DortaZa.Activity));
			Device.RunOnUi(() => PlatformUtils.OpenAppInPlayStore(screen));
			// From here no app takes the market scheme, so the second call must fall back to the
			// web address.
			Device.OtherAppHandles = intent => intent.Data?.Scheme != "market";
			Device.RunOnUi(() => PlatformUtils.OpenAppInPlayStore(screen));
			Assert.Equal(new[] { "market://details?id=" + Device.PackageName, "https://play.google.com/store/apps/details?id=" + Device.PackageName },
				Device.HandedToOtherApps.Select(i => i.Data.ToString()));
			Assert.All(Device.HandedToOtherApps, i => Assert.Equal(Intent.ActionView, i.Action));

			// The extension is upper case, yet the type must still resolve to application/pdf.
			var doc = Path.Combine(PlatformUtils.GetAppDataDirectoryPath(), "docs", "report.PDF");
			Directory.CreateDirectory(Path.GetDirectoryName(doc));
			File.WriteAllText(doc, "%PDF-1.4");
			// The unknown extension and the missing file each end in a toast, not a chooser. The
			// last intent handed over therefore stays the PDF's.
			File.WriteAllText(Path.ChangeExtension(doc, ".qqq"), "?");
			Device.RunOnUi(() => PlatformUtils.OpenFileInOtherApp(screen, doc));
			Device.RunOnUi(() => PlatformUtils.OpenFileInOtherApp(screen, Path.ChangeExtension(doc, ".qqq")));
			Device.RunOnUi(() => PlatformUtils.OpenFileInOtherApp(screen, Path.ChangeExtension(doc, ".missing")));
			var chooser = Device.HandedToOtherApps.Last();
			Assert.Equal(Intent.ActionChooser, chooser.Action);
			var view = (Intent)chooser.GetParcelableExtra(Intent.ExtraIntent);
			// The file goes out as a provider URI with a read grant. Reading it back through the
			// content resolver checks that the URI resolves.
			Assert.Equal("content://" + Device.PackageName + ".provider/files/docs/report.PDF", view.Data.ToString());
			Assert.Equal("application/pdf", view.Type);
			Assert.True(view.Flags.HasFlag(ActivityFlags.GrantReadUriPermission));
			using (var read = new StreamReader(screen.ContentResolver.OpenInputStream(view.Data)))
				Assert.Equal("%PDF-1.4", read.ReadToEnd());
			Assert.Equal(new[] { "Unknown file type", "File not found" }, Screen.Toasts);

			// Orientation lock: the side the device is held on now, then back to the system's choice.
			Device.Orientation = Android.Content.Res.Orientation.Landscape;
			Device.Rotation = Android.Views.SurfaceOrientation.Rotation270;
			Device.RunOnUi(() => PlatformUtils.LockScreenOrientation(screen));
			Assert.Equal(ScreenOrientation.ReverseLandscape, screen.RequestedOrientation);
			Device.RunOnUi(() => PlatformUtils.ReleaseScreenOrientationLock(screen));
			Assert.Equal(ScreenOrientation.Unspecified, screen.RequestedOrientation);
		}

		// Job 14: the registered user from the Login preferences; post download progress reaches its handler.
		[Fact]
		public void ApplicationStateUserInfoAndPostProgress()
		{
			Device.Boot();
			var state = new ApplicationState();
			var none = state.GetRegisteredUserInfo();
			// With no Login preferences, each field is an empty string, not null.
			Assert.Equal(("", "", ""), (none.MobileNo, none.Key, none.Token));

			var login = Android.App.Application.Context.GetSharedPreferences("Login", FileCreationMode.Private).Edit();
			login.PutString("MobileNo", "13800000000").PutString("Key", "k-1").PutString("Token", "t-1").Commit();
			var user = state.GetRegisteredUserInfo();
			Assert.Equal(("13800000000", "k-1", "t-1"), (user.MobileNo, user.Key, user.Token));

			var progress = new List<(string, int)>();
			// Progress sent before any handler is set is dropped. A throwing handler must not
			// reach the caller, so only p1 is recorded.
			state.UpdatePostProgress("p0", 5);
			state.OnPostDownloadProgress = (id, percent) => progress.Add((id, percent));
			state.UpdatePostProgress("p1", 40);
			state.OnPostDownloadProgress = (id, percent) => throw new InvalidOperationException();
			state.UpdatePostProgress("p2", 50);
			Assert.Equal(new[] { ("p1", 40) }, progress);
		}
	}
}
