// Stand-in for the Android framework (Android.Animation): the namespace the app imports; it animates nothing.
namespace Android.Animation
{
	public abstract partial class Animator : Java.Lang.Object { }
}
