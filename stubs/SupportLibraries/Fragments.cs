// Stand-in for the Android support library's fragments (Android.Support.V4.App.Fragment/FragmentManager/
// FragmentTransaction) and the activity's SupportFragmentManager: fragments added through the fragment manager with
// their lifecycle following the host activity's (the host is StandIn.FragmentHost, see stubs/Android/Fragment.cs).
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.OS;
using Android.Views;

namespace Android.Support.V7.App
{
	public partial class AppCompatActivity
	{
		public Android.Support.V4.App.FragmentManager SupportFragmentManager => new Android.Support.V4.App.FragmentManager(FragmentHost);
	}
}

namespace Android.Support.V4.App
{
	public partial class Fragment : Java.Lang.Object, StandIn.IHostedFragment
	{
		int StandIn.IHostedFragment.State { get; set; } = -1;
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

		int StandIn.IHostedFragment.ContainerId => containerId;
		void StandIn.IHostedFragment.Place(Android.App.Activity host, int id, string tag) { containerId = id; Tag = tag; }

		void StandIn.IHostedFragment.StepUp(int toState, Android.App.Activity host, ViewGroup parent)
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

		void StandIn.IHostedFragment.StepDown(int fromState)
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

	public partial class FragmentManager : Java.Lang.Object
	{
		readonly StandIn.FragmentHost host;
		internal FragmentManager(StandIn.FragmentHost host) { this.host = host; }

		public FragmentTransaction BeginTransaction() => new FragmentTransaction(host);
		public Fragment FindFragmentById(int id) => host.Added.OfType<Fragment>().LastOrDefault(f => f.Id == id);
		public Fragment FindFragmentByTag(string tag) => host.Added.OfType<Fragment>().LastOrDefault(f => f.Tag == tag);
	}

	/// <summary>Adds and removes fragments; Commit posts the changes to the UI thread, as the device does.</summary>
	public partial class FragmentTransaction : Java.Lang.Object
	{
		readonly StandIn.FragmentHost host;
		readonly List<System.Action> ops = new List<System.Action>();
		internal FragmentTransaction(StandIn.FragmentHost host) { this.host = host; }

		public FragmentTransaction Add(int containerViewId, Fragment fragment) => Add(containerViewId, fragment, null);
		public FragmentTransaction Add(int containerViewId, Fragment fragment, string tag) { ops.Add(() => host.Add(fragment, containerViewId, tag)); return this; }
		public FragmentTransaction Remove(Fragment fragment) { ops.Add(() => host.Remove(fragment)); return this; }
		public int Commit() { StandIn.Device.Post(() => ops.ForEach(o => o())); return 0; }
	}
}
