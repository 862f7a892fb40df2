using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

using Android;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Newtonsoft.Json;
using Plugin.FilePicker;
using Plugin.FilePicker.Abstractions;

using DortaZa;

namespace AppLib
{
    /// <summary>
    /// Drives one pick-and-post flow: check the gallery read permission, open a chooser for an
    /// image, copy and compress it into temp storage with a thumbnail, ask the user to confirm,
    /// then upload it and send it as a message.
    /// </summary>
    public class GalleryPhotoMessageBase : DortaZa.Activity
    {
        /// <summary>
        /// Cleared just before the chooser starts and set again only by OnResume, so after image
        /// processing it tells whether the screen came back to the foreground; the confirmation
        /// dialog is shown only when it is true.
        /// </summary>
        bool _IsOnResumeCompleted = false;
        public bool IsOnResumeCompleted
        {
            get { return this._IsOnResumeCompleted; }
            set { this._IsOnResumeCompleted = value; }
        }

        /// <summary>
        /// Copied from the application state in Init; picked images and their thumbnails are
        /// written here, so Init must run before a pick result is handled.
        /// </summary>
        string _TempStoragePath;
        public string TempStoragePath
        {
            get { return this._TempStoragePath; }
            set { this._TempStoragePath = value; }
        }

        /// <summary>
        /// Layout resource inflated as the confirmation dialog's content; it stays 0 until set, so
        /// it has to be assigned before an image is processed.
        /// </summary>
        int _ImagePostPromptResId = 0;
        public int ImagePostPromptResId
        {
            get { return this._ImagePostPromptResId; }
            set { this._ImagePostPromptResId = value; }
        }

        /// <summary>
        /// Id of the ImageView inside that layout which receives the thumbnail bitmap.
        /// </summary>
        int _ImgPromptResId = 0;
        public int ImgPromptResId
        {
            get { return this._ImgPromptResId; }
            set { this._ImgPromptResId = value; }
        }

        /// <summary>
        /// The optional "token" extra holds an encrypted JSON ServerMsgToken. A token is kept only
        /// when both InstCode and InstKey are non-empty. A missing extra leaves _MsgToken null and
        /// the flow continues; a decrypt or parse failure shows a toast and finishes.
        /// </summary>
        protected override void OnCreate(Bundle savedInstanceState)
        {
            bool IsOK;
            string token;
            ServerMsgToken msgToken;
            do
            {
                base.OnCreate(savedInstanceState);
                token = this.Intent.GetStringExtra("token");
            } while (false);
            do
            {
                // Without a token the screen keeps going with _MsgToken null, so messages are
                // later sent with empty institution fields and group 0.
                if (String.IsNullOrEmpty(token))
                    break;
                
                IsOK = true;
                try
                {
                    msgToken = JsonConvert.DeserializeObject<ServerMsgToken>(Utils.DecryptSessionString(token));
                    // A token lacking either field is dropped silently rather than treated as an
                    // error; only an exception from decrypting or parsing marks the input as bad.
                    if (!String.IsNullOrEmpty(msgToken.InstCode) && !String.IsNullOrEmpty(msgToken.InstKey))
                        this._MsgToken = msgToken;
                }
                catch (Exception) { IsOK = false; }

                if (!IsOK)
                {
                    ShowToast(ttkhap6fItlCkmOJ4w.EXokVoh79jkm8LCy3A.xXnHeYExGd(2464), ToastLength.Short, GravityFlags.Bottom);
                    Finish();
                }
            } while (false);
        }

        /// <summary>
        /// Kept so OnDestroy can dismiss an open prompt; both button handlers reset it to null.
        /// </summary>
        DortaZa.SimpleAlertDialog _PromptDialog;
        /// <summary>
        /// Null unless OnCreate accepted a token; read when the prompt text and the outgoing
        /// message header are built.
        /// </summary>
        ServerMsgToken _MsgToken;

        /// <summary>
        /// Reads the temp storage path first and only then starts the permission check, which can
        /// launch the chooser straight away, so the path is set before any pick result arrives.
        /// </summary>
        public void Init()
        {
            do
            {
                DortaZa.Application app = (DortaZa.Application)this.Application;
                this.TempStoragePath = app.MainAppState.TempStoragePath;
                CheckReadGalleryDataPermission();
            } while (false);
        }

        protected override void OnResume()
        {
            base.OnResume();
            this.IsOnResumeCompleted = true;
        }

        protected override void OnDestroy()
        {
            do
            {
                base.OnDestroy();
                // The dialog is dismissed when the screen is destroyed so it does not outlive the
                // activity's window. Both buttons clear the reference, so a dialog already
                // answered is not dismissed again.
                if (this._PromptDialog == null)
                    break;
                
                this._PromptDialog.Dismiss();
            } while (false);
        }

        /// <summary>
        /// Reports the outcome through OnReadGalleryDataPermission as a status code: 0 when the
        /// device is below API level 23 and no runtime request is made, 1 when the permission is
        /// already granted, and later 2 or 3 from OnRequestPermissionsResult.
        /// </summary>
        public void CheckReadGalleryDataPermission()
        {
            do
            {
                if ((int)global::Android.OS.Build.VERSION.SdkInt < 23)
                    break;
                
                if (CheckSelfPermission(ttkhap6fItlCkmOJ4w.EXokVoh79jkm8LCy3A.xXnHeYExGd(2524))
                        == Android.Content.PM.Permission.Granted)
                    OnReadGalleryDataPermission(1);
                else
                    RequestPermissions(new string[] { ttkhap6fItlCkmOJ4w.EXokVoh79jkm8LCy3A.xXnHeYExGd(2524) }, 1);
                
                // Returning here skips the status 0 call below, which is reached only through the
                // break taken on old API levels.
                return;
            } while (false);
            OnReadGalleryDataPermission(0);
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
            do
            {
                // Only request code 1 is handled; results for any other code are ignored.
                if (requestCode != 1)
                    break;
                
                // An interrupted request delivers empty results, which count as denied.
                if (grantResults.Length == 0 || grantResults[0] != Permission.Granted)
                {
                    Toast.MakeText(this.Application, ttkhap6fItlCkmOJ4w.EXokVoh79jkm8LCy3A.xXnHeYExGd(2650), ToastLength.Short).Show();
                    OnReadGalleryDataPermission(3);
                    return;
                }
                
                Toast.MakeText(this.Application, ttkhap6fItlCkmOJ4w.EXokVoh79jkm8LCy3A.xXnHeYExGd(2608), ToastLength.Short).Show();
                OnReadGalleryDataPermission(2);
                return;
            } while (false);
        }

        /// <summary>
        /// Status 0, 1 and 2 all mean reading is allowed and open the chooser; any other value,
        /// such as 3 for a denial, finishes the screen.
        /// </summary>
        public void OnReadGalleryDataPermission(int status)
        {
            do
            {
                switch (status)
                {
                    case 0:
                    case 1:
                    case 2:
                        {
                            // Cleared so the flag turns true again only once OnResume runs after
                            // the chooser returns.
                            IsOnResumeCompleted = false;
                            Intent intent = new Intent();
                            intent.SetType(ttkhap6fItlCkmOJ4w.EXokVoh79jkm8LCy3A.xXnHeYExGd(2706));
                            intent.SetAction(ttkhap6fItlCkmOJ4w.EXokVoh79jkm8LCy3A.xXnHeYExGd(2724));
                            // Request code 2 is the one OnActivityResult accepts; the chooser
                            // wraps the pick intent so the user selects the app to browse with.
                            StartActivityForResult(Intent.CreateChooser(intent, ttkhap6fItlCkmOJ4w.EXokVoh79jkm8LCy3A.xXnHeYExGd(2794)), 2);
                        }
                        break;
                    default:
                        Finish();
                        break;
                }
            } while (false);
        }

        /// <summary>
        /// Declared async void, so the awaits below hand control back to Android while the image is
        /// processed; the screen finishes at the end unless the confirmation dialog was shown, and
        /// then its buttons decide what happens next.
        /// </summary>
        protected override async void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            // Set to false only after the dialog is displayed; a cancelled pick, a null URI, an
            // unresolvable path or an unsupported extension all leave it true.
            bool IsFinishRequired = true;
            do
            {
                base.OnActivityResult(requestCode, resultCode, data);
                var _ThisActivity = this;

                // Each do/while(false) is a scope that break can leave early, falling through to
                // the finish check at the end.
                do
                {
                    // Results of other requests and cancelled picks are skipped.
                    if (requestCode != 2 || (int)resultCode != (int)Result.Ok)
                        break;
                    
                    if (data == null || data.Data == null)
                        break;
                    
                    // Resolves the content URI to a file path; an empty result or a missing file
                    // ends with a toast and no copy.
                    string srcImgFilePath = DortaZa.FileUtils.GetAbsoluteFilePathFromUri(data.Data, (DortaZa.Activity)this);
                    do
                    {
                        if (String.IsNullOrEmpty(srcImgFilePath))
                            Toast.MakeText(this.Application, "加载图片失败！", ToastLength.Short).Show();
                        else if (!File.Exists(srcImgFilePath))
                        {
                            Toast.MakeText(this.Application, "加载图片失败！", ToastLength.Short).Show();
                            break;
                        }
                        else
                        {
                            string tmpImgFileName, ext;
                            tmpImgFileName = Path.GetFileName(srcImgFilePath);
                            ext = "";
                            do
                            {
                                // The extension keeps its dot and is trimmed and lowered, so
                                // "IMG_01.JPG" gives ".jpg"; a name without a dot leaves it empty,
                                // which fails the check below.
                                int i = tmpImgFileName.LastIndexOf('.');
                                if (i != -1)
                                    ext = tmpImgFileName.Substring(i).Trim().ToLower();
                                if (!ext.Equals(ttkhap6fItlCkmOJ4w.EXokVoh79jkm8LCy3A.xXnHeYExGd(6462))
                                            && !ext.Equals(ttkhap6fItlCkmOJ4w.EXokVoh79jkm8LCy3A.xXnHeYExGd(8390))
                                            && !ext.Equals(ttkhap6fItlCkmOJ4w.EXokVoh79jkm8LCy3A.xXnHeYExGd(3132))
                                            && !ext.Equals(ttkhap6fItlCkmOJ4w.EXokVoh79jkm8LCy3A.xXnHeYExGd(8404)))
                                {
                                    Toast.MakeText(this.Application, "图片格式不支持！仅支持JPG、BMP、PNG格式。", ToastLength.Short).Show();
                                    break;
                                }

                                // The copy and its thumbnail are named from the current UTC time,
                                // the thumbnail with an extra suffix before the same extension, so
                                // the source file name is not reused on disk.
                                string ymd = DateTime.UtcNow.ToString(ttkhap6fItlCkmOJ4w.EXokVoh79jkm8LCy3A.xXnHeYExGd(6430));
                                string dstImgFileName = String.Concat(ymd, ext);
                                string dstImgFilePath = Path.Combine(this.TempStoragePath, dstImgFileName);
                                string dstTnImgFilePath;
                                string tnImgFileName = String.Concat(ymd, ttkhap6fItlCkmOJ4w.EXokVoh79jkm8LCy3A.xXnHeYExGd(8446), ext);
                                dstTnImgFilePath = Path.Combine(this.TempStoragePath, tnImgFileName);
                                // The original is copied so compression changes only the temp
                                // copy; the flags are passed through to FileUtils.CopyFile as
                                // given.
                                DortaZa.FileUtils.CopyFile(srcImgFilePath, dstImgFilePath, true, false, true);

                                do
                                {
                                    DortaZa.StrictProgressIndicator pi
                                        = new DortaZa.StrictProgressIndicator(this);
                                    pi.Show("图片处理中...");
                                    // Compression runs on a thread-pool thread so the UI thread
                                    // stays free; the code after each await touches views, so it
                                    // relies on resuming on the UI thread.
                                    await Task.Run(() => { Imaging.CompressImageEx(dstImgFilePath); });

                                    // The thumbnail is decoded from the already compressed copy
                                    // and written as JPEG at quality 80; a null decode leaves no
                                    // thumbnail file and an empty image view.
                                    Android.Graphics.Bitmap tnBmp = await Imaging.DecodeBitmapAsync(dstImgFilePath);
                                    if (tnBmp != null)
                                        Imaging.CompressBitmapToFileEx(tnBmp, dstTnImgFilePath, Android.Graphics.Bitmap.CompressFormat.Jpeg, 80);
                                    pi.Cancel();

                                    if (this.IsOnResumeCompleted)
                                    {
                                        string AlertMsg = "确认发布该图片?";
                                        // With a prefix such as "A" the question becomes "确认发布该图片?
                                        // (A)".
                                        if (this._MsgToken != null && !String.IsNullOrEmpty(this._MsgToken.MsgPrefix))
                                            AlertMsg += String.Concat(" (" + this._MsgToken.MsgPrefix, ")");
                                        this._PromptDialog = new DortaZa.SimpleAlertDialog(this, -1, AlertMsg);
                                        // The bitmap stays alive while the dialog shows it and is
                                        // disposed in whichever button handler runs.
                                        this._PromptDialog.SetPositiveButton("确认", (object s, DialogClickEventArgs v) =>
                                        {
                                            // Hands the copy and thumbnail paths to the upload,
                                            // which deletes them once the final send completes;
                                            // the screen stays open until then.
                                            _ThisActivity.InitSendAttachmentMsg(_ThisActivity, dstImgFileName, dstImgFilePath, dstTnImgFilePath);
                                            if (tnBmp != null)
                                                tnBmp.Dispose();
                                            _ThisActivity._PromptDialog = null;
                                        });
                                        this._PromptDialog.SetNegativeButton("取消", (object s, DialogClickEventArgs v) =>
                                        {
                                            if (File.Exists(dstImgFilePath))
                                                File.Delete(dstImgFilePath);

                                            if (File.Exists(dstTnImgFilePath))
                                                File.Delete(dstTnImgFilePath);

                                            if (tnBmp != null)
                                                tnBmp.Dispose();

                                            // Cancelling removes both temp files and finishes
                                            // here, because IsFinishRequired is already false.
                                            this._PromptDialog = null;
                                            this.Finish();
                                        });

                                        View view = LayoutInflater.From(this).Inflate(this.ImagePostPromptResId, null);
                                        view.FindViewById<ImageView>(this.ImgPromptResId)
                                            .SetImageBitmap(tnBmp);
                                        this._PromptDialog.Display(false, view);
                                        // From here on, the dialog's buttons are what finish the
                                        // screen.
                                        IsFinishRequired = false;
                                    }
                                    else
                                    {
                                        // The screen finishes without asking, so nothing is kept.
                                        File.Delete(dstImgFilePath);
                                        File.Delete(dstTnImgFilePath);
                                        if (tnBmp != null)
                                            tnBmp.Dispose();
                                    }
                                } while (false);
                            } while (false);
                        }
                    } while (false);
                } while (false);
            } while (false);

            if (IsFinishRequired)
                this.Finish();
        }

        /// <summary>
        /// Runs three requests in order: upload the image bytes, open a message session, then send
        /// a message that points to the uploaded resource. A failure in the first two shows the
        /// result code, leaves the temp files in place and keeps the screen open.
        /// </summary>
        async void InitSendAttachmentMsg(DortaZa.Activity ThisActivity, string imgFileName, string imgFilePath, string tnImgFilePath)
        {
            do
            {
                FileInfo finfo = new FileInfo(imgFilePath);
                // The limit is 5*1024*1024 = 5,242,880 bytes; a larger file returns here with the
                // files kept and the screen open.
                if (finfo.Length > 5*1024*1024)
                {
                    Toast.MakeText(this.Application, "图片大小超过5M，请重新选择图片！", ToastLength.Long).Show();
                    break;
                }
                
                DortaZa.Application app = (DortaZa.Application)ThisActivity.Application;
                DortaZa.ApplicationState appState = app.MainAppState;

                DortaZa.ProgressIndicator pi = new DortaZa.ProgressIndicator(ThisActivity, 1, false, false, true, null);
                do
                {
                    pi.Show("图片上传中...");
                    CreateMsgResource createMsgResource = new CreateMsgResource(appState.ApiUrl, appState.AppInternalVersion, appState.InstCode);
                    // The whole file is read and base64 encoded in memory, so a 5,242,880-byte
                    // image becomes about 6,990,508 characters.
                    createMsgResource.In.b64Data = Convert.ToBase64String(System.IO.File.ReadAllBytes(imgFilePath));
                    await createMsgResource.ExecuteAsync(appState.WebRequestSyncService.WebReq, true, 45);
                    if (createMsgResource.ResultCode != 200)
                    {
                        pi.Cancel();
                        Toast.MakeText(ThisActivity, String.Format("错误代码：[{0}]", createMsgResource.ResultCode), ToastLength.Long).Show();
                        break;
                    }
                    
                    // A 200 reply without a resource name is also a failure; the toast then shows
                    // code 200.
                    if (String.IsNullOrEmpty(createMsgResource.Out.postresname))
                    {
                        pi.Cancel();
                        Toast.MakeText(ThisActivity, String.Format("错误代码：[{0}]", createMsgResource.ResultCode), ToastLength.Long).Show();
                        break;
                    }

                    pi.ResetMessage("图片发布完毕。");
                    do
                    {
                        InitPublicMsg tmpInitPublicMsg = new InitPublicMsg(appState.ApiUrl, appState.AppInternalVersion, appState.InstCode);
                        await tmpInitPublicMsg.ExecuteAsync(appState.WebRequestSyncService.WebReq, true, 45);
                        if (tmpInitPublicMsg.ResultCode != 200)
                        {
                            pi.Cancel();
                            Toast.MakeText(ThisActivity, String.Format("错误代码：[{0}]", tmpInitPublicMsg.ResultCode), ToastLength.Long).Show();
                            break;
                        }
                        
                        pi.ResetMessage("消息发布中...");

                        SendPublicMsg tmpSendPublicMsg = new SendPublicMsg(appState.ApiUrl, appState.AppInternalVersion, appState.InstCode);
                        MessageSession SendMsg = new MessageSession();
                        SendMsg.AppPlatform = 1;
                        // The session key from InitPublicMsg ties this send to the session just
                        // opened.
                        SendMsg.SessionKey = tmpInitPublicMsg.Out.sessionkey;
                        SendMsg.MsgGrpId = 0;
                        SendMsg.InstKey = "";
                        SendMsg.InstCode = "";
                        // Token values replace the defaults only when present; OnCreate keeps a
                        // token only with both InstKey and InstCode set, so those two are filled
                        // together, while MsgGrpId needs its own nonzero check.
                        do
                        {
                            if (this._MsgToken != null && !String.IsNullOrEmpty(this._MsgToken.InstKey))
                                SendMsg.InstKey = this._MsgToken.InstKey;

                            if (this._MsgToken != null && !String.IsNullOrEmpty(this._MsgToken.InstCode))
                                SendMsg.InstCode = this._MsgToken.InstCode;
                            
                            if (this._MsgToken != null && this._MsgToken.MsgGrpId != 0)
                                SendMsg.MsgGrpId = this._MsgToken.MsgGrpId;
                        } while (false);
                        string SendMsgParam = Newtonsoft.Json.JsonConvert.SerializeObject(SendMsg);

                        // The header travels as encrypted JSON of the MessageSession built above.
                        tmpSendPublicMsg.In.msgHeader = Utils.EncryptSessionString(SendMsgParam);                                
                        tmpSendPublicMsg.In.msgType = "im";
                        // The resource name returned by the upload links the message to the stored
                        // image.
                        tmpSendPublicMsg.In.msgResId = createMsgResource.Out.postresname;
                        tmpSendPublicMsg.In.msgResName = imgFileName;
                        // Uses the length read before upload, which is the compressed copy's size,
                        // not the original's.
                        tmpSendPublicMsg.In.msgResSize = Utils.GetFileSizeInWord(finfo.Length);
                        // The prefix is sent as base64 of its UTF-8 bytes, so "Hi" becomes "SGk=";
                        // with no token or no prefix the text is empty.
                        tmpSendPublicMsg.In.msgTextB64 = this._MsgToken != null && !String.IsNullOrEmpty(this._MsgToken.MsgPrefix)
                            ? Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(this._MsgToken.MsgPrefix))
                            : "";
                        await tmpSendPublicMsg.ExecuteAsync(appState.WebRequestSyncService.WebReq, true, 45);
                        do
                        {
                            // After the send, whatever its result, the indicator closes, both temp
                            // files are removed and the screen finishes; only the toast differs.
                            pi.Cancel();

                            if (File.Exists(imgFilePath))
                                File.Delete(imgFilePath);

                            if (File.Exists(tnImgFilePath))
                                File.Delete(tnImgFilePath);

                            if (tmpSendPublicMsg.ResultCode != 200)
                            {
                                Toast.MakeText(ThisActivity, String.Format("错误代码：[{0}]", tmpSendPublicMsg.ResultCode), ToastLength.Long).Show();
                                ThisActivity.Finish();
                                break;
                            }
                            
                            Toast.MakeText(ThisActivity.Application, "发布图片成功。", ToastLength.Short).Show();
                            ThisActivity.Finish();
                        } while (false);
                    } while (false);
                } while (false);
            } while (false);
        }
    }
}
