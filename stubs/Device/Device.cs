// Stand-in for the Android device that runs the app (namespace StandIn): its main (UI) thread with a message queue
// and SynchronizationContext, the activity stack and service records that the system keeps, the broadcast routes,
// and the device's settings (SDK level, network, orientation, activity-result answers) and records
// (intents handed to other apps, wake locks, log, crashes). Tests and the start program drive the device through it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;

namespace StandIn
{
	/// <summary>How the device is connected.</summary>
	public enum Network { None, WiFi, Mobile }

	/// <summary>What another app (or the system UI) answers to StartActivityForResult.</summary>
	public sealed class ActivityAnswer
	{
		public ActivityAnswer(Result code, Intent data = null) { Code = code; Data = data; }
		public Result Code { get; }
		public Intent Data { get; }
	}

	public static partial class Device
	{
		// ---------------------------------------------------------------- the UI thread

		sealed class UiLoop
		{
			readonly object gate = new object();
			readonly Queue<Action> queue = new Queue<Action>();
			readonly List<(DateTime Due, long Seq, Action Action)> delayed = new List<(DateTime, long, Action)>();
			long seq;
			bool running, stopped;
			public readonly Thread Thread;
			public readonly SynchronizationContext Context;

			public UiLoop()
			{
				Context = new UiContext(this);
				Thread = new Thread(Run) { IsBackground = true, Name = "StandIn UI thread" };
				Thread.Start();
			}

			public void Post(Action action, long delayMs)
			{
				lock (gate)
				{
					if (stopped) return;
					if (delayMs <= 0) queue.Enqueue(action);
					else delayed.Add((DateTime.UtcNow.AddMilliseconds(delayMs), seq++, action));
					Monitor.PulseAll(gate);
				}
			}

			public void Stop() { lock (gate) { stopped = true; queue.Clear(); delayed.Clear(); Monitor.PulseAll(gate); } }

			/// <summary>True while something runs, is queued, or is delayed to a time before <paramref name="horizon"/>.</summary>
			public bool Busy(DateTime horizon)
			{
				lock (gate) return running || queue.Count > 0 || delayed.Any(d => d.Due <= horizon);
			}

			void Run()
			{
				SynchronizationContext.SetSynchronizationContext(Context);
				while (true)
				{
					Action next;
					lock (gate)
					{
						while (true)
						{
							if (stopped) return;
							var now = DateTime.UtcNow;
							foreach (var d in delayed.Where(d => d.Due <= now).OrderBy(d => d.Due).ThenBy(d => d.Seq).ToList())
							{
								delayed.Remove(d);
								queue.Enqueue(d.Action);
							}
							if (queue.Count > 0) { next = queue.Dequeue(); running = true; break; }
							var wait = delayed.Count == 0 ? Timeout.Infinite : (int)Math.Max(1, Math.Ceiling((delayed.Min(d => d.Due) - now).TotalMilliseconds));
							Monitor.Wait(gate, wait);
						}
					}
					try { next(); }
					catch (Exception e) { Crash(e); }
					finally { lock (gate) { running = false; Monitor.PulseAll(gate); } }
				}
			}
		}

		sealed class UiContext : SynchronizationContext
		{
			readonly UiLoop loop;
			public UiContext(UiLoop loop) { this.loop = loop; }
			public override void Post(SendOrPostCallback d, object state) => loop.Post(() => d(state), 0);
			public override void Send(SendOrPostCallback d, object state)
			{
				if (Thread.CurrentThread == loop.Thread) d(state);
				else RunOnUi(() => d(state));
			}
			public override SynchronizationContext CreateCopy() => this;
		}

		static readonly object bootLock = new object();
		static UiLoop loop = new UiLoop();
		static int backgroundWorkers;

		public static bool IsUiThread => Thread.CurrentThread == loop.Thread;

		/// <summary>Queues the action on the UI thread.</summary>
		public static void Post(Action action) => loop.Post(action ?? throw new ArgumentNullException(nameof(action)), 0);

		/// <summary>Queues the action on the UI thread to run after <paramref name="delayMs"/> milliseconds.</summary>
		public static void PostDelayed(Action action, long delayMs) => loop.Post(action ?? throw new ArgumentNullException(nameof(action)), delayMs);

		/// <summary>Runs the action on the UI thread (inline when already there) and waits for it; rethrows its exception.</summary>
		public static void RunOnUi(Action action) => RunOnUi<object>(() => { action(); return null; });

		public static T RunOnUi<T>(Func<T> func)
		{
			if (IsUiThread) return func();
			T result = default;
			Exception error = null;
			using (var done = new ManualResetEventSlim())
			{
				loop.Post(() =>
				{
					try { result = func(); }
					catch (Exception e) { error = e; }
					finally { done.Set(); }
				}, 0);
				done.Wait();
			}
			if (error != null) System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(error).Throw();
			return result;
		}

		/// <summary>Runs the action on a worker thread that WaitIdle waits for (an exception is recorded as a crash).</summary>
		public static void RunInBackground(Action action)
		{
			Interlocked.Increment(ref backgroundWorkers);
			new Thread(() =>
			{
				try { action(); }
				catch (Exception e) { Crash(e); }
				finally { Interlocked.Decrement(ref backgroundWorkers); }
			}) { IsBackground = true, Name = "StandIn worker" }.Start();
		}

		internal static void WorkerBusy(int delta) => Interlocked.Add(ref backgroundWorkers, delta);

		/// <summary>
		/// Waits until the device is idle: the UI queue is empty and nothing runs on it, no delayed post falls due before
		/// the timeout, no service worker or background worker runs, and no thread-pool work (Task.Run) is queued or
		/// running besides the caller. Throws TimeoutException when that does not happen in time.
		/// </summary>
		public static void WaitIdle(int timeoutMs = 15000)
		{
			if (IsUiThread) throw new InvalidOperationException("WaitIdle cannot be called on the UI thread");
			var deadline = DateTime.UtcNow.AddMilliseconds(timeoutMs);
			int quiet = 0;
			while (true)
			{
				var busy = BusyReason(deadline);
				if (busy == null) { if (++quiet >= 3) return; }
				else quiet = 0;
				if (DateTime.UtcNow > deadline)
					throw new TimeoutException("The device did not become idle in " + timeoutMs + " ms: " + (busy ?? "?"));
				Thread.Sleep(10);
			}
		}

		/// <summary>Polls <paramref name="condition"/> until it holds or the time is up; returns its last value.</summary>
		public static bool WaitUntil(Func<bool> condition, int timeoutMs = 15000)
		{
			var deadline = DateTime.UtcNow.AddMilliseconds(timeoutMs);
			while (!condition())
			{
				if (DateTime.UtcNow > deadline) return condition();
				Thread.Sleep(10);
			}
			return true;
		}

		static string BusyReason(DateTime horizon)
		{
			if (loop.Busy(horizon)) return "UI thread";
			if (Volatile.Read(ref backgroundWorkers) > 0) return "service or background worker";
			var poolBusy = PoolBusy();
			if (poolBusy < poolBaseline) poolBaseline = poolBusy;
			if (poolBusy > poolBaseline || ThreadPool.PendingWorkItemCount > 0) return "thread-pool work";
			return null;
		}

		// Pool threads running work besides the caller. The test host keeps some busy itself: the count seen at boot
		// (before the app runs; lowered whenever fewer are seen) is not the app's.
		static int poolBaseline;

		static int PoolBusy()
		{
			ThreadPool.GetMaxThreads(out var max, out _);
			ThreadPool.GetAvailableThreads(out var available, out _);
			return max - available - (Thread.CurrentThread.IsThreadPoolThread ? 1 : 0);
		}

		// ---------------------------------------------------------------- boot, folders, records

		public static string DataDir { get; private set; }
		public static string ResDir { get; private set; }
		public static string AssetsDir { get; private set; }
		public static Type ResourceClass { get; private set; }
		/// <summary>The app's package name (kept across boots).</summary>
		public static string PackageName { get; set; } = "com.standin.app";
		/// <summary>The authority of the app's FileProvider as its manifest declares it; null = PackageName + ".provider".</summary>
		public static string FileProviderAuthority { get; set; }

		public static Android.App.Application Application { get; private set; }

		/// <summary>Intents the app handed to other apps (view URL, share, chooser, market link...), in order.</summary>
		public static List<Intent> HandedToOtherApps { get; } = new List<Intent>();
		public static List<string> Log { get; } = new List<string>();
		/// <summary>Exceptions that escaped to the device (UI thread posts, service workers, receivers): the app would crash.</summary>
		public static List<Exception> Crashes { get; } = new List<Exception>();

		public static int SdkInt { get; set; } = 28;
		public static Android.Content.Res.Orientation Orientation { get; set; } = Android.Content.Res.Orientation.Portrait;
		public static Android.Views.SurfaceOrientation Rotation { get; set; } = Android.Views.SurfaceOrientation.Rotation0;

		/// <summary>Whether another app takes an implicit intent; when false StartActivity throws ActivityNotFoundException.</summary>
		public static Func<Intent, bool> OtherAppHandles { get; set; } = _ => true;
		/// <summary>Answers to StartActivityForResult for intents no app activity takes, in order; none left = Canceled.</summary>
		public static Queue<ActivityAnswer> ActivityAnswers { get; } = new Queue<ActivityAnswer>();

		/// <summary>Runtime permissions granted to the app.</summary>
		public static HashSet<string> GrantedPermissions { get; } = new HashSet<string>();
		/// <summary>Permissions the user refuses when asked; any other is allowed.</summary>
		public static HashSet<string> DeniedPermissions { get; } = new HashSet<string>();
		/// <summary>When true (as from API 26), starting a service while none of the app's activities is started throws.</summary>
		public static bool RefusesBackgroundServiceStarts { get; set; }
		/// <summary>The permission requests the app made, in order.</summary>
		public static List<string[]> PermissionRequests { get; } = new List<string[]>();

		/// <summary>Every wake lock the app created.</summary>
		public static List<PowerManager.WakeLock> WakeLocks { get; } = new List<PowerManager.WakeLock>();

		internal static void Crash(Exception e)
		{
			lock (Crashes) Crashes.Add(e);
			AddLog("CRASH: " + e);
		}

		internal static void AddLog(string line) { lock (Log) Log.Add(line); }

		/// <summary>
		/// Resets the whole device and starts the app: a fresh UI thread, no activities, services, receivers or records;
		/// the data folder (a new temp folder when null; given = kept, so preferences and files last); the Application
		/// (the given class or plain Application) as Application.Context, its OnCreate run on the UI thread.
		/// System.Environment's Personal folder (XDG_DOCUMENTS_DIR here) becomes the app's files folder, as on the device.
		/// </summary>
		public static void Boot(Type applicationClass = null, Type resourceClass = null, string resDir = null, string assetsDir = null, string dataDir = null)
		{
			lock (bootLock)
			{
				var old = loop;
				loop = new UiLoop();
				old.Stop();
				lock (state)
				{
					activities.Clear();
					services.Clear();
					registered.Clear();
					componentStates.Clear();
					preferences.Clear();
					mediaStore.Clear();
					clipboardText = null;
				}
				LocalBroadcasts = new Android.Support.V4.Content.LocalBroadcastManager();
				lock (HandedToOtherApps) HandedToOtherApps.Clear();
				lock (Log) Log.Clear();
				lock (Crashes) Crashes.Clear();
				lock (WakeLocks) WakeLocks.Clear();
				ActivityAnswers.Clear();
				GrantedPermissions.Clear();
				DeniedPermissions.Clear();
				PermissionRequests.Clear();
				RefusesBackgroundServiceStarts = false;
				OtherAppHandles = _ => true;
				SdkInt = 28;
				network = Network.WiFi;
				Orientation = Android.Content.Res.Orientation.Portrait;
				Rotation = Android.Views.SurfaceOrientation.Rotation0;
				Screen.Reset();
				poolBaseline = PoolBusy();

				DataDir = Path.GetFullPath(dataDir ?? Path.Combine(Path.GetTempPath(), "standin-device-" + Guid.NewGuid().ToString("N")));
				Directory.CreateDirectory(DataDir);
				Directory.CreateDirectory(FilesDir);
				System.Environment.SetEnvironmentVariable("XDG_DOCUMENTS_DIR", FilesDir);
				ResDir = resDir;
				AssetsDir = assetsDir;
				ResourceClass = resourceClass;

				var app = (Android.App.Application)Activator.CreateInstance(applicationClass ?? typeof(Android.App.Application));
				Application = app;
				Android.App.Application.Context = app;
				RunOnUi(() => app.OnCreate());
			}
		}

		internal static string FilesDir => Path.Combine(DataDir, "files");
		internal static string CacheDir => Path.Combine(DataDir, "cache");
		internal static string ExternalStorageDir => Path.Combine(DataDir, "sdcard");

		internal static readonly object state = new object();

		// ---------------------------------------------------------------- network

		static Network network = Network.WiFi;

		public static Network Network => network;

		/// <summary>Changes the connection; on a change the system's connectivity broadcast goes out.</summary>
		public static void SetNetwork(Network value)
		{
			if (network == value) return;
			network = value;
			Application?.SendBroadcast(new Intent(Android.Net.ConnectivityManager.ConnectivityAction));
		}

		// ---------------------------------------------------------------- wake locks

		/// <summary>How many times wake locks of this level (and tag, when given) are held now.</summary>
		public static int HeldWakeLocks(WakeLockFlags level, string tag = null)
		{
			lock (WakeLocks)
				return WakeLocks.Where(w => w.Level == level && (tag == null || w.Tag == tag)).Sum(w => w.HeldCount);
		}

		// ---------------------------------------------------------------- system services

		static string clipboardText;
		internal static string ClipboardText { get { lock (state) return clipboardText; } set { lock (state) clipboardText = value; } }

		/// <summary>System services by their Context.*Service names; another stand-in may add its own.</summary>
		public static Dictionary<string, Func<Context, Java.Lang.Object>> SystemServices { get; } = new Dictionary<string, Func<Context, Java.Lang.Object>>
		{
			[Context.ClipboardService] = c => new ClipboardManager(),
			[Context.ConnectivityService] = c => new Android.Net.ConnectivityManager(),
			[Context.PowerService] = c => new PowerManager(),
			[Context.InputMethodService] = c => new Android.Views.InputMethods.InputMethodManager(),
		};

		// ---------------------------------------------------------------- activities

		static readonly List<Activity> activities = new List<Activity>();

		/// <summary>The activity on top (the one the user sees), or null.</summary>
		public static Activity CurrentActivity { get { lock (state) return activities.LastOrDefault(); } }

		/// <summary>Starts an activity of the app's class with a plain intent; returns it once resumed.</summary>
		public static Activity Launch(Type activityClass) => StartActivity(new Intent(Application, activityClass));

		/// <summary>Starts the intent's activity now (on the UI thread) and returns it once resumed; implicit intents
		/// go to other apps (null is returned).</summary>
		public static Activity StartActivity(Intent intent) => RunOnUi(() => StartActivityNow(intent, null, -1));

		/// <summary>The user presses the back key: the keyboard or top dialog takes it, else the current activity.</summary>
		public static void PressBack() => RunOnUi(() =>
		{
			if (Screen.BackToKeyboardOrDialog()) return;
			CurrentActivity?.OnBackPressed();
		});

		/// <summary>Recreates the current activity as a configuration change does: OnPause, OnSaveInstanceState, OnStop,
		/// OnDestroy; then a new instance with the same intent gets OnCreate(saved bundle), OnStart, OnResume.</summary>
		public static Activity Recreate() => RunOnUi(() =>
		{
			var old = CurrentActivity ?? throw new InvalidOperationException("No activity to recreate");
			if (old.LifeState == Activity.Life.Resumed) old.PerformPause();
			var saved = new Bundle();
			old.CallSaveInstanceState(saved);
			if (old.LifeState == Activity.Life.Started || old.LifeState == Activity.Life.Paused) old.PerformStop();
			old.PerformDestroy();
			var fresh = (Activity)Activator.CreateInstance(old.GetType());
			fresh.Intent = old.Intent;
			fresh.ResultTo = old.ResultTo;
			fresh.RequestCode = old.RequestCode;
			lock (state) activities[activities.IndexOf(old)] = fresh;
			fresh.PerformCreate(saved);
			if (!fresh.IsFinishing) fresh.PerformStart();
			if (!fresh.IsFinishing) fresh.PerformResume();
			return fresh;
		});

		internal static Type ComponentType(Intent intent) => intent.Component?.Type;

		/// <summary>Hands an implicit intent to another app (recorded), or throws when none takes it.</summary>
		internal static void HandToOtherApp(Intent intent)
		{
			if (intent.Action != Intent.ActionChooser && !OtherAppHandles(intent))
				throw new ActivityNotFoundException("No Activity found to handle " + intent);
			lock (HandedToOtherApps) HandedToOtherApps.Add(intent);
		}

		/// <summary>The caller waits for another app's answer: it pauses and stops; then it starts again, gets the answer
		/// (ActivityAnswers, else Canceled) in OnActivityResult, and resumes.</summary>
		internal static void AwaitOtherApp(Activity caller, int requestCode)
		{
			Post(() =>
			{
				if (caller.LifeState == Activity.Life.Resumed) caller.PerformPause();
				if (caller.LifeState == Activity.Life.Paused) caller.PerformStop();
				Post(() =>
				{
					if (caller.LifeState == Activity.Life.Destroyed) return;
					ActivityAnswer answer;
					lock (ActivityAnswers) answer = ActivityAnswers.Count > 0 ? ActivityAnswers.Dequeue() : new ActivityAnswer(Result.Canceled);
					if (caller.LifeState == Activity.Life.Stopped) caller.PerformStart();
					caller.CallActivityResult(requestCode, answer.Code, answer.Data);
					if (caller.LifeState != Activity.Life.Resumed && !caller.IsFinishing) caller.PerformResume();
				});
			});
		}

		internal static Activity StartActivityNow(Intent intent, Activity caller, int requestCode)
		{
			var type = ComponentType(intent);
			if (type == null)
			{
				HandToOtherApp(intent);
				return null;
			}
			if (!typeof(Activity).IsAssignableFrom(type) || type.IsAbstract)
				throw new ActivityNotFoundException("Unable to find explicit activity class " + type.FullName);
			var previous = CurrentActivity;
			if (previous != null && previous.LifeState == Activity.Life.Resumed) previous.PerformPause();
			var activity = (Activity)Activator.CreateInstance(type);
			activity.Intent = new Intent(intent);
			activity.ResultTo = requestCode >= 0 ? caller : null;
			activity.RequestCode = requestCode;
			lock (state) activities.Add(activity);
			try
			{
				activity.PerformCreate(null);
				if (!activity.IsFinishing) activity.PerformStart();
				if (!activity.IsFinishing) activity.PerformResume();
			}
			catch
			{
				lock (state) activities.Remove(activity);
				throw;
			}
			if (previous != null && !activity.IsFinishing && previous.LifeState == Activity.Life.Paused) previous.PerformStop();
			return activity;
		}

		/// <summary>Takes a finishing activity down; the one below comes back (with the result when it asked for one).</summary>
		internal static void FinishNow(Activity activity)
		{
			if (activity.LifeState == Activity.Life.Destroyed) return;
			Activity below;
			lock (state)
			{
				var wasTop = activities.LastOrDefault() == activity;
				activities.Remove(activity);
				below = wasTop ? activities.LastOrDefault() : null;
			}
			if (activity.LifeState == Activity.Life.Resumed) activity.PerformPause();
			var resultTo = activity.ResultTo;
			if (below != null)
			{
				if (below.LifeState == Activity.Life.Stopped) below.PerformStart();
				if (resultTo == below) below.CallActivityResult(activity.RequestCode, activity.ResultCodeSet, activity.ResultDataSet);
				if (below.LifeState != Activity.Life.Resumed && !below.IsFinishing) below.PerformResume();
			}
			else if (resultTo != null && resultTo.LifeState != Activity.Life.Destroyed)
				resultTo.CallActivityResult(activity.RequestCode, activity.ResultCodeSet, activity.ResultDataSet);
			if (activity.LifeState == Activity.Life.Started || activity.LifeState == Activity.Life.Paused) activity.PerformStop();
			activity.PerformDestroy();
		}

		/// <summary>The system's permission dialog: the activity pauses, the user allows or refuses, the activity gets the result and resumes.</summary>
		internal static void AskPermissions(Activity activity, string[] permissions, int requestCode)
		{
			lock (PermissionRequests) PermissionRequests.Add(permissions.ToArray());
			Post(() =>
			{
				if (activity.LifeState == Activity.Life.Resumed) activity.PerformPause();
				var results = permissions.Select(p =>
				{
					if (DeniedPermissions.Contains(p)) return Permission.Denied;
					GrantedPermissions.Add(p);
					return Permission.Granted;
				}).ToArray();
				activity.OnRequestPermissionsResult(requestCode, permissions, results);
				if (activity.LifeState == Activity.Life.Paused && !activity.IsFinishing) activity.PerformResume();
			});
		}

		// ---------------------------------------------------------------- services

		internal sealed class ServiceRecord
		{
			public Type Type;
			public Service Instance;
			public int LastStartId;
			public bool Stopped;
		}

		static readonly Dictionary<Type, ServiceRecord> services = new Dictionary<Type, ServiceRecord>();

		/// <summary>The services that run now (created and not stopped).</summary>
		public static List<Service> Services { get { lock (state) return services.Values.Where(r => r.Instance != null).Select(r => r.Instance).ToList(); } }

		internal static ComponentName StartService(Context from, Intent intent)
		{
			var type = ComponentType(intent) ?? throw new Java.Lang.IllegalArgumentException("Service Intent must be explicit: " + intent);
			if (!typeof(Service).IsAssignableFrom(type) || type.IsAbstract) return null;
			ServiceRecord record;
			int startId;
			lock (state)
			{
				if (RefusesBackgroundServiceStarts && activities.All(a => a.LifeState == Activity.Life.Stopped))
					throw new Java.Lang.IllegalStateException("Not allowed to start service " + intent + ": app is in background");
				if (!services.TryGetValue(type, out record)) services[type] = record = new ServiceRecord { Type = type };
				startId = ++record.LastStartId;
			}
			var copy = new Intent(intent);
			Post(() =>
			{
				if (record.Stopped) return;
				if (record.Instance == null)
				{
					var service = (Service)Activator.CreateInstance(type);
					service.Record = record;
					lock (state) record.Instance = service;
					service.OnCreate();
				}
				record.Instance.OnStartCommand(copy, 0, startId);
			});
			return new ComponentName(from, type);
		}

		/// <summary>Stops the service when <paramref name="startId"/> is its latest start id (-1: always).</summary>
		internal static bool StopService(ServiceRecord record, int startId)
		{
			lock (state)
			{
				if (record == null || record.Stopped) return false;
				if (startId >= 0 && startId != record.LastStartId) return false;
				record.Stopped = true;
				if (services.TryGetValue(record.Type, out var r) && r == record) services.Remove(record.Type);
			}
			Post(() => record.Instance?.OnDestroy());
			return true;
		}

		internal static bool StopService(Intent intent)
		{
			var type = ComponentType(intent);
			ServiceRecord record;
			lock (state) services.TryGetValue(type ?? typeof(void), out record);
			return StopService(record, -1);
		}

		// ---------------------------------------------------------------- broadcasts and components

		internal static Android.Support.V4.Content.LocalBroadcastManager LocalBroadcasts { get; private set; } = new Android.Support.V4.Content.LocalBroadcastManager();

		static readonly List<(Context Context, BroadcastReceiver Receiver, IntentFilter Filter)> registered = new List<(Context, BroadcastReceiver, IntentFilter)>();
		static readonly Dictionary<string, ComponentEnabledState> componentStates = new Dictionary<string, ComponentEnabledState>();
		static readonly Dictionary<Assembly, List<Type>> declaredReceivers = new Dictionary<Assembly, List<Type>>();

		internal static void Register(Context context, BroadcastReceiver receiver, IntentFilter filter)
		{
			lock (state) registered.Add((context, receiver, filter));
		}

		internal static void Unregister(BroadcastReceiver receiver)
		{
			lock (state)
				if (registered.RemoveAll(r => r.Receiver == receiver) == 0)
					throw new Java.Lang.IllegalArgumentException("Receiver not registered: " + receiver);
		}

		internal static void SetComponentState(ComponentName component, ComponentEnabledState value)
		{
			lock (state) componentStates[component.ClassName] = value;
		}

		internal static ComponentEnabledState GetComponentState(ComponentName component)
		{
			lock (state) return componentStates.TryGetValue(component.ClassName, out var v) ? v : ComponentEnabledState.Default;
		}

		/// <summary>Whether a receiver declared in the app is enabled now (its SetComponentEnabledSetting, else its attribute).</summary>
		public static bool IsComponentEnabled(Type type)
		{
			var set = GetComponentState(new ComponentName(PackageName, type.FullName));
			if (set == ComponentEnabledState.Enabled) return true;
			if (set == ComponentEnabledState.Disabled) return false;
			return type.GetCustomAttribute<BroadcastReceiverAttribute>()?.Enabled ?? true;
		}

		/// <summary>The receivers declared with [BroadcastReceiver] in the loaded assemblies.</summary>
		static IEnumerable<Type> DeclaredReceivers()
		{
			var stubs = typeof(Device).Assembly;
			foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
			{
				List<Type> list;
				lock (declaredReceivers)
				{
					if (!declaredReceivers.TryGetValue(assembly, out list))
					{
						list = new List<Type>();
						if (!assembly.IsDynamic && (assembly == stubs || assembly.GetReferencedAssemblies().Any(n => n.Name == stubs.GetName().Name)))
						{
							Type[] types;
							try { types = assembly.GetTypes(); }
							catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
							list.AddRange(types.Where(t => typeof(BroadcastReceiver).IsAssignableFrom(t) && !t.IsAbstract &&
								t.GetCustomAttribute<BroadcastReceiverAttribute>() != null));
						}
						declaredReceivers[assembly] = list;
					}
				}
				foreach (var t in list) yield return t;
			}
		}

		/// <summary>
		/// A system broadcast, delivered on the UI thread: to receivers registered on a context whose filter takes the
		/// action and to the enabled declared receivers whose [IntentFilter] does (a new instance each, with the
		/// application as context), highest priority first. An explicit intent goes to its receiver class only.
		/// </summary>
		internal static void Broadcast(Intent intent)
		{
			Post(() =>
			{
				var targets = new List<(int Priority, Context Context, BroadcastReceiver Receiver)>();
				var explicitType = ComponentType(intent);
				if (explicitType == null)
					lock (state)
						targets.AddRange(registered.Where(r => r.Filter.Matches(intent)).Select(r => (r.Filter.Priority, r.Context, r.Receiver)));
				foreach (var type in DeclaredReceivers())
				{
					if (!IsComponentEnabled(type)) continue;
					int? priority = null;
					if (explicitType != null) { if (type == explicitType) priority = 0; }
					else
						foreach (var f in type.GetCustomAttributes<IntentFilterAttribute>())
							if (f.Actions != null && f.Actions.Contains(intent.Action)) priority = Math.Max(priority ?? int.MinValue, f.Priority);
					if (priority == null) continue;
					BroadcastReceiver receiver;
					try { receiver = (BroadcastReceiver)Activator.CreateInstance(type); }
					catch (Exception e) { Crash(e); continue; }
					targets.Add((priority.Value, Application, receiver));
				}
				foreach (var t in targets.OrderByDescending(t => t.Priority))
				{
					try { t.Receiver.OnReceive(t.Context, new Intent(intent)); }
					catch (Exception e) { Crash(e); }
				}
			});
		}

		// ---------------------------------------------------------------- shared preferences

		static readonly Dictionary<string, SharedPreferencesFile> preferences = new Dictionary<string, SharedPreferencesFile>();

		internal static SharedPreferencesFile Preferences(string name)
		{
			lock (state)
			{
				if (!preferences.TryGetValue(name, out var p))
					preferences[name] = p = new SharedPreferencesFile(Path.Combine(DataDir, "shared_prefs", name + ".xml"));
				return p;
			}
		}

		// ---------------------------------------------------------------- media store

		static readonly List<(long Id, string Kind, string Path)> mediaStore = new List<(long, string, string)>();

		/// <summary>Puts a file into the device's media store (kind: images, video, audio); returns its content URI.</summary>
		public static Android.Net.Uri AddToMediaStore(string path, string kind = "images")
		{
			lock (state)
			{
				var id = mediaStore.Count + 1L;
				mediaStore.Add((id, kind, Path.GetFullPath(path)));
				return Android.Net.Uri.Parse("content://media/external/" + kind + "/media/" + id);
			}
		}

		internal static string MediaPath(string kind, long id)
		{
			lock (state) return mediaStore.Where(m => m.Kind == kind && m.Id == id).Select(m => m.Path).FirstOrDefault();
		}
	}
}
