/*
 * Runs background message synchronization as an intent service. OnHandleIntent loads the DAL, app
 * state and registered user from the application, then either syncs, enables a connectivity
 * receiver when offline, or queues a comma-separated list of keys. Sync drives SyncMessages, which
 * reads source URLs and index tokens from a stored SyncState record, fetches a personal and a
 * public update listing, queues each new entry as a SyncUpdate row, and then resolves queued rows
 * through GetUserFriendRecord. The static helpers GetUpdates, DownloadString and DownloadFile do
 * the HTTP GETs, publish each request into the shared ControlledWebRequest, and can retry once
 * after closing the host's connection group. The instance fields are set only in OnHandleIntent,
 * so every other instance method relies on it having run first.
 */
using System;
using System.IO;
using System.Json;
using System.Net;
using System.Text;
using Android.App;
using Android.Content;
using Android.Content.PM;
using DortaZa;

namespace AppLib 
{
	/// <summary>
	/// Intent service for message sync. Work arrives through OnHandleIntent, and results go out as
	/// broadcasts through BroadcastCompletion rather than as return values.
	/// </summary>
	[Service]
    public class InstMsgSyncService : BaseIntentService
    {
        /// <summary>
        /// mInstDal, mAppState and mRegUserInfo are assigned at the start of each OnHandleIntent
        /// call. Sync and DownloadProgressMessageHandler dereference them without null checks.
        /// </summary>
        private InstituteDal mInstDal;
        private ApplicationState mAppState;
        private RegUserInfo mRegUserInfo;
		/// <summary>
		/// Counts posts added by GetUserFriendRecord during one SyncMessages pass. SyncMessages
		/// resets it at its start, and it is reset again after the new-message notification is
		/// raised.
		/// </summary>
		private int msgCount = 0;

		public InstMsgSyncService () : base("INSTTSYNCSERVICE")
		{
		}

		protected override void OnHandleIntent (Android.Content.Intent intent)
        {
            // The base handling runs before ServiceCommand is read below.
            base.OnHandleIntent(intent);

            var app = (DortaZa.Application)Application;
            mAppState = app.MainAppState;
            mInstDal = (InstituteDal)mAppState.InstDal;
            mRegUserInfo = mAppState.GetRegisteredUserInfo();
            
            // The in-progress flag is raised before the started broadcast. Each return path below
            // clears it again.
            mAppState.IsMsgSyncCallInProgress = true;
            BroadcastCompletion(Constants.RCV_INTENT_SYNC_STARTED, 1, 200, "");

            // Without a DAL the service returns at once. Unlike the other exits, this path sends
            // no RCV_INTENT_ALRM_SYNC broadcast.
            if (mInstDal == null)
            {
                mAppState.IsMsgSyncCallInProgress = false;
                return;
            }

            // With no command, the service does a plain sync. The reason extra decides whether it
            // is user-initiated.
            if (string.IsNullOrEmpty(ServiceCommand))
            {
                // When offline, only a bootstrap start enables InternetChangeBCReceiver.
                // DontKillApp keeps the running app alive while the component state changes. The
                // completion broadcast is still sent so that listeners see the attempt end.
                if (Global.GetInternetConnectionType() == (int)Enums.ConnectionMode.None)
                {
                    if (intent.GetStringExtra(Constants.KEY_REASON) == Constants.VAL_BOOTSTRAP)
                    {
                        var receiver = new Android.Content.ComponentName(Android.App.Application.Context, Java.Lang.Class.FromType(typeof(InternetChangeBCReceiver)));
                        PackageManager.SetComponentEnabledSetting(receiver, ComponentEnabledState.Enabled, ComponentEnableOption.DontKillApp);
                    }
                    mAppState.IsMsgSyncCallInProgress = false;
                    BroadcastCompletion(Constants.RCV_INTENT_ALRM_SYNC, 1, 200, "");
                    return;
                }

                // The wake lock spans the whole sync. Exceptions are swallowed, so execution
                // always reaches ReleaseWakeLock.
                AcquireWakeLock();
                try
                {
                    // A user-initiated reason becomes iResetNetworkSettings. That flag later
                    // allows the network-settings broadcast in SyncMessages.
                    Sync(intent.GetStringExtra(Constants.KEY_REASON) == Constants.VAL_USER_INITIATED);
                }
                catch (Exception)
                {
                }
                ReleaseWakeLock();
            }
            else
            {
                AcquireWakeLock();
                try
                {
                    // The SYNC_KEY command behaves like the plain path, with two differences. When
                    // offline it enables the receiver whatever the reason, and it then falls
                    // through to the shared completion broadcast instead of returning early.
                    if (ServiceCommand == Constants.SYNC_KEY)
                    {
                        if (Global.GetInternetConnectionType() == (int)Enums.ConnectionMode.None)
                        {
                            var receiver = new Android.Content.ComponentName(Android.App.Application.Context, Java.Lang.Class.FromType(typeof(InternetChangeBCReceiver)));
                            PackageManager.SetComponentEnabledSetting(receiver, ComponentEnabledState.Enabled, ComponentEnableOption.DontKillApp);
                        }
                        else
                        {
                            Sync(intent.GetStringExtra(Constants.KEY_REASON) == Constants.VAL_USER_INITIATED);
                        }
                    }
                    else if (ServiceCommand == Constants.USER_FRIEND_KEYS)
                    {
                        // The keys extra must be present, because the Split on a null value would
                        // throw into the catch below. For "a,b" the service saves SyncUpdate rows
                        // "a/el" and "b/el" first, so any key not resolved in the second loop
                        // stays queued.
                        var keys = intent.GetStringExtra(Constants.KEY_USER_FRIEND_KEYS).Split(',');
                        for (int i = 0; i < keys.Length; i++)
                        {
                            var post = new SyncUpdate();
                            post.Key = keys[i] + "/el";
                            mInstDal.SaveItem<SyncUpdate>(post);
                        }

                        int processed = 0;
                        for (int i = 0; i < keys.Length; i++)
                        {
                            // The record key is MobileNo + "/" + key + "/el". GetUserFriendRecord
                            // splits it on ';', so a key without ';' yields 0 and its row is
                            // deleted right away.
                            var val = GetUserFriendRecord(mRegUserInfo.MobileNo + "/" + keys[i] + "/el");
                            // Results 0 and 2 both delete the queued row here. Result 1 (a
                            // download failure) leaves it in SyncUpdate.
                            if (val == 0 || val == 2)
                            {
                                processed++;
                                mInstDal.ExecuteScalerValue<int>("delete from SyncUpdate where Key=?", keys[i] + "/el");
                            }
                        }
                        // The UI refresh is broadcast only when at least one key was handled.
                        if (processed > 0)
                        {
                            BroadcastCompletion(Constants.RCV_INTENT_UPDATES_UI, 1, 200, "");
                        }
                    }
                }
                catch (Exception)
                {
                }
                ReleaseWakeLock();
            }

            // Clears the request last published by the HTTP helpers, so the shared holder does not
            // keep a finished request.
            mAppState.WebRequestSyncService.WebReq = null;
            mAppState.IsMsgSyncCallInProgress = false;
            BroadcastCompletion(Constants.RCV_INTENT_ALRM_SYNC, 1, 200, "");
        }

		/// <summary>
		/// Asks the API for the personal and public update URLs. On a non-200 result both outputs
		/// stay "" and the stored SyncState is not touched. On success the URLs are saved into the
		/// KEY_SS_MSGSYNC record and also returned.
		/// </summary>
		private void GetSyncSources(out string source, out string publicSource)
		{
			source = "";
			publicSource = "";

            var updatesUrl = new GetUpdatesUrl(mAppState.ApiUrl, mAppState.AppInternalVersion, mAppState.InstCode);
            updatesUrl.In.mobileNo = mRegUserInfo.MobileNo;
            updatesUrl.In.key = mRegUserInfo.Key;
            updatesUrl.Execute(mAppState.WebRequestSyncService.WebReq, true, 45);
            if (updatesUrl.ResultCode != 200)
            {
                return;
            }

            if (mAppState.InstDal != null)
            {
                var syncState = ((InstituteDal)mAppState.InstDal).GetItem<SyncState>(Constants.KEY_SS_MSGSYNC);
                // The key is set before saving, so a record fetched without one is stored under
                // KEY_SS_MSGSYNC.
                syncState.Key = Constants.KEY_SS_MSGSYNC;
                syncState.Source = updatesUrl.Out.url;
                syncState.PublicSource = updatesUrl.Out.publicurl;
                ((InstituteDal)mAppState.InstDal).SaveItem<SyncState>(syncState);
            }

            source = updatesUrl.Out.url;
            publicSource = updatesUrl.Out.publicurl;
		}

        /// <summary>
        /// SyncMessages returns 0 on success, 1 when the server answered 401 or 403, and 2 on
        /// failure. A 1 refreshes the stored source URLs and retries once. The refreshed URLs are
        /// read back from SyncState, so the out values here are unused. If the retry gives 1 again,
        /// no failure broadcast is sent and the method returns false.
        /// </summary>
        private bool Sync(bool iResetNetworkSettings = false)
        {
            var result = SyncMessages(iResetNetworkSettings);
            if (result == 1)
            {
                string source, publicSource;
                GetSyncSources(out source, out publicSource);
                result = SyncMessages(iResetNetworkSettings);
            }

            // Only result 2 is reported as a sync failure to listeners.
            if (result == 2)
            {
                BroadcastCompletion(Constants.RCV_INTENT_SYNC_FAILED, 1, 200, "");
            }

            return result == 0;
        }

        /// <summary>
        /// Makes one full pass over both listings, then resolves the queued rows. It returns 2
        /// early when URLs or tokens cannot be obtained, when a listing request fails, or when a
        /// queued row hits a download failure. An early return skips the notification, the cleanup
        /// SQL and ResetSyncPending.
        /// </summary>
        private int SyncMessages(bool iResetNetworkSettings)
        {
            bool available = false;
            bool synced = false;
            msgCount = 0;
            // These record index tokens fetched during this pass. The loops below compare against
            // them to decide whether to derive the next token from the last entry.
            var freshIndexToken = string.Empty;
            var freshPublicIndexToken = string.Empty;

            var syncState = mInstDal.GetItem<SyncState>(Constants.KEY_SS_MSGSYNC);
            syncState.Key = Constants.KEY_SS_MSGSYNC;
            var source = syncState.Source;
            var publicSource = syncState.PublicSource;
            // URLs are refetched when the public source is missing, or when a registered user
            // (non-empty MobileNo) lacks a personal source. The pass fails only if both are still
            // empty afterwards.
            if (string.IsNullOrEmpty(publicSource) || (!string.IsNullOrEmpty(mRegUserInfo.MobileNo) && string.IsNullOrEmpty(source)))
            {
                GetSyncSources(out source, out publicSource);
                if (string.IsNullOrEmpty(source) && string.IsNullOrEmpty(publicSource))
                {
                    return 2;
                }
            }

            source = source + Constants.PAGE_SIZE_PARAM;
            publicSource = publicSource + Constants.PAGE_SIZE_PARAM;

            var iToken = syncState.IndexToken;
            // The personal index token is fetched only for registered users without one. A non-200
            // result fails the pass. An empty token leaves iToken empty, so the personal listing
            // is skipped.
            if (string.IsNullOrEmpty(iToken) && !string.IsNullOrEmpty(mRegUserInfo.MobileNo))
            {
                var baseIdx = new GetBaseIndex(mAppState.ApiUrl, mAppState.AppInternalVersion, mAppState.InstCode);
                baseIdx.Execute(mAppState.WebRequestSyncService.WebReq, true, 45);
                if (baseIdx.ResultCode != 200)
                {
                    return 2;
                }
                freshIndexToken = baseIdx.Out.bi;
                if (!string.IsNullOrEmpty(freshIndexToken))
                {
                    iToken = freshIndexToken;
                    syncState.IndexToken = iToken;
                    mInstDal.SaveItem<SyncState>(syncState);
                }
            }

            var pubiToken = syncState.PublicIndexToken;
            // Unlike the personal case, a non-200 result here does not fail the pass; pubiToken
            // just stays empty and the public listing is skipped. A 200 result with an empty token
            // does fail it.
            if (string.IsNullOrEmpty(pubiToken))
            {
                var baseIdx = new GetBaseIndex(mAppState.ApiUrl, mAppState.AppInternalVersion, mAppState.InstCode);
                baseIdx.Execute(mAppState.WebRequestSyncService.WebReq, true, 45);
                if (baseIdx.ResultCode == 200)
                {
                    freshPublicIndexToken = baseIdx.Out.bi;
                    if (string.IsNullOrEmpty(freshPublicIndexToken))
                    {
                        return 2;
                    }
                    pubiToken = freshPublicIndexToken;
                    syncState.PublicIndexToken = pubiToken;
                    mInstDal.SaveItem<SyncState>(syncState);
                }
            }

            if (!string.IsNullOrEmpty(mRegUserInfo.MobileNo) && !string.IsNullOrEmpty(iToken))
            {
                // The listing URL is source (with the page-size parameter) + index parameter +
                // MobileNo + "/" + token + suffix. A null or empty body means a network failure
                // (2). VAL_SYNC_NOT_AUTH means 401 or 403 (1).
                var url = source + Constants.URL_INDEX_TOKEN_PARAM + mRegUserInfo.MobileNo + "/" + iToken + Constants.VAL_KEY_SUFFIX;
                var token = GetUpdates(url, mAppState.WebRequestSyncService, false);
                if (string.IsNullOrEmpty(token))
                {
                    return 2;
                }
                if (token == Constants.VAL_SYNC_NOT_AUTH)
                {
                    return 1;
                }

                try
                {
                    // Parse or field errors are swallowed, leaving synced false. The assignment
                    // available = true means only that the listing parsed.
                    var updates = JsonValue.Parse(token).Get("updates").AsArray();
                    var count = updates.Count;
                    available = true;
                    for (int i = 0; i < count; i++)
                    {
                        // The text after the first '/' is the update key; a link without '/' is
                        // skipped. For example, "p/k;n" becomes "k;n".
                        var u = updates[i].Get("link").AsString();
                        var sep = u.IndexOf("/");
                        if (sep == -1 || u.Length <= sep)
                            continue;
                        u = u.Substring(sep + 1);
                        // The entry equal to the last stored token was already queued in an
                        // earlier pass.
                        if (u == syncState.LastSyncToken)
                            continue;

                        // An ID of 0 means the update has not been recorded. It is then queued as
                        // a SyncUpdate and also recorded in SynchronizedUpdates, so a later
                        // listing that still includes it does not queue it again while that record
                        // exists.
                        var up = mInstDal.GetItem<SynchronizedUpdates>(u);
                        if (up.ID == 0)
                        {
                            var sup = new SyncUpdate();
                            sup.Key = u;
                            mInstDal.SaveItem<SyncUpdate>(sup);
                            up.Key = u;
                            mInstDal.SaveItem<SynchronizedUpdates>(up);
                        }

                        // Only the last entry of the listing advances the stored state.
                        if (i != count - 1)
                            continue;

                        syncState.LastSyncToken = u;
                        // When the index token was not fetched in this pass, the next IndexToken
                        // is derived from the last key. The first 12 characters before ';', read
                        // as yyyyMMddHHmm, are moved back one day; a stamp at 10:30 becomes 10:30
                        // on the previous day. A key without ';' or with an unparsable stamp keeps
                        // the old token.
                        if (iToken != freshIndexToken)
                        {
                            var upds = u.Split(';');
                            DateTime dt;
                            if (upds.Length > 1 && upds[0].Length >= 12 && DateTime.TryParseExact(upds[0].Substring(0, 12), "yyyyMMddHHmm", null, System.Globalization.DateTimeStyles.None, out dt))
                            {
                                dt = dt.Subtract(TimeSpan.FromDays(1));
                                syncState.IndexToken = dt.ToString("yyyyMMddHHmm");
                            }
                        }
                        // The state is saved even when no new token was derived. The
                        // MessageSyncHash row matching the current IndexToken is then removed.
                        mInstDal.SaveItem<SyncState>(syncState);
                        mInstDal.Execute("delete from MessageSyncHash where Hash=?", syncState.IndexToken);
                    }
                    synced = true;
                }
                catch (Exception)
                {
                }
            }

			// The public pass mirrors the personal one with three differences: links are used
			// whole, without prefix stripping; rows are flagged IsPublic; and PublicLastSyncToken
			// and PublicIndexToken are tracked. A failure here returns 2 even though the personal
			// state may already be saved.
			if (!string.IsNullOrEmpty(pubiToken))
            {
                var publicUrl = publicSource + Constants.URL_INDEX_TOKEN_PARAM + pubiToken + Constants.VAL_KEY_SUFFIX;
                var publicToken = GetUpdates(publicUrl, mAppState.WebRequestSyncService, false);
                if (string.IsNullOrEmpty(publicToken))
				{
					return 2;
				}
                if (publicToken == Constants.VAL_SYNC_NOT_AUTH)
                {
                    return 1;
                }

                try
                {
                    var updates = JsonValue.Parse(publicToken).Get("updates").AsArray();
                    var count = updates.Count;
                    available = true;
                    for (int i = 0; i < count; i++)
                    {
                        var u = updates[i].Get("link").AsString();
                        if (u == syncState.PublicLastSyncToken)
                            continue;

                        var up = mInstDal.GetItem<SynchronizedUpdates>(u);
                        if (up.ID == 0)
                        {
                            var sup = new SyncUpdate();
                            sup.Key = u;
                            sup.IsPublic = true;
                            mInstDal.SaveItem<SyncUpdate>(sup);
                            up.Key = u;
                            up.IsPublic = true;
                            mInstDal.SaveItem<SynchronizedUpdates>(up);
                        }

                        if (i != count - 1)
                            continue;

                        syncState.PublicLastSyncToken = u;
                        if (pubiToken != freshPublicIndexToken)
                        {
                            var upds = u.Split(';');
                            DateTime dt;
                            if (upds.Length > 1 && upds[0].Length >= 12 && DateTime.TryParseExact(upds[0].Substring(0, 12), "yyyyMMddHHmm", null, System.Globalization.DateTimeStyles.None, out dt))
                            {
                                dt = dt.Subtract(TimeSpan.FromDays(1));
                                syncState.PublicIndexToken = dt.ToString("yyyyMMddHHmm");
                            }
                        }
                        mInstDal.SaveItem<SyncState>(syncState);
                        mInstDal.Execute("delete from MessageSyncHash where Hash=?", syncState.PublicIndexToken);
                    }
                    synced = true;
                }
                catch (Exception)
                {
                }
			}

            // Each queued row is resolved through GetUserFriendRecord. A result of 0 deletes the
            // row. A result of 2 bumps its retry count. A result of 1 (a download error) aborts
            // the pass with 2, leaving later rows queued. Exceptions from that method are not
            // caught here; they propagate to OnHandleIntent.
            var stList = mInstDal.QueryRecords<SyncUpdate>(Constants.SQL_SYNC_ENTRIES);
            foreach (var st in stList)
            {
                var val = GetUserFriendRecord(st.Key);
                if (val == 0)
                {
                    mInstDal.ExecuteScalerValue<int>("delete from SyncUpdate where Key=?", st.Key);
                }
                else if (val == 2)
                {
                    CheckAndIncrementSyncUpdateRetryCount(st.Key);
                }
                else
                {
                    return 2;
                }
            }

			// New posts raise the unread-message notification. Otherwise a user-initiated sync
			// whose listing parsed reports status 200 on the network-settings broadcast. The
			// single & on two bools evaluates like && here.
			if (msgCount > 0)
			{
				RecordNotificationForAlarmedAlert();
				msgCount = 0;
			}
            else if (iResetNetworkSettings & available)
            {
                var intent = new Intent(Constants.RCV_INTENT_NETWORK_SETTINGS);
                intent.PutExtra(Constants.INTENT_KEY_STATUS_CODE, 200);
                BroadcastCompletion(intent, 1);
            }

            // The cleanup SQL runs only when at least one listing was parsed completely.
            if (synced)
            {
                mInstDal.ExecuteScalerValue<int>(Constants.SQL_CLEAR_SYNCED_UPDATES);
                mInstDal.ExecuteScalerValue<int>(Constants.SQL_CLEAR_SYNC_HASHES);
            }

            Global.ResetSyncPending();

            return 0;
        }

		/// <summary>
		/// Broadcasts the unread total from Global, not msgCount, so the text counts all unread
		/// messages. For example, 3 unread gives INTENT_VAL_NEW_MSG_MSG + "3" + the suffix. When
		/// the count is 0, nothing is sent.
		/// </summary>
		private void RecordNotificationForAlarmedAlert() {
			int count = 0;
            count = Global.GetUnreadMesageCount();
            if (count > 0)
            {
                var msgIntent = new Intent(Constants.RCV_INTENT_NEW_MSG);
                msgIntent.PutExtra(Constants.INTENT_KEY_STATUS_MSG, Constants.INTENT_VAL_NEW_MSG_MSG + count.ToString() + Constants.INTENT_VAL_NEW_MSG_MSG_SUFFIX);
                msgIntent.PutExtra(Constants.INTENT_KEY_STATUS, Constants.INTENT_VAL_SUCCESS);
                BroadcastCompletion(msgIntent, 3);
            }
		}

        /// <summary>
        /// Resolves one queued key of the form "&lt;id&gt;;&lt;action&gt;[;...]". It returns 0 when
        /// the row can be dropped (handled, duplicate, gone, or malformed), 1 on a download failure
        /// that should stop the caller, and 2 to keep the row for retry.
        /// </summary>
        private int GetUserFriendRecord(string iKey)
        {
            if (string.IsNullOrEmpty(iKey))
            {
                return 0;
            }

            var parts = iKey.Split(';');
            if (parts.Length < 2)
            {
                return 0;
            }

            var action = parts[1];
            // For a recall, a post that is not stored is treated as done.
            if (action == Constants.KEY_MSG_RECALL)
            {
                if (mInstDal.GetItem<Post>(parts[0]).ID == 0)
                {
                    return 0;
                }

                // The id is concatenated into SQL text, so single quotes are doubled to keep it
                // inside the quoted literal.
                var escapedKey = parts[0].Replace("'", "''");
                mInstDal.ExecuteScalerValue<int>(Constants.SQL_DELETE_POST_PREFIX + escapedKey + Constants.VAL_KEY_SUFFIX);
                if (mInstDal.ExecuteScalerValue<int>(Constants.SQL_POST_CHECK_PREFIX + escapedKey + Constants.VAL_KEY_SUFFIX) < 1)
                {
                    return 2;
                }
                return 0;
            }

            // For a new message, a post that already exists is a duplicate and is dropped with 0.
            if (action == Constants.KEY_MSG_NEW)
            {
                if (mInstDal.GetItem<Post>(parts[0]).ID != 0)
                {
                    return 0;
                }

                var url = mAppState.StorageUrl + mAppState.MessageStorageId + Constants.URL_PATH_SEPARATOR + parts[0];
                var content = string.Empty;
                // DownloadString reports 409 for any failure other than 404. A 404 means the
                // message is gone and is dropped; any other non-200 status is returned as 1 to
                // stop the pass.
                var status = DownloadString(url, ref content, mAppState.WebRequestSyncService, false);
                if ((int)status == 404)
                {
                    return 0;
                }
                if ((int)status != 200)
                {
                    return 1;
                }
                if (string.IsNullOrEmpty(content))
                {
                    return 0;
                }

                // JSON or field errors here are not caught in this method, so they end the calling
                // pass.
                var postDataValue = JsonValue.Parse(content);
                var msgType = postDataValue.Get(Constants.KEY_MSG_TYPE).AsString();
                // Text posts are stored with Type 1 and State -2. Base64 text is decoded as UTF-8,
                // an empty encoding is stored as is, and any other encoding leaves Txt unset. A
                // missing visibility defaults to 1.
                if (msgType == Constants.VAL_MSG_TYPE_TEXT)
                {
                    var post = new Post();
                    post.Type = 1;
                    post.Direction = 1;
                    post.Version = postDataValue.Get(Constants.KEY_MSG_VERSION).AsString();
                    post.Key = postDataValue.Get(Constants.KEY_MSG_KEY).AsString();
                    post.PostedAt = DateTime.Parse(postDataValue.Get(Constants.KEY_MSG_POSTED_TIME).AsString()).ToUniversalTime();
                    post.ReceivedAt = DateTime.UtcNow;
                    post.IsRatingEnabled = false;
                    post.TxtEncoding = postDataValue.Get(Constants.KEY_TXT_ENCODING).AsString();
                    if (post.TxtEncoding == Constants.VAL_CONTENT_ENCODING_BASE64)
                        post.Txt = Encoding.UTF8.GetString(Convert.FromBase64String(postDataValue.Get(Constants.KEY_TEXT_CONTENT).AsString()));
                    else if (string.IsNullOrEmpty(post.TxtEncoding))
                        post.Txt = postDataValue.Get(Constants.KEY_TEXT_CONTENT).AsString();
                    post.State = -2;
                    post.PostedByUser = postDataValue.Get(Constants.KEY_POSTED_BY_USER).AsString();
                    post.PostedBy = postDataValue.Get(Constants.KEY_POSTED_BY).AsString();
                    post.Visibility = postDataValue.Get(Constants.KEY_VISIBILITY).AsInteger() ?? 1;

                    // A failed save returns 2, so the row stays queued and is retried.
                    if (!AddPost(post, mInstDal))
                    {
                        return 2;
                    }

                    // Each added post raises msgCount and refreshes the UI.
                    msgCount++;
                    BroadcastCompletion(Constants.RCV_INTENT_UPDATES_UI, 1, 200, "");
                    return 0;
                }

                if (msgType == Constants.VAL_MSG_TYPE_MEDIA || msgType == Constants.VAL_MSG_TYPE_FILE)
                {
                    // Files get Type 3 and have ratings enabled; media get Type 2. Both start in
                    // State -6 until downloaded.
                    var isFile = msgType == Constants.VAL_MSG_TYPE_FILE;
                    var post = new Post();
                    post.Type = isFile ? 3 : 2;
                    post.Direction = 1;
                    post.State = -6;
                    post.Version = postDataValue.Get(Constants.KEY_MSG_VERSION).AsString();
                    post.Key = postDataValue.Get(Constants.KEY_MSG_KEY).AsString();
                    post.PostedAt = DateTime.Parse(postDataValue.Get(Constants.KEY_MSG_POSTED_TIME).AsString()).ToUniversalTime();
                    post.ReceivedAt = DateTime.UtcNow;
                    post.IsRatingEnabled = isFile;
                    post.TxtEncoding = postDataValue.Get(Constants.KEY_TXT_ENCODING).AsString();
                    if (post.TxtEncoding == Constants.VAL_CONTENT_ENCODING_BASE64)
                        post.Txt = Encoding.UTF8.GetString(Convert.FromBase64String(postDataValue.Get(Constants.KEY_TEXT_CONTENT).AsString()));
                    else if (string.IsNullOrEmpty(post.TxtEncoding))
                        post.Txt = postDataValue.Get(Constants.KEY_TEXT_CONTENT).AsString();
                    post.ResId = postDataValue.Get(Constants.KEY_RES_ID).AsString();
                    post.ResName = postDataValue.Get(Constants.KEY_RES_NAME).AsString();
                    post.FileSizeText = postDataValue.Get(Constants.KEY_FILE_SIZE_TEXT).AsString();
                    post.Visibility = postDataValue.Get(Constants.KEY_VISIBILITY).AsInteger() ?? 1;
                    // A media or file post without a resource name is dropped, not stored.
                    if (string.IsNullOrEmpty(post.ResName))
                    {
                        return 0;
                    }

                    // Only the last path segment of ResName is used, so the file lands directly in
                    // MessageFilesPath. Empty, "." or ".." names are dropped.
                    var resFileName = Path.GetFileName(post.ResName);
                    if (string.IsNullOrEmpty(resFileName) || resFileName == "." || resFileName == "..")
                    {
                        return 0;
                    }

                    var filePath = Path.Combine(mAppState.MessageFilesPath, resFileName);
                    // GetUniqueFilePath may change filePath. The stored local name is taken from
                    // the adjusted path, so an existing file is not reused.
                    if (!FileUtils.GetUniqueFilePath(ref filePath))
                    {
                        return 0;
                    }
                    post.LocalImageFileName = Path.GetFileName(filePath);
                    post.FileExtension = FileUtils.GetFileExtension(filePath);
                    post.PostedByUser = postDataValue.Get(Constants.KEY_POSTED_BY_USER).AsString();
                    post.PostedBy = postDataValue.Get(Constants.KEY_POSTED_BY).AsString();
                    // Audio files get a duration of -1, which marks it as not yet known.
                    if (isFile && post.FileExtension.ToLower() == Constants.AUDIO_FILE_EXTENSN)
                    {
                        post.AudioDurationInMs = -1;
                    }

                    if (!AddPost(post, mInstDal))
                    {
                        return 2;
                    }

                    msgCount++;
                    // The auto-download preference defaults to 1. A value of 1 downloads on any
                    // connection, 2 only on network type 2, 3 only on type 1, and 4 never. A
                    // connection type of 0 never downloads.
                    var autoDownload = PlatformUtils.GetIntPreference(Constants.PREF_FILE_SETTINGS, Constants.PREF_KEY_AUTO_DOWNLOAD, 1);
                    if (autoDownload != 4)
                    {
                        var networkType = Global.GetInternetConnectionType();
                        if (networkType != 0 && (autoDownload == 1 || (autoDownload == 2 && networkType == 2) || (autoDownload == 3 && networkType == 1)))
                        {
                            var downloadIntent = new Intent(this, typeof(FileSyncService));
                            downloadIntent.PutExtra(Constants.KEY_SERVICE_COMMAND, Constants.CMD_DOWNLOAD_FILE);
                            downloadIntent.PutExtra(Constants.KEY_POST_ID, post.Key);
                            StartService(downloadIntent);
                        }
                    }

                    BroadcastCompletion(Constants.RCV_INTENT_UPDATES_UI, 1, 200, "");
                    return 0;
                }

                // Other message types are dropped with 0.
                return 0;
            }

			// User extras need at least a third part, which is broadcast as the status message; a
			// fourth part is optional. Returning 2 leaves the row to
			// CheckAndIncrementSyncUpdateRetryCount in SyncMessages instead of deleting it.
			if (action == Constants.KEY_USER_EXTRAS) {
                if (parts.Length < 3)
                {
                    return 0;
                }

				var intent = new Intent(Constants.RCV_INTENT_USER_EXTRAS_UPDATED);
				intent.PutExtra(Constants.INTENT_KEY_STATUS_MSG, parts[2]);
				if (parts.Length >= 4) {
					intent.PutExtra(Constants.INTENT_KEY_STATUS, parts[3]);
				}
				BroadcastCompletion(intent, 4);
                return 2;
            }

            return 0;
        }

        /// <summary>
        /// Reports download progress by storing the percentage in Post.State. The value is capped
        /// at 99, so 100 never comes from this progress path. It uses mInstDal and mAppState, so it
        /// depends on OnHandleIntent having set them.
        /// </summary>
        public void DownloadProgressMessageHandler(string postId, int percentageCompleted)
        {
            if (percentageCompleted > 99)
            {
                percentageCompleted = 99;
            }

            var post = mInstDal.GetItem<Post>(postId);
            post.State = percentageCompleted;
            mInstDal.SaveItem<Post>(post);

            mAppState.UpdatePostProgress(postId, percentageCompleted);
        }

        /// <summary>
        /// Bounds retries. A row at 24 is saved as 25; on the next call, with 25 reached, the row
        /// is deleted. A missing row is ignored.
        /// </summary>
        private void CheckAndIncrementSyncUpdateRetryCount(string iKey)
        {
            var su = mInstDal.GetItem<SyncUpdate>(iKey);
            if (su != null && su.ID != 0)
            {
                if (su.RetryCount >= 25)
                {
                    mInstDal.ExecuteScalerValue<int>("delete from SyncUpdate where Key=?", iKey);
                    return;
                }

                su.RetryCount = su.RetryCount + 1;
                mInstDal.SaveItem<SyncUpdate>(su);
            }
        }

		/// <summary>
		/// Returns the response body, VAL_SYNC_NOT_AUTH on 401 or 403, and null on any other
		/// failure. With resetConnectionOnError, a failure other than 404 or 500 closes the host's
		/// connection group and retries once; the retry passes false, so it cannot recurse further.
		/// Callers in this class pass false.
		/// </summary>
		public static string GetUpdates(string url, DortaZa.ControlledWebRequest cwr, bool resetConnectionOnError = false) {
			Uri urlX = null;
            var connHost = string.Empty;

			try {
				urlX = new System.Uri(url);
				connHost = urlX.Host;

				var webReq = (System.Net.HttpWebRequest)System.Net.WebRequest.Create(url);
				if (cwr != null)
					cwr.WebReq = webReq;

				if (null != webReq)
				{
					// Grouping connections by host lets CloseConnectionGroup drop only this host's
					// pooled connections.
					webReq.ConnectionGroupName = connHost;
					// The stamp is the UTC time to 7 fractional digits plus a fixed suffix, so
					// each request carries a distinct value.
					webReq.Headers.Add("Remote_Addr", DateTime.UtcNow.ToString("yyyyMMddHHmmssfffffff") + Constants.VAL_REQUEST_STAMP_SUFFIX);
					webReq.Accept = "*/*";
					webReq.Headers.Add("Accept-Encoding", "identity");
					webReq.Headers.Add("Accept-Charset", "identity");
					webReq.KeepAlive = true;
					webReq.Proxy = null;
					webReq.ReadWriteTimeout = 60000;
					webReq.Timeout = 60000;
					webReq.ServicePoint.ConnectionLimit = 5;

					using (WebResponse response = webReq.GetResponse ()) {
			            if (null != response) 
			            {
			                using(Stream stream = response.GetResponseStream()) 	
			                {
			                    if(null != stream) {
			                        using(StreamReader reader = new StreamReader(stream))
			                        {
			                            return reader.ReadToEnd();
			                        }			                                            
			                    }
			                }
			            }
					}
				}

			} catch (System.Net.WebException ex) {
                if (ex.Response != null) {
					System.Net.HttpWebResponse er = ex.Response as System.Net.HttpWebResponse;
					if ((int)er.StatusCode == (int)System.Net.HttpStatusCode.Forbidden || (int)er.StatusCode == (int)System.Net.HttpStatusCode.Unauthorized) {
						return Constants.VAL_SYNC_NOT_AUTH;
					}
					if (resetConnectionOnError && ((int)er.StatusCode != (int)System.Net.HttpStatusCode.NotFound &&
						(int)er.StatusCode != (int)System.Net.HttpStatusCode.InternalServerError)) 
					{
						try
						{
							var servicePoint = System.Net.ServicePointManager.FindServicePoint(urlX);
							if (null != servicePoint)
								servicePoint.CloseConnectionGroup(connHost);
						}
						catch (Exception)
						{ }
						return GetUpdates(url, cwr, false);
					}
                } else if (resetConnectionOnError) {
					try
					{
						var servicePoint = System.Net.ServicePointManager.FindServicePoint(urlX);
						if (null != servicePoint)
							servicePoint.CloseConnectionGroup(connHost);
					}
					catch (Exception)
					{ }
					return GetUpdates(url, cwr, false);
				}
			} catch (Exception) {
				
			}

			return null;
		}

		/// <summary>
		/// Returns the response status with the body in content. It returns 404 when the server
		/// said so, and 409 for every other failure, in which case content is left unchanged. Retry
		/// works as in GetUpdates, except that 401 and 403 are also excluded.
		/// </summary>
		public static System.Net.HttpStatusCode DownloadString(string url, ref string content, DortaZa.ControlledWebRequest cwr, bool resetConnectionOnError = false) {
			System.Net.HttpStatusCode s = (System.Net.HttpStatusCode)409;
			Uri urlX = null;
            var connHost = string.Empty;

			try {
				urlX = new System.Uri(url);
				connHost = urlX.Host;

				var webReq = (System.Net.HttpWebRequest)System.Net.WebRequest.Create(url);
				if (cwr != null)
					cwr.WebReq = webReq;

				if (null != webReq)
				{
					webReq.ConnectionGroupName = connHost;
					webReq.Headers.Add("Accept-Encoding", "identity");
					webReq.Headers.Add("Accept-Charset", "identity");
					webReq.KeepAlive = true;
					webReq.Proxy = null;
					webReq.ReadWriteTimeout = 60000;
					webReq.Timeout = 60000;
					webReq.ServicePoint.ConnectionLimit = 5;

					using (WebResponse response = webReq.GetResponse ()) {
			            if (null != response) 
			            {
			                using(Stream stream = response.GetResponseStream()) 	
			                {
			                    if(null != stream) {
			                        using(StreamReader reader = new StreamReader(stream))
			                        {
			                            content = reader.ReadToEnd();
										return ((HttpWebResponse)response).StatusCode;
			                        }			                                            
			                    }
			                }
			            }
					}
				}

			} catch (System.Net.WebException ex) {
                if (ex.Response != null) {
					System.Net.HttpWebResponse er = ex.Response as System.Net.HttpWebResponse;

					if (resetConnectionOnError && ((int)er.StatusCode != (int)System.Net.HttpStatusCode.NotFound &&
						(int)er.StatusCode != (int)System.Net.HttpStatusCode.Unauthorized &&
						(int)er.StatusCode != (int)System.Net.HttpStatusCode.InternalServerError &&
						(int)er.StatusCode != (int)System.Net.HttpStatusCode.Forbidden))
					{
						try
						{
							var servicePoint = System.Net.ServicePointManager.FindServicePoint(urlX);
							if (null != servicePoint)
								servicePoint.CloseConnectionGroup(connHost);
						}
						catch (Exception)
						{ }
						return DownloadString(url, ref content, cwr, false);
					}

					if ((int)er.StatusCode == (int)System.Net.HttpStatusCode.NotFound) {
						s = (System.Net.HttpStatusCode)404;
					}
                } else if (resetConnectionOnError) {
					try
					{
						var servicePoint = System.Net.ServicePointManager.FindServicePoint(urlX);
						if (null != servicePoint)
							servicePoint.CloseConnectionGroup(connHost);
					}
					catch (Exception)
					{ }
					return DownloadString(url, ref content, cwr, false);
				}
			} catch (Exception) {
				
			}

			return s;
		}

		/// <summary>
		/// Downloads to filePath + TEMP_FILE_SUFFIX and moves the file into place only after the
		/// length and optional checksum match, so a partial download never replaces filePath. It
		/// returns the HTTP status, 404, 409 on a length mismatch or other failure, or 416 on a
		/// checksum mismatch.
		/// </summary>
		public static System.Net.HttpStatusCode DownloadFile(string url, string filePath, 
			string postId, OnPostDownloadProgress progressHandler, DortaZa.ControlledWebRequest cwr, bool resetConnectionOnError = false, string fileChksm = "") {

		    System.Net.HttpStatusCode rs = (System.Net.HttpStatusCode)409;
			// A newly created folder is also hidden from the gallery.
			if (!Directory.Exists(Path.GetDirectoryName(filePath)))
			{
				Directory.CreateDirectory(Path.GetDirectoryName(filePath));
				DortaZa.FileUtils.PreventFolderFromAppearingInGallery(Path.GetDirectoryName(filePath));
			}

			Uri urlX = null;
            var connHost = string.Empty;
			var tempFilePath = filePath + Constants.TEMP_FILE_SUFFIX;

			try {
				urlX = new System.Uri(url);
				connHost = urlX.Host;

				var webReq = (System.Net.HttpWebRequest)System.Net.WebRequest.Create(url);
				if (cwr != null)
					cwr.WebReq = webReq;

				if (null != webReq)
				{
					webReq.ConnectionGroupName = connHost;
					webReq.Headers.Add("Accept-Encoding", "identity");
					webReq.Headers.Add("Accept-Charset", "identity");
					webReq.KeepAlive = true;
					webReq.Proxy = null;
					webReq.ReadWriteTimeout = 60000;
					webReq.Timeout = 60000;
					webReq.ServicePoint.ConnectionLimit = 5;

					using (WebResponse response = webReq.GetResponse ()) {
			            if (null != response) 
			            {
							var contentLength = response.ContentLength;
			                using(Stream stream = response.GetResponseStream()) 	
			                {
								if (stream.CanTimeout) stream.ReadTimeout = 20000;
								using (FileStream fileStream = File.Create(tempFilePath))
								{
									var buffer = new byte[4096];
									int bytesRead = 0;
									int totalRead = 0;
									// The last-report time starts 5 seconds back, so the first
									// chunk reports at once; after that, progress is sent at most
									// once a second. With 4096 of 8192 bytes read, the report is
									// 100 * 4096 / 8192 = 50. The 100L keeps large byte counts
									// from overflowing int.
									var lastReport = DateTime.Now.AddSeconds(-5);
									do
									{
										bytesRead = stream.Read(buffer, 0, buffer.Length);
										fileStream.Write(buffer, 0, bytesRead);
										totalRead += bytesRead;
										if (progressHandler != null && contentLength > 0)
										{
											var now = DateTime.Now;
											if (now.Subtract(lastReport).TotalSeconds >= 1)
											{
												progressHandler(postId, (int)(100L * totalRead / contentLength));
												lastReport = now;
											}
										}
									} while (bytesRead > 0);

									fileStream.Flush();
									fileStream.Close();
									// A short or over-long body discards the temp file with 409. A
									// response of unknown length (ContentLength -1) also ends
									// here.
									if (totalRead != contentLength)
									{
										File.Delete(tempFilePath);
										return (System.Net.HttpStatusCode)409;
									}
								}

								// The checksum is checked only when one is supplied. The retry
								// paths pass it on, so a retried download is checked too.
								if (!string.IsNullOrEmpty(fileChksm) && FileSyncService.GetFileChecksum(tempFilePath) != fileChksm)
								{
									File.Delete(tempFilePath);
									return (System.Net.HttpStatusCode)416;
								}

								// Any existing file is deleted first, so the move can take its
								// name.
								if (File.Exists(filePath))
									File.Delete(filePath);
								File.Move(tempFilePath, filePath);
			                }
			            }

						// A non-OK status still moved the body into place, so the file is deleted
						// here and the status is returned.
						if (((HttpWebResponse)response).StatusCode != System.Net.HttpStatusCode.OK)
							File.Delete(filePath);
						return ((HttpWebResponse)response).StatusCode;
					}
				}

			} catch (System.Net.WebException ex) {
				// The temp file is removed on every exception path. A 404 maps to 404; everything
				// else maps to 409 unless the single retry runs.
				File.Delete(tempFilePath);
                if (ex.Response != null) {
					System.Net.HttpWebResponse er = ex.Response as System.Net.HttpWebResponse;

					if (resetConnectionOnError && ((int)er.StatusCode != (int)System.Net.HttpStatusCode.NotFound &&
						(int)er.StatusCode != (int)System.Net.HttpStatusCode.Unauthorized &&
						(int)er.StatusCode != (int)System.Net.HttpStatusCode.InternalServerError &&
						(int)er.StatusCode != (int)System.Net.HttpStatusCode.Forbidden))
					{
						try
						{
							var servicePoint = System.Net.ServicePointManager.FindServicePoint(urlX);
							if (null != servicePoint)
								servicePoint.CloseConnectionGroup(connHost);
						}
						catch (Exception)
						{ }
						// The single retry keeps the checksum argument.
						return DownloadFile(url, filePath, postId, progressHandler, cwr, false, fileChksm);
					}

					if ((int)er.StatusCode == (int)System.Net.HttpStatusCode.NotFound) {
						rs = (System.Net.HttpStatusCode)404;
					}
                } else if (resetConnectionOnError) {
					try
					{
						var servicePoint = System.Net.ServicePointManager.FindServicePoint(urlX);
						if (null != servicePoint)
							servicePoint.CloseConnectionGroup(connHost);
					}
					catch (Exception)
					{ }
					return DownloadFile(url, filePath, postId, progressHandler, cwr, false, fileChksm);
				}
			} catch (Exception) {
				File.Delete(tempFilePath);
			}

			return rs;
		}

        /// <summary>
        /// Returns false without touching the unread count when the save reports 0.
        /// GetUserFriendRecord maps that to 2, so the queued row is retried.
        /// </summary>
        public static bool AddPost(Post post, InstituteDal dal)
        {
            // SaveItem returns the saved record's ID, 0 when nothing was saved. A post whose ID was
            // 0 before the save is new, and only new unread posts raise the unread count.
            var isNew = post.ID == 0;
            var result = dal.SaveItem<Post>(post);
            if (result == 0)
                return false;

            if (isNew && !post.IsRead)
                Global.IncrementUnreadMessageCount();

            return true;
        }
    }
}
