/*
 * Holds the app's settings and runtime state: registration identifiers, server and storage
 * locations, local file paths, and the progress of the post currently downloading. Most members
 * are plain fields behind properties. A few derive values: they build the storage and app URLs
 * with fallbacks when the configured value is empty, and they add a suffix to StorageId for
 * message storage. Two web-request holders are created lazily on first read and then reused.
 * Download progress goes through UpdatePostProgress to an optional callback, and
 * GetRegisteredUserInfo reads saved login values into a new RegUserInfo on each call.
 */
using System;

namespace DortaZa
{
    public class ApplicationState
    {
        private string packageName;

        private int appInternalVersion;

        private string gcmId1;

        private string gcmId2;

        private string mainActivityName;

        private int notificationIconResId;

        private string pnGeneral;

        private string pkGcmToken;

        private string pkInstallationId;

        private string instCode;

        private string cloudStorageBucket;

        /// <summary>
        /// Default API endpoint. ApiUrl exposes it read-only and no member here reassigns it, so it
        /// keeps this value for the object's lifetime.
        /// </summary>
        private string apiUrl = "http://www.notifyhub.example/prod_transact";

        private string configuredAppUrl;

        private string storageId;

        private object instDal;

        /// <summary>
        /// Callers set and clear this flag around a message sync; this class only stores it and
        /// enforces nothing.
        /// </summary>
        private bool isMsgSyncCallInProgress;

        /// <summary>
        /// These fields are protected, so derived classes can read or replace the shared request
        /// holders directly; the public properties below create them on demand.
        /// </summary>
        protected ControlledWebRequest wrSyncService;

        protected ControlledWebRequest wrFileSync;

        /// <summary>
        /// Together with BeingDownloadedState, this describes the post whose download is in
        /// progress; both hold whatever callers store.
        /// </summary>
        private string beingDownloadedPostId;

        private int beingDownloadedState;

        private OnPostDownloadProgress onPostDownloadProgress;

        private string tempStoragePath;

        private string messageFilesPath;

        private string thumbnailImagesPath;

        private int lastOpenedPostCount;

        public string PackageName
        {
            set
            {
                packageName = value;
            }
        }

        public int AppInternalVersion
        {
            get
            {
                return appInternalVersion;
            }
            set
            {
                appInternalVersion = value;
            }
        }

        public string GcmId1
        {
            get
            {
                return gcmId1;
            }
            set
            {
                gcmId1 = value;
            }
        }

        public string GcmId2
        {
            get
            {
                return gcmId2;
            }
            set
            {
                gcmId2 = value;
            }
        }

        public string MainActivityName
        {
            set
            {
                mainActivityName = value;
            }
        }

        public int NotificationIconResId
        {
            get
            {
                return notificationIconResId;
            }
            set
            {
                notificationIconResId = value;
            }
        }

        public string PNGeneral
        {
            get
            {
                return pnGeneral;
            }
            set
            {
                pnGeneral = value;
            }
        }

        public string PKGcmToken
        {
            get
            {
                return pkGcmToken;
            }
            set
            {
                pkGcmToken = value;
            }
        }

        public string PKInstallationId
        {
            set
            {
                pkInstallationId = value;
            }
        }

        /// <summary>
        /// The base implementations do nothing, so calling them on a plain ApplicationState has no
        /// effect unless a derived class overrides them.
        /// </summary>
        public virtual void InitRegisterGcmTokenToServer()
        {
        }
        public virtual void CheckAndRegisterGcmTokenToServerIfRequired()
        {
        }

        public string InstCode
        {
            get
            {
                return instCode;
            }
            set
            {
                instCode = value;
            }
        }

        public string ApiUrl
        {
            get
            {
                return apiUrl;
            }
        }

        /// <summary>
        /// Raw bucket value; callers use CloudStorageId, which substitutes a fixed bucket name when
        /// this is null or empty.
        /// </summary>
        private string CloudStorageBucket
        {
            get
            {
                return cloudStorageBucket;
            }
        }

        public string CloudStorageId
        {
            get
            {
                if (string.IsNullOrEmpty(CloudStorageBucket))
                {
                    return "evtavik-test";
                }
                return CloudStorageBucket;
            }
        }

        /// <summary>
        /// Builds the public storage base URL from CloudStorageId; for example, bucket "media"
        /// gives the storage host URL ending in "/media".
        /// </summary>
        public string StorageUrl
        {
            get
            {
                return string.Format("https://storage.googleapis.com/{0}", CloudStorageId);
            }
        }

        public string ApplicationUrl
        {
            get
            {
                return configuredAppUrl;
            }
        }

        /// <summary>
        /// Prefers the configured ApplicationUrl, and when that is null or empty derives a
        /// cloudapp.net host from InstCode. For example, InstCode "abc" gives a host whose first
        /// label is "abc", while a null InstCode leaves that label empty.
        /// </summary>
        public string AppUrl
        {
            get
            {
                string result = ApplicationUrl;
                if (string.IsNullOrEmpty(ApplicationUrl))
                {
                    result = string.Format("http://{0}.cloudapp.net", InstCode);
                }
                return result;
            }
        }

        public string StorageId
        {
            get
            {
                return storageId;
            }
            set
            {
                storageId = value;
            }
        }

        /// <summary>
        /// Appends "-msgb" to StorageId, so "abc" becomes "abc-msgb"; a null or empty StorageId
        /// yields "" rather than a bare suffix.
        /// </summary>
        public string MessageStorageId
        {
            get
            {
                if (string.IsNullOrEmpty(StorageId))
                {
                    return "";
                }
                return StorageId + "-msgb";
            }
        }

        /// <summary>
        /// Same derivation as MessageStorageId with the test inverted: a non-empty StorageId gets
        /// the "-msgb" suffix, otherwise the result is "".
        /// </summary>
        public string VolatileStorageId
        {
            get
            {
                if (!string.IsNullOrEmpty(StorageId))
                {
                    return StorageId + "-msgb";
                }
                return "";
            }
        }

        /// <summary>
        /// Stored as object, so callers must cast it back to whatever concrete data-access type
        /// they assigned.
        /// </summary>
        public object InstDal
        {
            get
            {
                return instDal;
            }
            set
            {
                instDal = value;
            }
        }

        public bool IsMsgSyncCallInProgress
        {
            get
            {
                return isMsgSyncCallInProgress;
            }
            set
            {
                isMsgSyncCallInProgress = value;
            }
        }

        /// <summary>
        /// Created on first read and then reused, so every caller of this property shares one
        /// holder; its WebReq stays null until someone assigns it.
        /// </summary>
        public ControlledWebRequest WebRequestSyncService
        {
            get
            {
                if (wrSyncService == null)
                {
                    wrSyncService = new ControlledWebRequest();
                }
                return wrSyncService;
            }
        }

        /// <summary>
        /// Follows the same lazy pattern as WebRequestSyncService but uses a separate holder, so
        /// file transfers and sync calls each keep their own request.
        /// </summary>
        public ControlledWebRequest WebRequestFileSync
        {
            get
            {
                if (wrFileSync == null)
                {
                    wrFileSync = new ControlledWebRequest();
                }
                return wrFileSync;
            }
        }

        public string BeingDownloadedPostId
        {
            get
            {
                return beingDownloadedPostId;
            }
            set
            {
                beingDownloadedPostId = value;
            }
        }

        public int BeingDownloadedState
        {
            get
            {
                return beingDownloadedState;
            }
            set
            {
                beingDownloadedState = value;
            }
        }

        public OnPostDownloadProgress OnPostDownloadProgress
        {
            get
            {
                return onPostDownloadProgress;
            }
            set
            {
                onPostDownloadProgress = value;
            }
        }

        /// <summary>
        /// Passes progress to the registered callback, if there is one, with percentageCompleted
        /// unchecked. Both try blocks swallow every exception, so a failing handler never reaches
        /// the download code that calls this.
        /// </summary>
        public void UpdatePostProgress(string postId, int percentageCompleted)
        {
            try
            {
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
            get
            {
                return tempStoragePath;
            }
            set
            {
                tempStoragePath = value;
            }
        }

        public string MessageFilesPath
        {
            get
            {
                return messageFilesPath;
            }
            set
            {
                messageFilesPath = value;
            }
        }

        public string ThumbnailImagesPath
        {
            get
            {
                return thumbnailImagesPath;
            }
            set
            {
                thumbnailImagesPath = value;
            }
        }

        public int LastOpenedPostCount
        {
            set
            {
                lastOpenedPostCount = value;
            }
        }

        /// <summary>
        /// Builds a new RegUserInfo on each call from the "Login" preference group, reading
        /// MobileNo, Key and Token with "" as the default. Nothing is cached, so later preference
        /// changes appear on the next call.
        /// </summary>
        public RegUserInfo GetRegisteredUserInfo()
        {
            RegUserInfo obj = new RegUserInfo();
            obj.MobileNo = PlatformUtils.GetStringPreference("Login", "MobileNo", "");
            obj.Key = PlatformUtils.GetStringPreference("Login", "Key", "");
            obj.Token = PlatformUtils.GetStringPreference("Login", "Token", "");
            return obj;
        }
    }
}
