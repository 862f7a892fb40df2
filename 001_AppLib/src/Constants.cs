namespace AppLib
{
	/// <summary>
	/// Names and values the message sync uses: broadcast actions, intent extras, feed keys and
	/// values, service commands, preferences and SQL. The three FileSyncService extras are the
	/// ones that service reads, so they come from the same hidden calls.
	/// </summary>
	public static class Constants
	{
		// Broadcast actions
		public const string RCV_INTENT_SYNC_STARTED = "AppLib.SyncStarted";
		public const string RCV_INTENT_ALRM_SYNC = "AppLib.SyncFinished";
		public const string RCV_INTENT_SYNC_FAILED = "AppLib.SyncFailed";
		public const string RCV_INTENT_UPDATES_UI = "AppLib.UpdatesUi";
		public const string RCV_INTENT_NETWORK_SETTINGS = "AppLib.NetworkSettings";
		public const string RCV_INTENT_NEW_MSG = "AppLib.NewMessage";
		public const string RCV_INTENT_USER_EXTRAS_UPDATED = "AppLib.UserExtrasUpdated";

		// Intent extras and their values ("Code" is also the extra BroadcastCompletion writes; the message
		// extra is the one AppServiceBroadcastReceiver reads, so it comes from the same hidden call)
		public const string INTENT_KEY_STATUS_CODE = "Code";
		public static readonly string INTENT_KEY_STATUS_MSG = ttkhap6fItlCkmOJ4w.EXokVoh79jkm8LCy3A.xXnHeYExGd(7498);
		public const string INTENT_KEY_STATUS = "Status";
		public const string INTENT_VAL_SUCCESS = "Success";
		public const string INTENT_VAL_NEW_MSG_MSG = "You have ";
		public const string INTENT_VAL_NEW_MSG_MSG_SUFFIX = " unread message(s).";
		public const string KEY_REASON = "Reason";
		public const string VAL_BOOTSTRAP = "Bootstrap";
		public const string VAL_USER_INITIATED = "UserInitiated";
		public const string KEY_USER_FRIEND_KEYS = "FriendKeys";

		// Service commands (BaseIntentService.ServiceCommand)
		public const string SYNC_KEY = "Sync";
		public const string USER_FRIEND_KEYS = "UserFriendKeys";

		// FileSyncService's extras and command
		public static readonly string KEY_SERVICE_COMMAND = ttkhap6fItlCkmOJ4w.EXokVoh79jkm8LCy3A.xXnHeYExGd(3730);
		public static readonly string KEY_POST_ID = ttkhap6fItlCkmOJ4w.EXokVoh79jkm8LCy3A.xXnHeYExGd(3868);
		public static readonly string CMD_DOWNLOAD_FILE = ttkhap6fItlCkmOJ4w.EXokVoh79jkm8LCy3A.xXnHeYExGd(3884);

		// SyncState key
		public const string KEY_SS_MSGSYNC = "MsgSync";

		// Update keys are "id;action[;extra...]"
		public const string KEY_MSG_NEW = "new";
		public const string KEY_MSG_RECALL = "recall";
		public const string KEY_USER_EXTRAS = "extras";

		// Message JSON keys and values
		public const string KEY_MSG_TYPE = "msgtype";
		public const string KEY_MSG_VERSION = "version";
		public const string KEY_MSG_KEY = "key";
		public const string KEY_MSG_POSTED_TIME = "postedat";
		public const string KEY_POSTED_BY = "postedby";
		public const string KEY_POSTED_BY_USER = "postedbyuser";
		public const string KEY_TEXT_CONTENT = "msgtext";
		public const string KEY_TXT_ENCODING = "txtencoding";
		public const string KEY_VISIBILITY = "visibility";
		public const string KEY_RES_ID = "msgresid";
		public const string KEY_RES_NAME = "msgresname";
		public const string KEY_FILE_SIZE_TEXT = "msgressize";
		public const string VAL_CONTENT_ENCODING_BASE64 = "base64";
		public const string VAL_MSG_TYPE_TEXT = "tx";
		public const string VAL_MSG_TYPE_MEDIA = "im";
		public const string VAL_MSG_TYPE_FILE = "fl";
		public const string AUDIO_FILE_EXTENSN = "mp3";

		// Feed addresses: source + PAGE_SIZE_PARAM + URL_INDEX_TOKEN_PARAM + quoted index + VAL_KEY_SUFFIX
		public const string PAGE_SIZE_PARAM = "?pagesize=100";
		public const string URL_INDEX_TOKEN_PARAM = "&index='";
		public const string VAL_KEY_SUFFIX = "'";
		public const string URL_PATH_SEPARATOR = "/";
		public const string VAL_SYNC_NOT_AUTH = "NOT_AUTHORIZED";
		public const string VAL_REQUEST_STAMP_SUFFIX = "Z";
		public const string TEMP_FILE_SUFFIX = ".tmp";

		// Preferences
		public const string PREF_FILE_SETTINGS = "app_prefs";
		public const string PREF_KEY_AUTO_DOWNLOAD = "auto_download";

		// SQL (the two prefixes open a literal that VAL_KEY_SUFFIX closes)
		public const string SQL_DELETE_POST_PREFIX = "update Post set IsDeleted = 1 where Key = '";
		public const string SQL_POST_CHECK_PREFIX = "select count(*) from Post where IsDeleted = 1 and Key = '";
		public const string SQL_SYNC_ENTRIES = "select * from SyncUpdate order by ID";
		public const string SQL_CLEAR_SYNCED_UPDATES = "delete from SynchronizedUpdates";
		public const string SQL_CLEAR_SYNC_HASHES = "delete from MessageSyncHash";
	}
}
