// Stand-in for the Android support library's fragments (Android.Support.V4.App.Fragment/FragmentManager/
// FragmentTransaction) and the activity's SupportFragmentManager: fragments added through the fragment manager with
// their lifecycle following the host activity's (the host is StandIn.FragmentHost, see stubs/Android/Fragment.cs).
namespace Android.Support.V7.App
{
	public partial class AppCompatActivity
	{
		public Android.Support.V4.App.FragmentManager SupportFragmentManager => new Android.Support.V4.App.FragmentManager(FragmentHost);
	}
}

namespace Android.Support.V4.App
{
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
