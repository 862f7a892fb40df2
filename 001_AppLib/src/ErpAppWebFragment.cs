/*
 * Hosts a Cordova web view inside an Android support fragment and gives the page loaded there
 * access to native services. OnAttach stores the activity, and OnCreate builds the start address
 * from the application's app URL and HomePageName. Initialize must run after FragmentView is set:
 * it wires up the view, a themed web view client and the plugin list, which includes a bridge
 * plugin that holds this fragment. PrepareResources, ResourcePrepared and LoadUrl then drive theme
 * loading and navigation. The other public methods answer page requests (local files stored as
 * plain or AES-encrypted text, clipboard, sharing, intents, remote downloads) and reply through
 * Cordova callback contexts.
 */
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using Org.Apache.Cordova;
using Org.Apache.Cordova.Engine;
using DortaZa;
using System;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;

namespace AppLib
{
    /// <summary>
    /// The virtual hooks (InitExit, OpenLocalPhotoInViewer, logout and camera or gallery image
    /// requests) are empty here, so those requests do nothing unless a subclass overrides them.
    /// Image files opened through OpenLocalResource are shown only when a subclass supplies a
    /// viewer.
    /// </summary>
    public class ErpAppWebFragment : Android.Support.V4.App.Fragment
    {
        /// <summary>
        /// Null until Initialize runs. LoadUrl and the other members that use it throw if they are
        /// called earlier.
        /// </summary>
        private CordovaWebViewImpl mCordovaWebView;
        /// <summary>
        /// Null until Initialize looks it up in FragmentView. SetBrowserVisibility checks for null,
        /// and OnDestroy catches the failure.
        /// </summary>
        private SystemWebView mWebView;
        /// <summary>
        /// Created in Initialize. ResourcePrepared, PrepareResources and
        /// DownloadAndExtractUpdatePackage all delegate to it, so they need Initialize to have run
        /// first.
        /// </summary>
        private ThemeWeb.ThemedWebViewClient mWebViewClientEx;
        /// <summary>
        /// Exists only while OpenLocalResource downloads a file, and is reset to null as soon as
        /// the download ends.
        /// </summary>
        private StrictProgressIndicator mProgressIndicator;

        /// <summary>
        /// Passed to the themed client in Initialize, so it must be assigned before that call.
        /// </summary>
        public int PackVersion { get; set; }

        /// <summary>
        /// Read in OnCreate to build WebSource and again in Initialize, so it must be set before
        /// the fragment is created.
        /// </summary>
        public string HomePageName { get; set; }

        /// <summary>
        /// Replaced in OnCreate. For example, an app URL of "A" and a HomePageName of "home" give
        /// "A/app/index.html#home".
        /// </summary>
        public string WebSource { get; set; }

        public string ApiUrl { get; set; }

        public string InstTitle { get; set; }

        public string InstCode { get; set; }

        public string TrackingPageId { get; set; }

        public int AppInternalVersion { get; set; }

        /// <summary>
        /// Joined to VolatileStorageId by plain concatenation, with no separator added, so any
        /// slash between the two must already be part of the values.
        /// </summary>
        public string StorageUrl { get; set; }

        public string VolatileStorageId { get; set; }

        /// <summary>
        /// Folder where copies of non-image files are placed before another app opens them.
        /// </summary>
        public string TempStoragePath { get; set; }

        /// <summary>
        /// Built in the constructor so it already exists when Initialize passes it to the Cordova
        /// view's Init.
        /// </summary>
        private ErpAppWebFragmentCordovaInterface cordovaInterface = null;

        /// <summary>
        /// Assigned in OnAttach. Most UI and intent methods dereference it, so they cannot run
        /// before the fragment is attached.
        /// </summary>
        public Activity RootActivity { get; set; }

        /// <summary>
        /// Must be assigned by the caller before Initialize, which looks up the web view inside it.
        /// </summary>
        public View FragmentView { get; set; }

        public ErpAppWebFragment() : base()
        {
            this.cordovaInterface = new ErpAppWebFragmentCordovaInterface(this);
        }

        public override void OnAttach(Android.App.Activity activity)
        {
            base.OnAttach(activity);
            // The cast throws InvalidCastException if the hosting activity is not the project's
            // Activity type.
            this.RootActivity = (Activity)activity;
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // Needs RootActivity from OnAttach, which the fragment lifecycle calls before
            // OnCreate, and needs the application object to be DortaZa.Application. A HomePageName
            // assigned after this point has no effect on WebSource.
            this.WebSource = String.Format("{0}/app/index.html#{1}", ((DortaZa.Application)this.RootActivity.Application).MainAppState.AppUrl, this.HomePageName);
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
            try
            {
                // The exception is swallowed, which covers the case where Initialize never ran and
                // mWebView is still null.
                this.mWebView.CordovaWebView.HandleDestroy();
            }
            catch (Exception) { }
        }

        public override View OnCreateView(Android.Views.LayoutInflater inflater, Android.Views.ViewGroup container, Android.OS.Bundle savedInstanceState)
        {
            // The base implementation returns null. The hosted view therefore comes from
            // FragmentView, not from this method.
            return base.OnCreateView(inflater, container, savedInstanceState);
        }

        public virtual void InitExit()
        {
        }

        /// <summary>
        /// The order of steps matters: the plugin list must be complete and the client attached
        /// before Init receives the list and preferences. The view stays hidden until a caller
        /// reveals it with SetBrowserVisibility.
        /// </summary>
        public void Initialize(View view, int resId, OnHomePageLoaded delOnContentLoaded)
        {
            ConfigXmlParser parser = new ConfigXmlParser();
            parser.Parse(Android.App.Application.Context);
            // Adds a plugin registered under the name "STBridge" alongside those read from the
            // config. The plugin receives this fragment, which is how the page's calls reach the
            // public methods below.
            parser.PluginEntries.Add(new PluginEntry("STBridge", new ErpFragmentPG(this)));
            this.mWebView = (SystemWebView)this.FragmentView.FindViewById(resId);
            // Hidden so the page stays out of sight while the theme and content load.
            this.mWebView.Visibility = Android.Views.ViewStates.Invisible;
            SystemWebViewEngine sysWebViewEngine = new SystemWebViewEngine(this.mWebView);
            this.mCordovaWebView = new CordovaWebViewImpl(sysWebViewEngine);
            // delOnContentLoaded is handed to the client together with the version and home page
            // name. This method does not call it.
            this.mWebViewClientEx = new ThemeWeb.ThemedWebViewClient(this, sysWebViewEngine, this.PackVersion, this.HomePageName, delOnContentLoaded);
            // Attached before Init so the themed client is already on the view when the engine is
            // initialised.
            this.mWebView.SetWebViewClient(this.mWebViewClientEx);
            this.mCordovaWebView.Init(this.cordovaInterface, parser.PluginEntries, parser.Preferences);
            this.mCordovaWebView.ClearCache();
        }

        /// <summary>
        /// Reads the client's theme flag. It throws if Initialize has not run yet.
        /// </summary>
        public bool ResourcePrepared => this.mWebViewClientEx.IsThemeLoaded;

        public void PrepareResources()
        {
            this.mWebViewClientEx.LoadTheme();
        }

        public void LoadUrl()
        {
            // Navigates to the address built in OnCreate. Call it only after Initialize.
            this.mCordovaWebView.LoadUrl(this.WebSource);
        }

        public void SetBrowserVisibility(ViewStates state)
        {
            if (this.mWebView != null)
            {
                try
                {
                    // Visibility changes that fail are ignored, so a caller gets no sign that the
                    // view was not updated.
                    this.mWebView.Visibility = state;
                }
                catch (Exception) { }
            }
        }

        public async Task<string> DownloadAndExtractUpdatePackage(string serverEndPoint, string themeCssEndPoint, FileTransferProgressIndicator progressHandler)
        {
            // Passes the two endpoints and the progress handler to the themed client and returns
            // the string it produces.
            return await this.mWebViewClientEx.DownloadThemeAsync(serverEndPoint, themeCssEndPoint, progressHandler);
        }

        /// <summary>
        /// Files are cached at app data/LocalResources/container/resFileName and downloaded only
        /// when missing. jpg, jpeg and png files go to the viewer hook; any other extension is
        /// copied to a temporary path and opened in another app. Because the method is async void,
        /// callers cannot await it or catch its exceptions.
        /// </summary>
        public async void OpenLocalResource(string container, string resFileName, string extension, string shareTitle = "", string title1 = "", string title2 = "", string title3 = "", string title4 = "", string title5 = "")
        {
            bool errorDisplayed = false;
            // A null or empty extension ends the method with no message.
            if (string.IsNullOrEmpty(extension))
            {
                return;
            }
            // Normalised so that, for example, " JPG" matches "jpg" below.
            extension = extension.Trim().ToLower();
            // An extension made only of spaces is empty after trimming, so nothing happens.
            if (!string.IsNullOrEmpty(extension)) {
                string localFilePath = System.IO.Path.Combine(PlatformUtils.GetAppDataDirectoryPath(), "LocalResources");
                if (!System.IO.Directory.Exists(localFilePath))
                {
                    System.IO.Directory.CreateDirectory(localFilePath);
                }
                localFilePath = System.IO.Path.Combine(localFilePath, container);
                if (!System.IO.Directory.Exists(localFilePath))
                {
                    System.IO.Directory.CreateDirectory(localFilePath);
                }
                localFilePath = System.IO.Path.Combine(localFilePath, resFileName);
                errorDisplayed = false;
                // A file that already exists is reused without contacting the server.
                if (!System.IO.File.Exists(localFilePath))
                {
                    this.mProgressIndicator = new StrictProgressIndicator(this.RootActivity);
                    this.mProgressIndicator.Show("Downloading ...");
                    // The download runs on a worker thread, which is why the toast below is sent
                    // back to the UI thread with RunOnUiThread.
                    await Task.Run(() => {
                        try
                        {
                            WebClient wc = new WebClient();
                            // For example, StorageUrl "S/", VolatileStorageId "v1" and resFileName
                            // "a.pdf" give "S/v1/StorageData/ERP_Users/a.pdf".
                            string remoteFilePath = this.StorageUrl
                                                    + this.VolatileStorageId
                                                    + "/StorageData/ERP_Users/"
                                                    + resFileName;
                            wc.DownloadFile(new System.Uri(remoteFilePath), localFilePath);
                        }
                        catch (Exception ex)
                        {
                            // Set so the "doesn't exist" toast further down is not shown as a
                            // second message.
                            errorDisplayed = true;
                            this.RootActivity.RunOnUiThread(() => {
                                this.RootActivity.ShowToast("Sorry! Cannot download file. Check your internet connection first.", ToastLength.Short, GravityFlags.Center);
                            });
                        }
                    });
                    // Runs after the await whether or not the download succeeded, so the indicator
                    // is always dismissed.
                    if (this.mProgressIndicator != null)
                    {
                        this.mProgressIndicator.Cancel();
                    }
                    this.mProgressIndicator = null;
                }

                // Checked again because a failed download leaves the branch above without a file.
                if (System.IO.File.Exists(localFilePath))
                {
                    if (extension == "jpg" || extension == "jpeg")
                    {
                        // Passes the container and name, not the full path, so an override must
                        // rebuild the path itself.
                        this.OpenLocalPhotoInViewer(container, resFileName, extension, shareTitle, title1, title2, title3, title4, title5);
                    }
                    else if (extension == "png")
                    {
                        this.OpenLocalPhotoInViewer(container, resFileName, extension, shareTitle, title1, title2, title3, title4, title5);
                    }
                    else {
                        // The target file is named from the current date in yyyyMMMdd form plus
                        // the extension, so two files with the same extension opened on the same
                        // day share one target name.
                        string localFilePath2 = System.IO.Path.Combine(this.TempStoragePath, (System.DateTime.Now.ToString("yyyyMMMdd") + "." + extension));
                        PlatformUtils.OpenFileInOtherApp(this.RootActivity, localFilePath, localFilePath2, extension);
                    }
                }
                else
                {
                    // The "file doesn't exist" toast is shown only when the download did not
                    // already report a failure.
                    if (!errorDisplayed)
                    {
                        this.RootActivity.ShowToast("File doesn't exist on the storage server. Please contact Technical Support.", ToastLength.Short, GravityFlags.Center);
                    }
                }
            }
        }

        public virtual void OpenLocalPhotoInViewer(string container, string resFileName, string extension, string shareTitle, string title1, string title2, string title3, string title4, string title5)
        {
        }

        public virtual void OnLogoutInitiated() { }
        /// <summary>
        /// No-op defaults. The callback context is passed on so an override can reply to the page.
        /// </summary>
        public virtual void OnCaptureCameraImage(int imgWidth, int imgHeight, CallbackContext cb) { }
        public virtual void OnGetExistingImage(int imgWidth, int imgHeight, CallbackContext cb) { }

        /// <summary>
        /// Hashes the password with SHA-256 into 32 bytes, which EncryptBytes uses as the
        /// key-derivation password, and returns the ciphertext in Base64. An empty input still
        /// encrypts to one padded 16-byte block, which is 24 Base64 characters. An empty result
        /// therefore means the method failed.
        /// </summary>
        public string EncryptData(string data)
        {
            try
            {
                byte[] passwordBytes = System.Text.Encoding.UTF8.GetBytes(this.GetCryptoPassword());
                SHA256 sha256 = SHA256.Create();
                passwordBytes = sha256.ComputeHash(passwordBytes);

                byte[] bytesToBeEncrypted = Encoding.UTF8.GetBytes(data);

                byte[] bytesEncrypted = this.EncryptBytes(bytesToBeEncrypted, passwordBytes);

                string result = Convert.ToBase64String(bytesEncrypted);

                return result;
            }
            catch (Exception ex)
            {
                return "";
            }
        }

        /// <summary>
        /// Reverses EncryptData. Invalid Base64 throws inside the try. A null from DecryptBytes
        /// makes GetString throw. Both cases return "".
        /// </summary>
        public string DecryptData(string data)
        {
            try
            {
                byte[] bytesToBeDecrypted = Convert.FromBase64String(data);
                byte[] passwordBytes = System.Text.Encoding.UTF8.GetBytes(this.GetCryptoPassword());
                SHA256 sha256 = SHA256.Create();
                passwordBytes = sha256.ComputeHash(passwordBytes);

                byte[] bytesDecrypted = this.DecryptBytes(bytesToBeDecrypted, passwordBytes);

                string result = Encoding.UTF8.GetString(bytesDecrypted);

                return result;
            }
            catch (Exception ex)
            {
                return "";
            }
        }

        /// <summary>
        /// Writes content encrypted as raw bytes, not Base64, to LocalResources/container/dataName,
        /// creating folders as needed. On failure it reports cb.Error and sets cb to null, so the
        /// success branch is skipped and the page gets exactly one reply.
        /// </summary>
        public void SetLocalData(string container, string dataName, string content, CallbackContext cb = null)
        {
            try
            {
                string localFilePath = System.IO.Path.Combine(FileUtils.GetAppDataDirectoryPath(), "LocalResources");
                if (!System.IO.Directory.Exists(localFilePath))
                {
                    System.IO.Directory.CreateDirectory(localFilePath);
                }
                localFilePath = System.IO.Path.Combine(localFilePath, container);
                if (!System.IO.Directory.Exists(localFilePath))
                {
                    System.IO.Directory.CreateDirectory(localFilePath);
                }
                localFilePath = System.IO.Path.Combine(localFilePath, dataName);
                byte[] passwordBytes = System.Text.Encoding.UTF8.GetBytes(this.GetCryptoPassword());
                SHA256 sha256 = SHA256.Create();
                passwordBytes = sha256.ComputeHash(passwordBytes);
                // Uses the same password hashing and byte format that GetLocalData expects when it
                // decrypts.
                byte[] eEncrypted = this.EncryptBytes(Encoding.UTF8.GetBytes(content), passwordBytes);
                File.WriteAllBytes(localFilePath, eEncrypted);
            }
            catch (Exception ex) { cb?.Error(ex.Message); cb = null; }

            if (cb != null)
            {
                try
                {
                    PluginResult pluginResult = new PluginResult(PluginResult.Status.Ok, "");
                    pluginResult.KeepCallback = false;
                    cb.SendPluginResult(pluginResult);
                    cb = null;
                }
                catch (Exception ex) { }
            }
        }

        /// <summary>
        /// Same folder layout and single-reply rule as SetLocalData, but the content is stored as
        /// plain UTF-8 text.
        /// </summary>
        public void SetLocalResource(string container, string dataName, string content, CallbackContext cb = null)
        {
            try
            {
                string localFilePath = System.IO.Path.Combine(FileUtils.GetAppDataDirectoryPath(), "LocalResources");
                if (!System.IO.Directory.Exists(localFilePath))
                {
                    System.IO.Directory.CreateDirectory(localFilePath);
                }
                localFilePath = System.IO.Path.Combine(localFilePath, container);
                if (!System.IO.Directory.Exists(localFilePath))
                {
                    System.IO.Directory.CreateDirectory(localFilePath);
                }
                localFilePath = System.IO.Path.Combine(localFilePath, dataName);
                File.WriteAllText(localFilePath, content, Encoding.UTF8);
            }
            catch (Exception ex) { cb?.Error(ex.Message); cb = null; }

            if (cb != null)
            {
                try
                {
                    PluginResult pluginResult = new PluginResult(PluginResult.Status.Ok, "");
                    pluginResult.KeepCallback = false;
                    cb.SendPluginResult(pluginResult);
                    cb = null;
                }
                catch (Exception ex) { }
            }
        }

        /// <summary>
        /// Replies Ok with the decrypted text, or with "" when no file exists in either location.
        /// Any exception goes to cb.Error instead.
        /// </summary>
        public void GetLocalData(string container, string dataName, CallbackContext cb)
        {
            string result = "";

            try
            {
                string localPath1 = System.IO.Path.Combine(FileUtils.GetAppDataDirectoryPath(), "LocalResources", container, dataName);

                if (System.IO.File.Exists(localPath1))
                {
                    byte[] bytesToBeDecrypted = System.IO.File.ReadAllBytes(localPath1);
                    byte[] bytesDecrypted = null;
                    byte[] passwordBytes = System.Text.Encoding.UTF8.GetBytes(this.GetCryptoPassword());
                    SHA256 sha256 = SHA256.Create();
                    passwordBytes = sha256.ComputeHash(passwordBytes);
                    // With a wrong key or corrupt file, DecryptBytes returns null, GetString then
                    // throws, and the page receives an error.
                    bytesDecrypted = this.DecryptBytes(bytesToBeDecrypted, passwordBytes);
                    result = Encoding.UTF8.GetString(bytesDecrypted);
                }
                else
                {
                    // Falls back to a plain-text file stored directly under LocalResources with no
                    // container folder. If found, it is encrypted into the container path and the
                    // old file is deleted, so later reads take the first branch.
                    string localPath2 = System.IO.Path.Combine(FileUtils.GetAppDataDirectoryPath(), "LocalResources", dataName);
                    if (System.IO.File.Exists(localPath2))
                    {
                        result = System.IO.File.ReadAllText(localPath2, Encoding.UTF8);
                        byte[] passwordBytes = System.Text.Encoding.UTF8.GetBytes(this.GetCryptoPassword());
                        passwordBytes = SHA256.Create().ComputeHash(passwordBytes);
                        byte[] eEncrypted = this.EncryptBytes(Encoding.UTF8.GetBytes(result), passwordBytes);
                        System.IO.File.WriteAllBytes(localPath1, eEncrypted);
                        System.IO.File.Delete(localPath2);
                    }
                }
            }
            catch (Exception ex) { cb?.Error(ex.Message); cb = null; }

            if (cb != null)
            {
                try
                {
                    PluginResult pluginResult = new PluginResult(PluginResult.Status.Ok, result);
                    pluginResult.KeepCallback = false;
                    cb.SendPluginResult(pluginResult);
                    cb = null;
                }
                catch (Exception ex) { }
            }
        }

        /// <summary>
        /// Plain-text counterpart of GetLocalData. It migrates a file found directly under
        /// LocalResources into the container folder unchanged, then deletes the old one.
        /// </summary>
        public void GetLocalResource(string container, string dataName, CallbackContext cb)
        {
            string result = "";

            try
            {
                string localPath1 = System.IO.Path.Combine(FileUtils.GetAppDataDirectoryPath(), "LocalResources", container, dataName);

                if (System.IO.File.Exists(localPath1))
                {
                    result = System.IO.File.ReadAllText(localPath1, Encoding.UTF8);
                }
                else
                {
                    string localPath2 = System.IO.Path.Combine(FileUtils.GetAppDataDirectoryPath(), "LocalResources", dataName);
                    if (System.IO.File.Exists(localPath2))
                    {
                        result = System.IO.File.ReadAllText(localPath2, Encoding.UTF8);
                        System.IO.File.WriteAllText(localPath1, result, Encoding.UTF8);
                        System.IO.File.Delete(localPath2);
                    }
                }
            }
            catch (Exception ex) { cb?.Error(ex.Message); cb = null; }

            if (cb != null)
            {
                try
                {
                    PluginResult pluginResult = new PluginResult(PluginResult.Status.Ok, result);
                    pluginResult.KeepCallback = false;
                    cb.SendPluginResult(pluginResult);
                    cb = null;
                }
                catch (Exception ex) { }
            }
        }

        /// <summary>
        /// Failures such as a malformed address or no app able to handle the view intent are
        /// swallowed without any message.
        /// </summary>
        public void OpenExternalUrl(string url)
        {
            try
            {
                this.StartActivity(new Intent(Intent.ActionView, Android.Net.Uri.Parse(url)));
            }
            catch (Exception ex) { }
        }

        public void OpenExternalB64EncodedUrl(string base64Url)
        {
            string url = "";

            try
            {
                // The input must be Base64 of UTF-8 text. Invalid input leaves url empty, and
                // nothing is opened.
                url = Encoding.UTF8.GetString(Convert.FromBase64String(base64Url));
            }
            catch (Exception ex) { }

            if (!string.IsNullOrEmpty(url))
            {
                this.OpenExternalUrl(url);
            }
        }

        /// <summary>
        /// The decoded address goes to the activity's document viewer as the "url" extra. Unlike
        /// OpenExternalUrl, a failure in StartActivity here is not caught.
        /// </summary>
        public void OpenUrlInDocViewer(string base64Url)
        {
            string url = "";

            try
            {
                url = Encoding.UTF8.GetString(Convert.FromBase64String(base64Url));
            }
            catch (Exception ex) { }

            if (!string.IsNullOrEmpty(url))
            {
                Intent intent = this.RootActivity.GetDocViewerIntent();
                intent.PutExtra("url", url);
                this.StartActivity(intent);
            }
        }

        public void ShareText(string base64Text)
        {
            string textData = "";

            try
            {
                // Text that is not valid Base64, or that decodes to nothing, shares nothing.
                textData = System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(base64Text));
            }
            catch (Exception ex) { }

            if (!string.IsNullOrEmpty(textData))
            {
                // A plain-text send intent, so the system chooses the app that receives the text.
                Intent shareIntent = new Intent();
                shareIntent.SetAction(Intent.ActionSend);
                shareIntent.PutExtra(Intent.ExtraText, textData);
                shareIntent.SetType("text/plain");
                this.StartActivity(shareIntent);
            }
        }

        public void InitTextMessage(string base64Text)
        {
            Intent intent = this.RootActivity.GetTextMessageIntent();
            // Unlike ShareText, the Base64 text is passed on undecoded under "text". The V2
            // variant and the gallery and file pairs below differ only in the intent and in
            // whether a "text" or "token" extra is set.
            intent.PutExtra("text", base64Text);
            this.StartActivity(intent);
        }

        public void InitTextMessageV2(string serverMsgToken)
        {
            Intent intent = this.RootActivity.GetTextMessageIntent();
            intent.PutExtra("token", serverMsgToken);
            this.StartActivity(intent);
        }

        public void InitMessageUsingGallery(string base64Text)
        {
            Intent intent = this.RootActivity.GetGalleryPhotoMessageIntent();
            intent.PutExtra("text", base64Text);
            this.StartActivity(intent);
        }

        public void InitMessageUsingGalleryV2(string serverMsgToken)
        {
            Intent intent = this.RootActivity.GetGalleryPhotoMessageIntent();
            intent.PutExtra("token", serverMsgToken);
            this.StartActivity(intent);
        }

        public void InitMessageUsingFile(string base64Text)
        {
            Intent intent = this.RootActivity.GetFileMessageIntent();
            intent.PutExtra("text", base64Text);
            this.StartActivity(intent);
        }

        public void InitMessageUsingFileV2(string serverMsgToken)
        {
            Intent intent = this.RootActivity.GetFileMessageIntent();
            intent.PutExtra("token", serverMsgToken);
            this.StartActivity(intent);
        }

        /// <summary>
        /// Replies Ok to the page even when the copy fails, since the exception is swallowed first.
        /// </summary>
        public void SetClipboardText(string text, CallbackContext cb = null)
        {
            try
            {
                ((ClipboardManager)this.RootActivity.GetSystemService(Context.ClipboardService)).Text = text;
                Android.Widget.Toast.MakeText(this.RootActivity, "Text is copied to the clipboard", Android.Widget.ToastLength.Short).Show();
            }
            catch (Exception ex) { }

            if (cb != null)
            {
                try
                {
                    PluginResult pluginResult = new PluginResult(PluginResult.Status.Ok, "");
                    pluginResult.KeepCallback = false;
                    cb.SendPluginResult(pluginResult);
                    cb = null;
                }
                catch (Exception ex) { }
            }
        }

        /// <summary>
        /// Replies Ok with "" when the clipboard cannot be read.
        /// </summary>
        public void GetClipboardText(CallbackContext cb)
        {
            string data = "";

            try
            {
                data = ((ClipboardManager)this.RootActivity.GetSystemService(Context.ClipboardService)).Text;
            }
            catch (Exception ex) { }

            if (cb != null)
            {
                try
                {
                    PluginResult pluginResult = new PluginResult(PluginResult.Status.Ok, data);
                    pluginResult.KeepCallback = false;
                    cb.SendPluginResult(pluginResult);
                    cb = null;
                }
                catch (Exception ex) { }
            }
        }

        /// <summary>
        /// Deletes LocalResources with everything under it and recreates it empty, on a worker
        /// thread. The toasts run after the await. If the folder is missing, nothing is deleted and
        /// the success toast still shows. The page always receives an empty JSON array.
        /// </summary>
        public async void InitDeleteCache(CallbackContext cb = null)
        {
            bool warningEncountered = false;

            try
            {
                string dirPath = Path.Combine(FileUtils.GetAppDataDirectoryPath(), "LocalResources");

                if (Directory.Exists(dirPath))
                {
                    await Task.Run(() => {
                        Directory.Delete(dirPath, true);
                        Directory.CreateDirectory(dirPath);
                    });
                }
            }
            catch (Exception ex)
            {
                warningEncountered = true;
            }

            if (warningEncountered)
            {
                Toast.MakeText(this.RootActivity, "Assigned local cache of data and resources to made empty but, encountered a warning.", ToastLength.Long).Show();
            }
            else
            {
                Toast.MakeText(this.RootActivity, "Local cache of data and resources to made empty.", ToastLength.Short).Show();
            }

            if (cb != null)
            {
                try
                {
                    PluginResult pluginResult = new PluginResult(PluginResult.Status.Ok, new Org.Json.JSONArray());
                    pluginResult.KeepCallback = false;
                    cb.SendPluginResult(pluginResult);
                    cb = null;
                }
                catch (Exception ex) { }
            }
        }

        public void OpenAppInPlayStore()
        {
            PlatformUtils.OpenAppInPlayStore(this.RootActivity);
        }

        /// <summary>
        /// Reads the whole asset into memory and returns null if it cannot be opened or read.
        /// </summary>
        public byte[] GetLocalAssetFile(string assetFilePath)
        {
            try
            {
                using (Stream stream = this.RootActivity.Assets.Open(assetFilePath))
                using (MemoryStream contents = new MemoryStream())
                {
                    stream.CopyTo(contents);
                    return contents.ToArray();
                }
            }
            catch (Exception ex)
            {
                return null;
            }
        }

        #region PRIVATE HELPERS

        /// <summary>
        /// Both encryption and decryption hash this value, so changing it makes files written by
        /// SetLocalData unreadable through GetLocalData.
        /// </summary>
        private string GetCryptoPassword()
        {
            return "<CRYPTO_PASSWORD_PLACEHOLDER>";
        }

        /// <summary>
        /// Builds the 8-byte salt through a chain of setters, each writing one index and calling
        /// the next. Rfc2898DeriveBytes rejects salts shorter than 8 bytes, and the salt must not
        /// change between runs or stored data will no longer decrypt.
        /// </summary>
        private byte[] GetSalt()
        {
            byte[] salt = new byte[8];
            SetSaltByte0(ref salt);

            return salt;
        }

        private void SetSaltByte0(ref byte[] salt)
        {
            salt[0] = byte.Parse("0");
            SetSaltByte1(ref salt);
        }

        private void SetSaltByte1(ref byte[] salt)
        {
            salt[1] = byte.Parse("0");
            SetSaltByte2(ref salt);
        }

        private void SetSaltByte2(ref byte[] salt)
        {
            salt[2] = byte.Parse("0");
            SetSaltByte3(ref salt);
        }

        private void SetSaltByte3(ref byte[] salt)
        {
            salt[3] = byte.Parse("0");
            SetSaltByte4(ref salt);
        }

        private void SetSaltByte4(ref byte[] salt)
        {
            salt[4] = byte.Parse("0");
            SetSaltByte5(ref salt);
        }

        private void SetSaltByte5(ref byte[] salt)
        {
            salt[5] = byte.Parse("0");
            SetSaltByte6(ref salt);
        }

        private void SetSaltByte6(ref byte[] salt)
        {
            salt[6] = byte.Parse("0");
            SetSaltByte7(ref salt);
        }

        private void SetSaltByte7(ref byte[] salt)
        {
            salt[7] = byte.Parse("0");
        }

        /// <summary>
        /// PBKDF2 with 1000 iterations turns the SHA-256 digest and the salt into key material. The
        /// first 256/8 = 32 bytes become the key and the next 128/8 = 16 bytes the IV. Because the
        /// derivation is deterministic, DecryptBytes can rebuild the same key and IV from the same
        /// inputs.
        /// </summary>
        private byte[] EncryptBytes(byte[] bytesToBeEncrypted, byte[] password)
        {
            byte[] encryptedBytes = null;
            byte[] salt = this.GetSalt();

            using (MemoryStream ms = new MemoryStream())
            {
                using (RijndaelManaged AES = new RijndaelManaged()) {
                    AES.KeySize = 256;
                    AES.BlockSize = 128;

                    var key = new Rfc2898DeriveBytes(password, salt, 1000);
                    AES.Key = key.GetBytes(AES.KeySize / 8);
                    AES.IV = key.GetBytes(AES.BlockSize / 8);

                    AES.Mode = CipherMode.CBC;

                    using (var cs = new CryptoStream(ms, AES.CreateEncryptor(), CryptoStreamMode.Write))
                    {
                        cs.Write(bytesToBeEncrypted, 0, bytesToBeEncrypted.Length);
                        // Closing writes the final padded block. Reading ms before this point
                        // would lose the last block. MemoryStream.ToArray still works after the
                        // stream is closed.
                        cs.Close();
                    }
                    encryptedBytes = ms.ToArray();
                }
            }

            return encryptedBytes;
        }

        /// <summary>
        /// Mirrors EncryptBytes by decrypting through a CryptoStream in write mode. A wrong key or
        /// damaged input throws when the stream closes, and the catch then returns null rather than
        /// rethrowing.
        /// </summary>
        private byte[] DecryptBytes(byte[] bytesToBeDecrypted, byte[] password)
        {
            byte[] decryptedBytes = null;
            byte[] salt = this.GetSalt();

            try
            {
                using (MemoryStream ms = new MemoryStream())
                {
                    using (RijndaelManaged AES = new RijndaelManaged()) {
                        AES.KeySize = 256;
                        AES.BlockSize = 128;

                        var key = new Rfc2898DeriveBytes(password, salt, 1000);
                        AES.Key = key.GetBytes(AES.KeySize / 8);
                        AES.IV = key.GetBytes(AES.BlockSize / 8);
                        AES.Mode = CipherMode.CBC;

                        using (var cs = new CryptoStream(ms, AES.CreateDecryptor(), CryptoStreamMode.Write))
                        {
                            cs.Write(bytesToBeDecrypted, 0, bytesToBeDecrypted.Length);
                            cs.Close();
                        }
                        decryptedBytes = ms.ToArray();
                    }
                }
            }
            catch (Exception ex) { }

            return decryptedBytes;
        }

        #endregion
    }
}
