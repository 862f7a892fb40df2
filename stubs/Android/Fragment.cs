// Stand-in for the Android framework (Android.App.Fragment/FragmentManager/FragmentTransaction): fragments added
// through an activity's fragment manager, with their lifecycle driven by the host activity's (StandIn.FragmentHost,
// shared with the support library's fragments).
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.OS;
using Android.Views;

namespace StandIn
{
	/// <summary>What the host needs of a fragment of either kind (framework or support library).</summary>
	internal interface IHostedFragment
	{
		int State { get; set; }
		int ContainerId { get; }
		string Tag { get; }
		void Place(Android.App.Activity host, int containerId, string tag);
		void StepUp(int toState, Android.App.Activity host, ViewGroup container);
		void StepDown(int fromState);
	}

	/// <summary>
	/// The fragments of one activity and their states: -1 none, 0 created (attached, created, view made and put in
	/// its container, activity created), 1 started, 2 resumed. They follow the host activity, which reports its
	/// lifecycle through Activity.DispatchFragments; transactions are committed as a post on the UI thread.
	/// </summary>
	internal sealed class FragmentHost
	{
		readonly Android.App.Activity activity;
		internal readonly List<IHostedFragment> Added = new List<IHostedFragment>();
		int level = -1;

		internal FragmentHost(Android.App.Activity activity) { this.activity = activity; }

		internal void Dispatch(string stage)
		{
			level = stage switch { "create" => 0, "start" => 1, "resume" => 2, "pause" => 1, "stop" => 0, _ => -1 };
			foreach (var f in Added.ToList()) Move(f, level);
			if (level < 0) Added.Clear();
		}

		internal void Add(IHostedFragment f, int containerId, string tag)
		{
			if (Added.Contains(f)) throw new System.InvalidOperationException("Fragment already added");
			f.Place(activity, containerId, tag);
			Added.Add(f);
			Move(f, level);
		}

		internal void Remove(IHostedFragment f)
		{
			if (!Added.Remove(f)) return;
			Move(f, -1);
		}

		void Move(IHostedFragment f, int target)
		{
			while (f.State < target)
			{
				f.State++;
				f.StepUp(f.State, activity, f.State == 0 && f.ContainerId != 0 ? activity.FindViewById<ViewGroup>(f.ContainerId) : null);
			}
			while (f.State > target)
			{
				f.StepDown(f.State);
				f.State--;
			}
		}
	}

	/// <summary>The lifecycle shared by the framework's and the support library's Fragment.</summary>
	public partial class FragmentBase : Java.Lang.Object, IHostedFragment
	{
		int IHostedFragment.State { get; set; } = -1;
		int containerId;
		ViewGroup container;

		public Android.App.Activity Activity { get; private set; }
		public View View { get; private set; }
		public string Tag { get; private set; }
		public int Id => containerId;

		public virtual void OnAttach(Android.App.Activity activity) { }
		public virtual void OnCreate(Bundle savedInstanceState) { }
		public virtual View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) => null;
		public virtual void OnActivityCreated(Bundle savedInstanceState) { }
		public virtual void OnStart() { }
		public virtual void OnResume() { }
		public virtual void OnPause() { }
		public virtual void OnStop() { }
		public virtual void OnDestroyView() { }
		public virtual void OnDestroy() { }
		public virtual void OnDetach() { }

		public void StartActivity(Intent intent) => Activity.StartActivity(intent);

		int IHostedFragment.ContainerId => containerId;
		void IHostedFragment.Place(Android.App.Activity host, int id, string tag) { containerId = id; Tag = tag; }

		void IHostedFragment.StepUp(int toState, Android.App.Activity host, ViewGroup parent)
		{
			switch (toState)
			{
				case 0:
					Activity = host;
					OnAttach(host);
					OnCreate(null);
					container = parent;
					View = OnCreateView(LayoutInflater.From(host), parent, null);
					if (View != null && parent != null) parent.AddView(View);
					OnActivityCreated(null);
					break;
				case 1: OnStart(); break;
				case 2: OnResume(); break;
			}
		}

		void IHostedFragment.StepDown(int fromState)
		{
			switch (fromState)
			{
				case 2: OnPause(); break;
				case 1: OnStop(); break;
				case 0:
					if (View != null) container?.RemoveView(View);
					OnDestroyView();
					View = null;
					OnDestroy();
					OnDetach();
					Activity = null;
					break;
			}
		}
	}

	public partial class FragmentManagerBase<TFragment> : Java.Lang.Object where TFragment : FragmentBase
	{
		private protected readonly FragmentHost host;
		private protected FragmentManagerBase(FragmentHost host) { this.host = host; }

		public TFragment FindFragmentById(int id) => host.Added.OfType<TFragment>().LastOrDefault(f => f.Id == id);
	}

	/// <summary>Adds and removes fragments; Commit posts the changes to the UI thread, as the device does.</summary>
	public partial class FragmentTransactionBase<TFragment, TTransaction> : Java.Lang.Object
		where TFragment : FragmentBase where TTransaction : FragmentTransactionBase<TFragment, TTransaction>
	{
		readonly FragmentHost host;
		readonly List<System.Action> ops = new List<System.Action>();
		private protected FragmentTransactionBase(FragmentHost host) { this.host = host; }

		public TTransaction Add(int containerViewId, TFragment fragment) => Add(containerViewId, fragment, null);
		public TTransaction Add(int containerViewId, TFragment fragment, string tag) { ops.Add(() => host.Add(fragment, containerViewId, tag)); return (TTransaction)this; }
		public TTransaction Remove(TFragment fragment) { ops.Add(() => host.Remove(fragment)); return (TTransaction)this; }
		public int Commit() { StandIn.Device.Post(() => ops.ForEach(o => o())); return 0; }
	}
}

namespace Android.App
{
	public partial class Activity
	{
		StandIn.FragmentHost fragmentHost;
		internal StandIn.FragmentHost FragmentHost => fragmentHost ??= new StandIn.FragmentHost(this);

		public FragmentManager FragmentManager => new FragmentManager(FragmentHost);

		/// <summary>Called by the activity lifecycle: "create", "start", "resume", "pause", "stop", "destroy".</summary>
		internal void DispatchFragments(string stage) => FragmentHost.Dispatch(stage);
	}

	public partial class Fragment : StandIn.FragmentBase { }

	public partial class FragmentManager : StandIn.FragmentManagerBase<Fragment>
	{
		internal FragmentManager(StandIn.FragmentHost host) : base(host) { }
		public FragmentTransaction BeginTransaction() => new FragmentTransaction(host);
	}

	public partial class FragmentTransaction : StandIn.FragmentTransactionBase<Fragment, FragmentTransaction>
	{
		internal FragmentTransaction(StandIn.FragmentHost host) : base(host) { }
	}
}
