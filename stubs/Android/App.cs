// Stand-in for the Android framework (Android.App): the application, activities with their lifecycle as the device
// (StandIn.Device) drives it on its UI thread, services and the intent service's worker thread, and the manifest
// attributes the app declares its components with.
using System;
using System.Collections.Generic;
using System.Threading;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;

namespace Android.App
{
	public enum Result { Canceled = 0, Ok = -1, FirstUser = 1 }

	public enum StartCommandResult { StickyCompatibility = 0, Sticky = 1, NotSticky = 2, RedeliverIntent = 3 }

	[Flags]
	public enum StartCommandFlags { Redelivery = 1, Retry = 2 }

	public partial class Application : ContextWrapper
	{
		public Application() { }
		public Application(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

		/// <summary>The app's context (the Application), set by the device when it starts the app.</summary>
		public static Context Context { get; internal set; }

		public virtual void OnCreate() { }
	}

	public partial class Activity : ContextWrapper
	{
		internal enum Life { Initialized, Created, Started, Resumed, Paused, Stopped, Destroyed }

		internal Life LifeState { get; private set; }
		internal Activity ResultTo;
		internal int RequestCode = -1;
		internal Result ResultCodeSet = Result.Canceled;
		internal Intent ResultDataSet;
		Window window;
		ScreenOrientation requestedOrientation = ScreenOrientation.Unspecified;

		public Activity() { }

		public Intent Intent { get; set; }
		public bool IsFinishing { get; private set; }
		public bool IsDestroyed => LifeState == Life.Destroyed;
		public Application Application => StandIn.Device.Application;

		/// <summary>The orientation the activity asked for; every request is kept in RequestedOrientations.</summary>
		public ScreenOrientation RequestedOrientation
		{
			get => requestedOrientation;
			set { requestedOrientation = value; lock (RequestedOrientations) RequestedOrientations.Add(value); }
		}
		public List<ScreenOrientation> RequestedOrientations { get; } = new List<ScreenOrientation>();

		public Window Window => window ??= new Window(this);
		public IWindowManager WindowManager => Window.WindowManager;

		/// <summary>The view set by SetContentView (the root of what the activity shows).</summary>
		public View ContentView { get; private set; }

		public virtual void SetContentView(int layoutResID) => SetContentView(LayoutInflater.From(this).Inflate(layoutResID, null));
		public virtual void SetContentView(View view) => ContentView = view;
		public View FindViewById(int id) => ContentView?.FindViewById(id);
		public T FindViewById<T>(int id) where T : View => ContentView?.FindViewById<T>(id);

		/// <summary>Runs the action now when on the UI thread, else posts it there.</summary>
		public void RunOnUiThread(Action action)
		{
			if (StandIn.Device.IsUiThread) action();
			else StandIn.Device.Post(action);
		}

		public void RunOnUiThread(Java.Lang.IRunnable action) => RunOnUiThread(action.Run);

		public override void StartActivity(Intent intent) => StartActivityForResult(intent, -1);

		public void StartActivityForResult(Intent intent, int requestCode)
		{
			if (StandIn.Device.ComponentType(intent) == null)
			{
				// Resolved now (ActivityNotFoundException reaches the caller); the other app answers later.
				StandIn.Device.HandToOtherApp(intent);
				if (requestCode >= 0) StandIn.Device.AwaitOtherApp(this, requestCode);
				return;
			}
			StandIn.Device.Post(() => StandIn.Device.StartActivityNow(intent, this, requestCode));
		}

		/// <summary>Whether a touch outside the activity's window (when shown as a dialog) finishes it.</summary>
		public bool FinishOnTouchOutside { get; private set; }
		public void SetFinishOnTouchOutside(bool finish) => FinishOnTouchOutside = finish;

		public void SetResult(Result resultCode) => SetResult(resultCode, null);
		public void SetResult(Result resultCode, Intent data) { ResultCodeSet = resultCode; ResultDataSet = data; }

		public virtual void Finish()
		{
			if (IsFinishing) return;
			IsFinishing = true;
			StandIn.Device.Post(() => StandIn.Device.FinishNow(this));
		}

		public void RequestPermissions(string[] permissions, int requestCode) => StandIn.Device.AskPermissions(this, permissions, requestCode);

		public Android.Database.ICursor ManagedQuery(Android.Net.Uri uri, string[] projection, string selection, string[] selectionArgs, string sortOrder) =>
			ContentResolver.Query(uri, projection, selection, selectionArgs, sortOrder);

		public virtual void OnBackPressed() => Finish();
		public virtual bool OnOptionsItemSelected(IMenuItem item) => false;
		public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults) { }

		protected internal virtual void OnCreate(Bundle savedInstanceState) { }
		protected internal virtual void OnStart() { }
		protected internal virtual void OnResume() { }
		protected internal virtual void OnPause() { }
		protected internal virtual void OnStop() { }
		protected internal virtual void OnDestroy() { }
		protected internal virtual void OnSaveInstanceState(Bundle outState) { }
		protected internal virtual void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data) { }

		// The lifecycle as the device drives it (UI thread); fragments follow (Activity.DispatchFragments).
		internal void PerformCreate(Bundle saved) { LifeState = Life.Created; OnCreate(saved); DispatchFragments("create"); }
		internal void PerformStart() { LifeState = Life.Started; OnStart(); DispatchFragments("start"); }
		internal void PerformResume() { LifeState = Life.Resumed; OnResume(); DispatchFragments("resume"); }
		internal void PerformPause() { LifeState = Life.Paused; DispatchFragments("pause"); OnPause(); }
		internal void PerformStop() { LifeState = Life.Stopped; DispatchFragments("stop"); OnStop(); }
		/// <summary>
		/// In this stub, every destroy sets IsFinishing. On Android it stays false when the system
		/// destroys an activity that never called Finish, as on a configuration change.
		/// </summary>
		internal void PerformDestroy() { LifeState = Life.Destroyed; IsFinishing = true; DispatchFragments("destroy"); OnDestroy(); }
		internal void CallSaveInstanceState(Bundle outState) => OnSaveInstanceState(outState);
		internal void CallActivityResult(int requestCode, Result resultCode, Intent data) => OnActivityResult(requestCode, resultCode, data);
	}

	public abstract partial class Service : ContextWrapper
	{
		internal StandIn.Device.ServiceRecord Record;

		public Application Application => StandIn.Device.Application;

		public virtual void OnCreate() { }
		public virtual StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId) => StartCommandResult.Sticky;
		public virtual void OnDestroy() { }
		public virtual IBinder OnBind(Intent intent) => null;

		/// <summary>Stops the service whatever starts are pending.</summary>
		public void StopSelf() => StandIn.Device.StopService(Record, -1);
		/// <summary>Stops the service only when <paramref name="startId"/> is its latest start.</summary>
		public void StopSelf(int startId) => StandIn.Device.StopService(Record, startId);
		public bool StopSelfResult(int startId) => StandIn.Device.StopService(Record, startId);
	}

	/// <summary>Handles its start intents one at a time on a worker thread; after each, stops if no later start came.</summary>
	public abstract partial class IntentService : Service
	{
		readonly Queue<(Intent Intent, int StartId)> pending = new Queue<(Intent, int)>();
		readonly string name;
		bool quit;

		protected IntentService() : this(null) { }
		protected IntentService(string name) { this.name = name; }

		public override void OnCreate()
		{
			base.OnCreate();
			new Thread(Work) { IsBackground = true, Name = "IntentService[" + name + "]" }.Start();
		}

		public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
		{
			lock (pending)
			{
				pending.Enqueue((intent, startId));
				StandIn.Device.WorkerBusy(1);
				Monitor.PulseAll(pending);
			}
			return StartCommandResult.NotSticky;
		}

		public override void OnDestroy()
		{
			lock (pending) { quit = true; StandIn.Device.WorkerBusy(-pending.Count); pending.Clear(); Monitor.PulseAll(pending); }
		}

		protected internal abstract void OnHandleIntent(Intent intent);

		void Work()
		{
			while (true)
			{
				(Intent Intent, int StartId) next;
				lock (pending)
				{
					while (pending.Count == 0 && !quit) Monitor.Wait(pending);
					if (quit) return;
					next = pending.Peek();
				}
				try { OnHandleIntent(next.Intent); }
				catch (Exception e) { StandIn.Device.Crash(e); }
				StopSelf(next.StartId);
				lock (pending)
				{
					if (pending.Count > 0 && pending.Peek() == next) { pending.Dequeue(); StandIn.Device.WorkerBusy(-1); }
				}
			}
		}
	}

	// Manifest attributes: the device reads [BroadcastReceiver(Enabled)] and [IntentFilter(actions, Priority)].
	[AttributeUsage(AttributeTargets.Class)]
	public partial class ApplicationAttribute : Attribute
	{
		public string Label { get; set; }
		public string Icon { get; set; }
		public string Theme { get; set; }
	}

	[AttributeUsage(AttributeTargets.Class)]
	public partial class ActivityAttribute : Attribute
	{
		public string Label { get; set; }
		public bool MainLauncher { get; set; }
		public string Icon { get; set; }
		public string Theme { get; set; }
	}

	[AttributeUsage(AttributeTargets.Class)]
	public partial class ServiceAttribute : Attribute
	{
		public bool Enabled { get; set; } = true;
		public bool Exported { get; set; }
	}

	[AttributeUsage(AttributeTargets.Class)]
	public partial class BroadcastReceiverAttribute : Attribute
	{
		public bool Enabled { get; set; } = true;
		public bool Exported { get; set; }
	}

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public partial class IntentFilterAttribute : Attribute
	{
		public IntentFilterAttribute(string[] actions) { Actions = actions; }
		public string[] Actions { get; }
		public int Priority { get; set; }
	}

	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Assembly, AllowMultiple = true)]
	public partial class MetaDataAttribute : Attribute
	{
		public MetaDataAttribute(string name) { Name = name; }
		public string Name { get; }
		public string Value { get; set; }
		public string Resource { get; set; }
	}
}
