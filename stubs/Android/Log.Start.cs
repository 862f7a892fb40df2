// Stand-in for the Android framework (Android.Util.Log): the device log (logcat); each line goes to StandIn.Device.Log
// as "<level>/<tag>: <message>".
namespace Android.Util
{
	public static partial class Log
	{
		public static int Warn(string tag, string msg)
		{
			StandIn.Device.AddLog("W/" + tag + ": " + msg);
			return 0;
		}
	}
}
