using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace DortaZa
{
    /// <summary>
    /// Shared client state: push registration ids, institution code, service addresses, storage
    /// ids, local file paths and download progress. Some values are write-only from outside this
    /// class.
    /// </summary>
    public class ApplicationState
    {
        [DebuggerBrowsableAttribute(DebuggerBrowsableState.Never)]
        private string packageName;

        [DebuggerBrowsableAttribute(DebuggerBrowsableState.Never)]
        private int appInternalVersion;

        [DebuggerBrowsableAttribute(DebuggerBrowsableState.Never)]
        private string gcmId1;

        [DebuggerBrowsableAttribute(DebuggerBrowsableState.Never)]
        private string gcmId2;

        [DebuggerBrowsableAttribute(DebuggerBrowsableState.Never)]
        private string mainActivityName;

        [DebuggerBrowsableAttribute(DebuggerBrowsableState.Never)]
        private int notificationIconResId;

        [DebuggerBrowsableAttribute(DebuggerBrowsableState.Never)]
        private string pnGeneral;

        [DebuggerBrowsableAttribute(DebuggerBrowsableState.Never)]
        private string pkGcmToken;

        [DebuggerBrowsableAttribute(DebuggerBrowsableState.Never)]
        private string pkInstallationId;

        [DebuggerBrowsableAttribute(DebuggerBrowsableState.Never)]
        private string instCode;

        [DebuggerBrowsableAttribute(DebuggerBrowsableState.Never)]
        private string cloudStorageBucket;

        /// <summary>
        /// Default API address. No setter exists, so ApiUrl always returns this value.
        /// </summary>
        [DebuggerBrowsableAttribute(DebuggerBrowsableState.Never)]
        private string apiUrl = "http://www.notifyhub.example/prod_transact";

        [DebuggerBrowsableAttribute(DebuggerBrowsableState.Never)]
        private string configuredAppUrl;

        [DebuggerBrowsableAttribute(DebuggerBrowsableState.Never)]
        private string storageId;

        /// <summary>
        /// Typed as object, so callers must cast it to use it.
        /// </summary>
        [DebuggerBrowsableAttribute(DebuggerBrowsableState.Never)]
        private object instDal;

        /// <summary>
        /// A plain field with no synchronisation, so this flag alone does not stop two sync calls
        /// from running at once.
        /// </summary>
        [DebuggerBrowsableAttribute(DebuggerBrowsableState.Never)]
        private bool isMsgSyncCallInProgress;

        protected ControlledWebRequest wrSyncService;

        protected ControlledWebRequest wrFileSync;

        [DebuggerBrowsableAttribute(DebuggerBrowsableState.Never)]
        private string beingDownloadedPostId;

        [DebuggerBrowsableAttribute(DebuggerBrowsableState.Never)]
        private int beingDownloadedState;

        [DebuggerBrowsableAttribute(DebuggerBrowsableState.Never)]
        private OnPostDownloadProgress onPostDownloadProgress;

        [DebuggerBrowsableAttribute(DebuggerBrowsableState.Never)]
        private string tempStoragePath;

        [DebuggerBrowsableAttribute(DebuggerBrowsableState.Never)]
        private string messageFilesPath;

        [DebuggerBrowsableAttribute(DebuggerBrowsableState.Never)]
        private string thumbnailImagesPath;

        [DebuggerBrowsableAttribute(DebuggerBrowsableState.Never)]
        private int lastOpenedPostCount;

        public string PackageName
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                packageName = value;
            }
        }

        public int AppInternalVersion
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return appInternalVersion;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                appInternalVersion = value;
            }
        }

        public string GcmId1
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return gcmId1;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                gcmId1 = value;
            }
        }

        public string GcmId2
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return gcmId2;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                gcmId2 = value;
            }
        }

        public string MainActivityName
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                mainActivityName = value;
            }
        }

        public int NotiticationIconResId
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return notificationIconResId;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                notificationIconResId = value;
            }
        }

        public string PNGeneral
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return pnGeneral;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                pnGeneral = value;
            }
        }

        public string PKGcmToken
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return pkGcmToken;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                pkGcmToken = value;
            }
        }

        public string PKInstallationId
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                pkInstallationId = value;
            }
        }

        /// <summary>
        /// Empty here, so calling this has no effect unless a subclass overrides it.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual void InitRegisterGcmTokenToServer()
        {
        }
        /// <summary>
        /// Empty here, so calling this has no effect unless a subclass overrides it.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual void CheckAndRegisterGcmTokenToServerIfRequired()
        {
        }

        public string InstCode
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return instCode;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                instCode = value;
            }
        }

        public string ApiUrl
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return apiUrl;
            }
        }

        /// <summary>
        /// Private and with no setter, so this only ever returns the field's default value.
        /// </summary>
        private string CloudStorageBucket
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return cloudStorageBucket;
            }
        }

        public string CloudStorageId
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                // When no bucket has been configured, the id falls back to a fixed name, so this
                // getter never returns null or an empty string.
                if (string.IsNullOrEmpty(CloudStorageBucket))
                {
                    return "evtavik-test";
                }
                string result = CloudStorageBucket;
                return result;
            }
        }

        public string StorageUrl
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                // Built from CloudStorageId, so with no bucket configured it still yields a full
                // address based on the fallback id.
                return string.Format("https://storage.googleapis.com/{0}", (object)CloudStorageId);
            }
        }

        /// <summary>
        /// Returns the field with no fallback. Use AppUrl to get the derived address when this is
        /// unset.
        /// </summary>
        public string applicationUrl
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return configuredAppUrl;
            }
        }

        public string AppUrl
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                string result = applicationUrl;
                if (string.IsNullOrEmpty(applicationUrl))
                {
                    // If InstCode is also null or empty, string.Format inserts nothing and the
                    // host becomes just ".cloudapp.net".
                    result = string.Format("http://{0}.cloudapp.net", (object)InstCode);
                }
                return result;
            }
        }

        public string StorageId
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return storageId;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                storageId = value;
            }
        }

        public string MessageStorageId
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                // An empty string, not null, is returned when StorageId is unset, so callers can
                // concatenate the result without a null check.
                if (string.IsNullOrEmpty(StorageId))
                {
                    string result = "";
                    return result;
                }
                // For example, a StorageId of "s1" gives "s1-msgb".
                return StorageId + "-msgb";
            }
        }

        public string VolatileStorageId
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                // This yields exactly the same value as MessageStorageId for every StorageId,
                // including the empty string when StorageId is unset.
                if (!string.IsNullOrEmpty(StorageId))
                {
                    return StorageId + "-msgb";
                }
                string result = "";
                return result;
            }
        }

        public object InstDal
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return instDal;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                instDal = value;
            }
        }

        public bool IsMsgSyncCallInProgress
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return isMsgSyncCallInProgress;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                isMsgSyncCallInProgress = value;
            }
        }

        public ControlledWebRequest WebRequestSyncService
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                // Created on first access and then reused, so every caller shares one
                // ControlledWebRequest for sync service calls. The check is not locked, so two
                // threads reading this at the same time may each create an instance.
                if (wrSyncService == null)
                {
                    wrSyncService = new ControlledWebRequest();
                }
                ControlledWebRequest result = wrSyncService;
                return result;
            }
        }

        public ControlledWebRequest WebRequestFileSync
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                // Lazily created like WebRequestSyncService but kept as a separate instance, so
                // the file sync request is held apart from the sync service request.
                if (wrFileSync == null)
                {
                    wrFileSync = new ControlledWebRequest();
                }
                ControlledWebRequest result = wrFileSync;
                return result;
            }
        }

        public string BeingDownloadedPostId
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return beingDownloadedPostId;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                beingDownloadedPostId = value;
            }
        }

        public int BeingDownloadedState
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return beingDownloadedState;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                beingDownloadedState = value;
            }
        }

        public OnPostDownloadProgress OnPostDownloadProgress
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return onPostDownloadProgress;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                onPostDownloadProgress = value;
            }
        }

        /// <summary>
        /// Forwards download progress for a post to the registered handler, if one is set.
        /// Exceptions thrown by the handler are swallowed, so a failing listener never reaches the
        /// download code that reports progress.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void UpdatePostProgress(string postId, int percentageCompleted)
        {
            try
            {
                // The property is read twice, once for this check and once for the call, so the
                // handler can be replaced in between.
                if (OnPostDownloadProgress != null)
                {
                    try
                    {
                        OnPostDownloadProgress(postId, percentageCompleted);
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        public string TempStoragePath
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return tempStoragePath;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                tempStoragePath = value;
            }
        }

        public string MessageFilesPath
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return messageFilesPath;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                messageFilesPath = value;
            }
        }

        public string ThumbnailImagesPath
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return thumbnailImagesPath;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                thumbnailImagesPath = value;
            }
        }

        public int LastOpenedPostCount
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                lastOpenedPostCount = value;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public RegUserInfo GetRegisteredUserInfo()
        {
            // Each field falls back to an empty string when its preference is absent, so a user
            // who never logged in gets a non-null object with three empty values.
            RegUserInfo obj = new RegUserInfo();
            // All three values are read from the same "Login" preference group, under the keys
            // MobileNo, Key and Token.
            obj.MobileNo = PlatformUtils.GetStringPreference("Login", "MobileNo", "");
            obj.Key = PlatformUtils.GetStringPreference("Login", "Key", "");
            obj.Token = PlatformUtils.GetStringPreference("Login", "Token", "");
            return obj;
        }
    }
}
