/*
 * Lets the user pick one file and sends it as a chat message built from optional details passed in
 * the starting intent. OnCreate decrypts and parses those details into postdata. Init then reads
 * the temp folder and checks storage permission, whose outcome either finishes the activity or
 * opens the file picker. The picked file is copied to temp storage and confirmed in a dialog. On
 * Send, three server calls run in order: upload the content, open a message session, then send the
 * message that points at the uploaded resource.
 */
using System;
using System.Text;

using Android.Content;

using Android.Support.V4.App;

using Android.Content.PM;
using Android.OS;

using Android.Media;
using Android.Views;
using System.IO;

using DortaZa;

using Android.Widget;

using Newtonsoft.Json;



namespace AppLib
{
    public class FileMessageBase : Activity
    {
        private SimpleAlertDialog _dialog;
        private string _tempStoragePath;
        public string TempStoragePath
        {
            get { return _tempStoragePath; }
            set { _tempStoragePath = value; }
        }

        private ServerMsgToken postdata;


        protected override void OnCreate(Android.OS.Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // The extra is an encrypted JSON string; without it the activity still runs and
            // postdata stays null, so no prefix, institution or group values are sent.
            string setdata = this.Intent.GetStringExtra(AppLib.Resource1.extra_details);

            if (!string.IsNullOrEmpty(setdata))
            {
                try
                {

                    ServerMsgToken postdatax = Newtonsoft.Json.JsonConvert.DeserializeObject<ServerMsgToken>(Utils.DecryptSessionString(setdata));

                    // Details count only when both InstKey and InstCode are present; otherwise
                    // postdata stays null even though the string parsed.
                    if (!string.IsNullOrEmpty(postdatax.InstKey) && !string.IsNullOrEmpty(postdatax.InstCode))
                    {
                        postdata = postdatax;
                    }

                }
                catch (Exception ex)
                {
                    // A string that fails to decrypt or parse ends the activity before any picker
                    // or permission step.
                    base.ShowToast(AppLib.Resource1.msg_error_msgdata_format_wrong, ToastLength.Short, GravityFlags.Bottom);
                    this.Finish();
                    return;
                }

            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            // Dismissing on destroy keeps the dialog window from outliving the activity; a screen
            // that only stopped keeps it for the user's return.
            if (_dialog != null)
            {
                _dialog.Dismiss();
            }
        }


        /// <summary>
        /// Has to run before InitFileMessage, because the picker copy is combined with
        /// _tempStoragePath; the permission check here is what leads on to the picker.
        /// </summary>
        public void Init()
        {
                Application app = (Application)this.Application;

                _tempStoragePath = app.MainAppState.TempStoragePath;

                CheckReadExternalDataPermission();
        }


        public void CheckReadExternalDataPermission()
        {
            // Below API 23, permissions are granted at install time, so status 0 goes straight on
            // without a runtime request.
            if ((int)Build.VERSION.SdkInt < 23)
            {
                OnReadExternalDataPermission(0);
            }
            else if ((int)this.CheckSelfPermission(Android.Manifest.Permission.ReadExternalStorage)
                    != (int)Android.Content.PM.Permission.Granted)
            {
                // The answer arrives asynchronously in OnRequestPermissionsResult under request
                // code 1, which must match the case there.
                RequestPermissions(new String[] { Android.Manifest.Permission.ReadExternalStorage }, 1);
            }
            else
            {
                OnReadExternalDataPermission(1);
            }

        }


        public override void OnRequestPermissionsResult(int requestCode, String[] permissions, Permission[] grantResults)
        {
            switch (requestCode)
            {
                // Only code 1 is handled; results for any other request code are ignored.
                case 1:
                    {
                        //If request is cancelled, the result arrays are empty.
                        if (grantResults.Length > 0 && grantResults[0] == Permission.Granted)
                        {
                            Toast.MakeText(this.Application, AppLib.Resource1.permission_allow_readwrite_extstorage, ToastLength.Short).Show();
                            OnReadExternalDataPermission(2);
                        }
                        else
                        {
                            Toast.MakeText(this.Application, AppLib.Resource1.permission_denied_readwrite_extstorage, ToastLength.Short).Show();
                            OnReadExternalDataPermission(3);
                        }
                        return;
                    }

            }
        }

        /// <summary>
        /// Status codes come from the two callers: 0 means an old SDK, 1 means the permission was
        /// already granted, and 2 means the user just granted it. All three open the picker, while
        /// 3, a denial, ends the activity.
        /// </summary>
        public void OnReadExternalDataPermission(int status)
        {
            switch (status)
            {
                case 0:
                case 1:
                case 2:
                    {
                        InitFileMessage();
                        break;
                    }

                default:
                    {
                        this.Finish();
                        break;
                    }
            }
        }


        /// <summary>
        /// Being async void, this returns to its caller at the first await; failures in picking or
        /// copying are caught here and shown as a toast before finishing.
        /// </summary>
        public async void InitFileMessage()
        {
            try
            {
                var file = await Plugin.FilePicker.CrossFilePicker.Current.PickFile();

                // A null result means the user left the picker without choosing, so the activity
                // just closes.
                if (file != null)
                {
                    // Only the name part is kept, so the copy stays inside temp storage.
                    string fileName = Path.GetFileName(file.FileName);
                    string dstFilePath = Path.Combine(_tempStoragePath, fileName);

                    // The picked bytes are written to temp storage so the upload and the size
                    // check work on a real file path; a file with the same name there is
                    // overwritten.
                    File.WriteAllBytes(dstFilePath, file.DataArray);

                    // The lambda below captures this local and passes it on;
                    // MessageAttachFileAsync itself uses this rather than the parameter.
                    FileMessageBase ThisActivity = this;
                    string msgText = "";

                    if (postdata != null)
                    {
                        if (!string.IsNullOrEmpty(postdata.MsgPrefix))
                        {
                            msgText += postdata.MsgPrefix;
                        }
                    }

                    // The message prefix, if any, starts the prompt; with no postdata the prompt
                    // begins with the line break.
                    _dialog = new SimpleAlertDialog(this, -1, msgText + "\nSend file: " + fileName + " ?");
                    _dialog.SetPositiveButton("Send", (sender, args) =>
                    {
                        MessageAttachFileAsync(ThisActivity, fileName, dstFilePath);
                        // Clearing the field keeps OnDestroy from dismissing a dialog that has
                        // already closed.
                        _dialog = null;
                    });
                    _dialog.SetNegativeButton("Cancel", OnDialogCancelClick);
                    _dialog.Display(true, null);
                }
                else
                {
                    this.Finish();
                }

            }
            catch (Exception ex)
            {
                Toast.MakeText(this.Application, AppLib.Resource1.file_return_nullorfail, ToastLength.Short).Show();
                this.Finish();
            }

        }


        private void OnDialogCancelClick(object sender, DialogClickEventArgs e)
        {
            _dialog = null;
            this.Finish();
        }


        /// <summary>
        /// Each branch that reaches a result deletes the temp copy and, apart from the size
        /// rejection, finishes the activity.
        /// </summary>
        private async void MessageAttachFileAsync(Activity ThisActivity, string fileName, string filePath)
        {


            FileInfo fileInfo = new FileInfo(filePath);

            // 10485760 bytes is 10 × 1024 × 1024, so a file of 10485761 bytes is refused while one
            // of exactly 10485760 passes.
            int maxFileSize = 10485760;

            if (fileInfo.Length > maxFileSize)
            {
                Toast.MakeText(this.Application, AppLib.Resource1.file_size_exceed_country_limit, ToastLength.Long).Show();
                File.Delete(filePath);
                // The activity is not finished here, so it stays open after the toast.
                return;
            }

            Application app = (Application)this.Application;
            ApplicationState appState = app.MainAppState;


            ProgressIndicator progressIndicator = new ProgressIndicator(this, 1, false, false, true, null);
            progressIndicator.Show(AppLib.Resource1.file_upload_in_progress);

            
            CreateMsgResource createMsgResource = new CreateMsgResource(appState.ApiUrl, appState.AppInternalVersion, appState.InstCode);
            // The whole file is read into memory and sent base64-encoded; a 3-byte file becomes 4
            // characters.
            createMsgResource.In.b64Data = Convert.ToBase64String(File.ReadAllBytes(filePath));

            await createMsgResource.ExecuteAsync(appState.WebRequestSyncService.WebReq, true, 45);


            // The status code alone is not enough: a 200 without a resource name is treated as a
            // failure, since that name is what the final message refers to.
            if (createMsgResource.ResultCode == 200)
            {
                if (string.IsNullOrEmpty(createMsgResource.Out.postresname))
                {
                    progressIndicator.Cancel();
                    Toast.MakeText(this, "Server error found: " + createMsgResource.ResultCode, ToastLength.Long).Show();
                    File.Delete(filePath);
                    this.Finish();
                    return;
                }

                progressIndicator.ResetMessage(AppLib.Resource1.msg_sending_file_message);

                // The session key from this call goes into the encrypted header of the send
                // request, so it must succeed before the message is built.
                InitPublicMsg initPublicMsg = new InitPublicMsg(appState.ApiUrl, appState.AppInternalVersion, appState.InstCode);

                await initPublicMsg.ExecuteAsync(appState.WebRequestSyncService.WebReq, true, 45);

                if (initPublicMsg.ResultCode == 200)
                {
                    progressIndicator.ResetMessage(AppLib.Resource1.msg_sending_message);

                    // Defaults are filled in first; each value from postdata replaces one only
                    // when it is set, so a MsgGrpId of 0 keeps the default.
                    MessageSession msgData = new MessageSession() { AppPlatform = 1, SessionKey = initPublicMsg.Out.sessionkey, MsgGrpId = 0, InstKey = "", InstCode = "" };

                    if (postdata != null)
                    {
                        if (!string.IsNullOrEmpty(postdata.InstKey))
                        {
                            msgData.InstKey = postdata.InstKey;
                        }
                    }
                    if (postdata != null)
                    {
                        if (!string.IsNullOrEmpty(postdata.InstCode))
                        {
                            msgData.InstCode = postdata.InstCode;
                        }
                    }

                    if (postdata != null)
                    {
                        if (postdata.MsgGrpId != 0)
                        {
                            msgData.MsgGrpId = postdata.MsgGrpId;
                        }
                    }


                    string s = Newtonsoft.Json.JsonConvert.SerializeObject(msgData);
                    SendPublicMsg sendPublicMsg = new SendPublicMsg(appState.ApiUrl, appState.AppInternalVersion, appState.InstCode);
                    // The header is JSON serialized from msgData and then encrypted with the same
                    // Utils pair used to read the intent extra.
                    sendPublicMsg.In.msgHeader = Utils.EncryptSessionString(s);
                    sendPublicMsg.In.msgType = Globals.MSG_TYPE_INFO_CHAT;
                    // The resource name returned by the upload links this message to the stored
                    // file content.
                    sendPublicMsg.In.msgResId = createMsgResource.Out.postresname;
                    sendPublicMsg.In.msgResName = fileName;
                    sendPublicMsg.In.msgResSize = Utils.GetFileSizeInWord(fileInfo.Length);
                    // The prefix is sent as UTF-8 then base64, so "Hi" becomes "SGk="; with no
                    // prefix an empty string is sent.
                    sendPublicMsg.In.msgTextB64 = (postdata != null && !string.IsNullOrEmpty(postdata.MsgPrefix)) ? Convert.ToBase64String(Encoding.UTF8.GetBytes(postdata.MsgPrefix)) : "";

                    await sendPublicMsg.ExecuteAsync(appState.WebRequestSyncService.WebReq, true, 45);
                    progressIndicator.Cancel();

                    // The temp copy is removed whether the send succeeds or not, since the upload
                    // has already taken place.
                    if (File.Exists(filePath))
                    {
                        File.Delete(filePath);
                    }

                    if (sendPublicMsg.ResultCode == 200)
                    {
                        Toast.MakeText(this.Application, AppLib.Resource1.msg_send_file_success, ToastLength.Short).Show();
                        this.Finish();
                    }
                    else
                    {
                        // Server failures show the raw status code and use the activity as
                        // context; the success toast uses the application context.
                        Toast.MakeText(this, "Server error found: " + sendPublicMsg.ResultCode, ToastLength.Long).Show();
                        this.Finish();
                    }
                }
                else
                {
                    progressIndicator.Cancel();
                    Toast.MakeText(this, "Server error found: " + initPublicMsg.ResultCode, ToastLength.Long).Show();
                    File.Delete(filePath);
                    this.Finish();
                }

            }
            else
            {
                progressIndicator.Cancel();
                Toast.MakeText(this, "Server error found: " + createMsgResource.ResultCode, ToastLength.Long).Show();
                File.Delete(filePath);
                this.Finish();
            }
        }




    }
}
