namespace AppLib
{
	public static class Enums
	{
		/// <summary>
		/// Network kinds from Global.GetInternetConnectionType. The auto-download setting reads 2
		/// as Wi-Fi only and 3 as cellular only, so Wi-Fi is 2 and cellular 1.
		/// </summary>
		public enum ConnectionMode
		{
			None = 0,
			WiFi = 2,
			Cellular = 1
		}

		/// <summary>
		/// A media or file post that is synced but not yet downloaded.
		/// </summary>
		public enum PostState
		{
			New = -6
		}
	}

	/// <summary>
	/// Broadcast strategy for BaseIntentService.BroadcastCompletion: in-process always, system-wide
	/// too when a key is given.
	/// </summary>
	public static class ExecutionStates
	{
		public const int COMPLETED = 3;
	}

	public static class Globals
	{
		/// <summary>
		/// The file message type, read back by the sync as Constants.VAL_MSG_TYPE_FILE.
		/// </summary>
		public const string MSG_TYPE_INFO_CHAT = Constants.VAL_MSG_TYPE_FILE;
	}

	public static class ConX
	{
		/// <summary>
		/// The extra ErpAppWebFragment.OpenUrlInDocViewer writes.
		/// </summary>
		public const string IntentExtraDocUrl = "url";
	}
}
