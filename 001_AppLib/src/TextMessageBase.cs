/*
 * Implements a compose screen where the user writes a message of up to 5000 characters and posts
 * it to the API server either as plain text or as a rendered JPEG card. A subclass supplies the
 * views, resource ids, colours and TempStoragePath, then calls Init, which builds the tile style
 * table and wires the buttons. Sending text first asks InitPublicMsg for a session key, then posts
 * through SendPublicMsg with an encrypted MessageSession header. Sending as an image opens a
 * dialog whose spinner, alignment buttons and watermark controls each re-render the card through
 * CreatePostImageAsync into CamBmpFullPath. On confirm, the file is uploaded through
 * CreateMsgResource and then referenced by a SendPublicMsg call.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Text;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using Newtonsoft.Json;
using DortaZa;

namespace AppLib
{
    /// <summary>
    /// Dialog and render state (MsgBox, PromptView, StartIndex, TextAlign, the watermark flags)
    /// lives in instance properties shared by the event handlers, so each handler reads what the
    /// previous one left.
    /// </summary>
    public class TextMessageBase : DortaZa.Activity
    {
        /// <summary>
        /// Init subscribes to TextChanged on this control and sets its Screen property to this
        /// activity, so it must be assigned before Init runs.
        /// </summary>
        public TextMessageEditText EtMessage { get; set; }

        public Button BtnDone { get; set; }

        public LinearLayout OuterLayout { get; set; }

        public TextView TvChar { get; set; }

        public Button BtnSendAsText { get; set; }

        public Button BtnSendAsImage { get; set; }

        public Button BtnCancel { get; set; }

        public TextView TvTotal { get; set; }

        public TextView TvFor { get; set; }

        /// <summary>
        /// Non-null only while the image dialog is open. EnableChildControls, DisableChildControls
        /// and CreatePostImageAsync test it before touching the dialog's child views.
        /// </summary>
        View PromptView { get; set; }

        /// <summary>
        /// Layout inflated as the image dialog body; PbProgressResId, PreviewImageResId and the
        /// other ids below are looked up inside that layout, not in the activity.
        /// </summary>
        public int PromptViewResId { get; set; }

        ProgressBar PbProgress { get; set; }

        public int PbProgressResId { get; set; }

        ImageView IvImagePreview { get; set; }

        public int PreviewImageResId { get; set; }

        CheckBox ChkWatermark { get; set; }

        public int ChkWatermarkResId { get; set; }

        SeekBar SbWatermark { get; set; }

        public int SbWatermarkResId { get; set; }

        LinearLayout LlWatermark { get; set; }

        public int LlWatermarkResId { get; set; }

        Spinner SpnWatermarkList { get; set; }

        public int SpinnerResId { get; set; }

        ArrayAdapter Adapter { get; set; }

        public int AdapterDataResId { get; set; }

        public int AdapterViewResId { get; set; }

        ImageButton BtnLeftCustom { get; set; }

        public int LeftBtnResId { get; set; }

        ImageButton BtnCenterCustom { get; set; }

        public int CenterBtnResId { get; set; }

        ImageButton BtnRightCustom { get; set; }

        public int RightBtnResId { get; set; }

        /// <summary>
        /// Colour filter applied to whichever alignment button is active; the other two have their
        /// filter cleared.
        /// </summary>
        public Android.Graphics.Color BtnColor { get; set; }

        /// <summary>
        /// Fills the canvas before a tile-kind 3 background is drawn inset, so it shows as a
        /// 7-pixel frame.
        /// </summary>
        public Android.Graphics.Color TipTileBorderColor { get; set; }

        public int ThemeYellowNoteResId { get; set; }

        public int ThemeYellowNoteTxtClrId { get; set; }

        public int ThemeBlueNoteResId { get; set; }

        public int ThemeBlueNoteTxtClrId { get; set; }

        public int ThemeGreenNoteResId { get; set; }

        public int ThemeGreenNoteTxtClrId { get; set; }

        public int ThemeClassicBoardResId { get; set; }

        public int ThemeClassicBoardTxtClrId { get; set; }

        public int ThemeBlackBoardResId { get; set; }

        public int ThemeGreenBoardResId { get; set; }

        public int ThemeCorkBoardResId { get; set; }

        public int ThemeCorkBoardTxtClrId { get; set; }

        public int ThemeCalmIvoryResId { get; set; }

        public int ThemeCalmIvoryTxtClrId { get; set; }

        public int ThemeBrightBlueResId { get; set; }

        public int ThemeBrightBlueTxtClrId { get; set; }

        public int ThemeVintageResId { get; set; }

        public int ThemeVintageTxtClrId { get; set; }

        public int ThemeAngelPinkResId { get; set; }

        public int ThemeAngelPinkTxtClrId { get; set; }

        public int ThemeElegantStripsResId { get; set; }

        public int ThemeElegantStripsTxtClrId { get; set; }

        public int ThemeVibrantResId { get; set; }

        public int ThemeVibrantTxtClrId { get; set; }

        public int ThemeVividResId { get; set; }

        public int ThemeVividTxtClrId { get; set; }

        public int ThemeBrickWallResId { get; set; }

        public int ThemeBrickWallTxtClrId { get; set; }

        public int ThemeRedLeatherResId { get; set; }

        public int ThemeRedLeatherTxtClrId { get; set; }

        public int SimpleAlertDlgThemeId { get; set; }

        /// <summary>
        /// Directory for the rendered card; Init combines it with BmpFileName, so it must be set
        /// before Init.
        /// </summary>
        public string TempStoragePath { get; set; }

        SimpleAlertDialog MsgBox { get; set; }

        /// <summary>
        /// UTC timestamp formatted once in Init; it names both the temp file and the resource name
        /// sent with the image message.
        /// </summary>
        string BmpFileName { get; set; }

        /// <summary>
        /// Render target for CreateTextImage and the file uploaded by PostImgMessageAsync; OnStop
        /// deletes it.
        /// </summary>
        string CamBmpFullPath { get; set; }

        /// <summary>
        /// Second JPEG written at quality 80 from the rendered card; deleted on stop and after a
        /// successful image post, but only when non-empty.
        /// </summary>
        string TmpFullPath { get; set; }

        /// <summary>
        /// Gates the watermark controls: when false the checkbox and seek bar are disabled and
        /// unclickable, and Enable/DisableChildControls leave them alone.
        /// </summary>
        bool IsSpinnerChanged { get; set; }

        bool WatermarkIsEnable { get; set; }

        /// <summary>
        /// Seek bar position restored into the dialog and saved as a preference on confirm, but
        /// only when the watermark is enabled.
        /// </summary>
        int Watermarkprogress { get; set; }

        /// <summary>
        /// Index into MsgTiles of the chosen card style; set from the spinner position, so the
        /// spinner's data order must match the array order.
        /// </summary>
        int StartIndex { get; set; }

        /// <summary>
        /// Seventeen card styles built by InitMsgTiles; entries are matched to saved preferences by
        /// title.
        /// </summary>
        App.Styling.CardStyle[] MsgTiles { get; set; }

        /// <summary>
        /// Holds one of the looked-up alignment strings; CreateTextImage maps two of them to centre
        /// and opposite, and anything else to normal alignment.
        /// </summary>
        string TextAlign { get; set; }

        /// <summary>
        /// Display height captured in OnResume; the preview is sized to 30 percent of it.
        /// </summary>
        int KeyBrdHgt { get; set; }

        /// <summary>
        /// Stays null when the intent carries no token, or when the decrypted token lacks InstCode
        /// or InstKey; every use checks for null first.
        /// </summary>
        ServerMsgToken InstCustomerToken { get; set; }

        //
        protected override void OnCreate(Bundle savedInstanceState)
        {
            // Reads an encrypted JSON token from the intent extra keyed by the string at index
            // 1418. A missing or empty extra leaves the screen usable with no customer context.
            base.OnCreate(savedInstanceState);

            string tokenString = this.Intent.GetStringExtra(ttkhap6fItlCkmOJ4w.EXokVoh79jkm8LCy3A.xXnHeYExGd(1418));
            if (string.IsNullOrEmpty(tokenString))
            {
                return;
            }

            try
            {
                // Decryption and JSON parsing share one try block, so a bad string, bad JSON or a
                // null result (which throws on the InstCode access) all end in the catch.
                ServerMsgToken token = JsonConvert.DeserializeObject<ServerMsgToken>(Utils.DecryptSessionString(tokenString));
                // Both InstCode and InstKey must be present; a token with only one of them is
                // dropped and the screen behaves as if there were none.
                if (!string.IsNullOrEmpty(token.InstCode) && !string.IsNullOrEmpty(token.InstKey))
                {
                    InstCustomerToken = token;
                }
            }
            catch (Exception)
            {
                // Any failure closes the screen after a short toast instead of leaving it open
                // with a partial token.
                base.ShowToast(ttkhap6fItlCkmOJ4w.EXokVoh79jkm8LCy3A.xXnHeYExGd(2464), ToastLength.Short, GravityFlags.Bottom);
                this.Finish();
            }
        }

        //
        public void Init()
        {
            // SetFinishOnTouchOutside exists only from API level 11, so older devices skip it;
            // with it, a tap outside the window does not close the activity.
            if ((int)Android.OS.Build.VERSION.SdkInt >= 11)
            {
                this.SetFinishOnTouchOutside(false);
            }

            // Builds the style table now because InitMsgTiles resolves colours through Resources
            // from the theme id properties, which the subclass must already have set.
            this.InitMsgTiles();

            // The format string comes from the lookup table; the same BmpFileName is reused for
            // the upload's resource name in OnCamBmpDlgAddImageEngrave.
            BmpFileName = System.DateTime.UtcNow.ToString(ttkhap6fItlCkmOJ4w.EXokVoh79jkm8LCy3A.xXnHeYExGd(6430));
            CamBmpFullPath = System.IO.Path.Combine(TempStoragePath, BmpFileName + ttkhap6fItlCkmOJ4w.EXokVoh79jkm8LCy3A.xXnHeYExGd(6462));

            // Sets the counter text to its initial looked-up value; EtMessage_TextChanged replaces
            // it with the live count.
            TvChar.Text = ttkhap6fItlCkmOJ4w.EXokVoh79jkm8LCy3A.xXnHeYExGd(6474);
            // The group title line is shown only for a customer token with a non-empty
            // MsgGrpTitle; otherwise the view is removed from layout with Gone.
            if (InstCustomerToken != null && !string.IsNullOrEmpty(InstCustomerToken.MsgGrpTitle))
            {
                TvFor.Text = InstCustomerToken.MsgGrpTitle;
            }
            else
            {
                TvFor.Visibility = ViewStates.Gone;
            }

            EtMessage.Screen = this;
            EtMessage.TextChanged += EtMessage_TextChanged;

            // Done starts hidden and only appears through OnKeypadUp; Cancel is kept invisible but
            // still takes layout space.
            BtnDone.Visibility = ViewStates.Gone;
            BtnDone.Click += BtnDone_Click;

            BtnCancel.Visibility = ViewStates.Invisible;
            BtnSendAsText.Click += BtnSendAsText_Click;
            BtnSendAsImage.Click += BtnSendAsImage_Click;
        }

        //
        protected override void OnResume()
        {
            base.OnResume();
            // Read on every resume so the preview size follows the current display height, for
            // example after rotation.
            KeyBrdHgt = this.WindowManager.DefaultDisplay.Height;
        }

        //
        private void EnableChildControls()
        {
            // Re-enables the dialog widgets after a render; the PromptView check skips the dialog
            // views once the dialog has been dismissed or confirmed.
            if (PromptView != null)
            {
                SpnWatermarkList.Enabled = true;
                BtnLeftCustom.Enabled = true;
                BtnCenterCustom.Enabled = true;
                BtnRightCustom.Enabled = true;
                // The watermark checkbox and seek bar are restored only when IsSpinnerChanged
                // allowed them, and the seek bar follows WatermarkIsEnable rather than being
                // forced on.
                if (IsSpinnerChanged)
                {
                    ChkWatermark.Enabled = true;
                    SbWatermark.Enabled = WatermarkIsEnable;
                }
            }
        }

        //
        private void DisableChildControls()
        {
            // Mirrors EnableChildControls during a render so spinner, alignment and watermark
            // changes cannot start a second render mid-way.
            if (PromptView != null)
            {
                SpnWatermarkList.Enabled = false;
                BtnLeftCustom.Enabled = false;
                BtnCenterCustom.Enabled = false;
                BtnRightCustom.Enabled = false;
                if (IsSpinnerChanged)
                {
                    ChkWatermark.Enabled = false;
                    SbWatermark.Enabled = false;
                }
            }
        }

        //
        public override void OnBackPressed()
        {
            // Open confirmation dialog if user already type something
            if (EtMessage.Text.Trim().Length > 0)
            {
                // Text that is all whitespace counts as empty, so the screen closes without
                // asking.
                MsgBox = new SimpleAlertDialog(this, SimpleAlertDlgThemeId, string.Empty, ttkhap6fItlCkmOJ4w.EXokVoh79jkm8LCy3A.xXnHeYExGd(6480), null);
                // The positive button performs the real back navigation from inside the dialog
                // callback; the negative button's empty delegate leaves the screen as it was.
                MsgBox.SetPositiveButton(ttkhap6fItlCkmOJ4w.EXokVoh79jkm8LCy3A.xXnHeYExGd(6526), (s, v) =>
                {
                    base.OnBackPressed();
                });
                MsgBox.SetNegativeButton(ttkhap6fItlCkmOJ4w.EXokVoh79jkm8LCy3A.xXnHeYExGd(6544), delegate { });
                MsgBox.Display(false, null);
            }
            else
            {
                base.OnBackPressed();
            }
        }

        //
        private void InitMsgTiles()
        {
            // Array positions are used directly as spinner positions, so the order here must match
            // the adapter's string array; a spinner with more than 17 items would index past the
            // end.
            MsgTiles = new App.Styling.CardStyle[17];

            // Tile 0 is the only flat-colour style (kind 2): a white fill, gray text and 15-pixel
            // padding, with no drawable resource.
            MsgTiles[0] = new App.Styling.CardStyle();
            MsgTiles[0].SetTileKind(2);
            MsgTiles[0].SetTitle(ttkhap6fItlCkmOJ4w.EXokVoh79jkm8LCy3A.xXnHeYExGd(6560));
            MsgTiles[0].SetTextColor(Android.Graphics.Color.Gray);
            MsgTiles[0].SetBackgroundColor(Android.Graphics.Color.White);
            MsgTiles[0].SetPaddingLeft(15);
            MsgTiles[0].SetPaddingTop(15);
            MsgTiles[0].SetPaddingRight(15);
            MsgTiles[0].SetPaddingBottom(15);

            // Tiles 1 to 16 take a theme drawable and, mostly, a theme text colour. Those that
            // never call SetTileKind keep CardStyle's default kind, which decides how
            // CreateTextImage draws the background.
            MsgTiles[1] = new App.Styling.CardStyle();
            MsgTiles[1].SetTitle(ttkhap6fItlCkmOJ4w.EXokVoh79jkm8LCy3A.xXnHeYExGd(6572));
            MsgTiles[1].SetBackgroundResId(ThemeYellowNoteResId);
            MsgTiles[1].SetTextColor(Resources.GetColor(ThemeYellowNoteTxtClrId));
            MsgTiles[1].SetPaddingLeft(40);
            MsgTiles[1].SetPaddingTop(40);
            MsgTiles[1].SetPaddingRight(40);
            MsgTiles[1].SetPaddingBottom(40);

            MsgTiles[2] = new App.Styling.CardStyle();
            MsgTiles[2].SetTitle(ttkhap6fItlCkmOJ4w.EXokVoh79jkm8LCy3A.xXnHeYExGd(6596));
            MsgTiles[2].SetBackgroundResId(ThemeBlueNoteResId);
            MsgTiles[2].SetTextColor(Resources.GetColor(ThemeBlueNoteTxtClrId));
            MsgTiles[2].SetPaddingLeft(40);
            MsgTiles[2].SetPaddingTop(40);
            MsgTiles[2].SetPaddingRight(40);
            MsgTiles[2].SetPaddingBottom(40);

            MsgTiles[3] = new App.Styling.CardStyle();
            MsgTiles[3].SetTitle(ttkhap6fItlCkmOJ4w.EXokVoh79jkm8LCy3A.xXnHeYExGd(6616));
            MsgTiles[3].SetBackgroundResId(ThemeGreenNoteResId);
            MsgTiles[3].SetTextColor(Resources.GetColor(ThemeGreenNoteTxtClrId));
            MsgTiles[3].SetPaddingLeft(40);
            MsgTiles[3].SetPaddingTop(40);
            MsgTiles[3].SetPaddingRight(40);
            MsgTiles[3].SetPaddingBottom(40);

            MsgTiles[4] = new App.Styling.CardStyle();
            MsgTiles[4].SetTitle(ttkhap6fItlCkmOJ4w.EXokVoh79jkm8LCy3A.xXnHeYExGd(6638));
            MsgTiles[4].SetBackgroundResId(ThemeClassicBoardResId);
            MsgTiles[4].SetTextColor(Resources.GetColor(ThemeClassicBoardTxtClrId));
            MsgTiles[4].SetPaddingLeft(40);
            MsgTiles[4].SetPaddingTop(40);
            MsgTiles[4].SetPaddingRight(40);
            MsgTiles[4].SetPaddingBottom(40);

            MsgTiles[5] = new App.Styling.CardStyle();
            MsgTiles[5].SetTitle(ttkhap6fItlCkmOJ4w.EXokVoh79jkm8LCy3A.xXnHeYExGd(6666));
            MsgTiles[5].SetBackgroundResId(ThemeBlackBoardResId);
            MsgTiles[5].SetTextColor(Android.Graphics.Color.White);
            MsgTiles[5].SetPaddingLeft(40);
            MsgTiles[5].SetPaddingTop(40);
            MsgTiles[5].SetPaddingRight(40);
            MsgTiles[5].SetPaddingBottom(40);

            MsgTiles[6] = new App.Styling.CardStyle();
            MsgTiles[6].SetTitle(ttkhap6fItlCkmOJ4w.EXokVoh79jkm8LCy3A.xXnHeYExGd(6690));
            MsgTiles[6].SetBackgroundResId(ThemeGreenBoardResId);
            MsgTiles[6].SetTextColor(Android.Graphics.Color.White);
            MsgTiles[6].SetPaddingLeft(40);
            MsgTiles[6].SetPaddingTop(40);
            MsgTiles[6].SetPaddingRight(40);
            MsgTiles[6].SetPaddingBottom(40);

            // Tiles 7, 15 and 16 are kind 3: a repeated bitmap drawn inside a TipTileBorderColor
            // frame.
            MsgTiles[7] = new App.Styling.CardStyle();
            MsgTiles[7].SetTitle(ttkhap6fItlCkmOJ4w.EXokVoh79jkm8LCy3A.xXnHeYExGd(6714));
            MsgTiles[7].SetTileKind(3);
            MsgTiles[7].SetBackgroundResId(ThemeCorkBoardResId);
            MsgTiles[7].SetTextColor(Resources.GetColor(ThemeCorkBoardTxtClrId));
            MsgTiles[7].SetPaddingLeft(40);
            MsgTiles[7].SetPaddingTop(40);
            MsgTiles[7].SetPaddingRight(40);
            MsgTiles[7].SetPaddingBottom(40);

            MsgTiles[8] = new App.Styling.CardStyle();
            MsgTiles[8].SetTitle(ttkhap6fItlCkmOJ4w.EXokVoh79jkm8LCy3A.xXnHeYExGd(6736));
            MsgTiles[8].SetBackgroundResId(ThemeCalmIvoryResId);
            MsgTiles[8].SetTextColor(Resources.GetColor(ThemeCalmIvoryTxtClrId));
            MsgTiles[8].SetPaddingLeft(40);
            MsgTiles[8].SetPaddingTop(40);
            MsgTiles[8].SetPaddingRight(40);
            MsgTiles[8].SetPaddingBottom(40);

            MsgTiles[9] = new App.Styling.CardStyle();
            MsgTiles[9].SetTitle(ttkhap6fItlCkmOJ4w.EXokVoh79jkm8LCy3A.xXnHeYExGd(6758));
            MsgTiles[9].SetBackgroundResId(ThemeBrightBlueResId);
            MsgTiles[9].SetTextColor(Resources.GetColor(ThemeBrightBlueTxtClrId));
            MsgTiles[9].SetPaddingLeft(45);
            MsgTiles[9].SetPaddingTop(45);
            MsgTiles[9].SetPaddingRight(45);
            MsgTiles[9].SetPaddingBottom(45);

            MsgTiles[10] = new App.Styling.CardStyle();
            MsgTiles[10].SetTitle(ttkhap6fItlCkmOJ4w.EXokVoh79jkm8LCy3A.xXnHeYExGd(6782));
            MsgTiles[10].SetBackgroundResId(ThemeVintageResId);
            MsgTiles[10].SetTextColor(Resources.GetColor(ThemeVintageTxtClrId));
            MsgTiles[10].SetPaddingLeft(50);
            MsgTiles[10].SetPaddingTop(50);
            MsgTiles[10].SetPaddingRight(50);
            MsgTiles[10].SetPaddingBottom(50);

            MsgTiles[11] = new App.Styling.CardStyle();
            MsgTiles[11].SetTitle(ttkhap6fItlCkmOJ4w.EXokVoh79jkm8LCy3A.xXnHeYExGd(6800));
            MsgTiles[11].SetBackgroundResId(ThemeAngelPinkResId);
            MsgTiles[11].SetTextColor(Resources.GetColor(ThemeAngelPinkTxtClrId));
            MsgTiles[11].SetPaddingLeft(40);
            MsgTiles[11].SetPaddingTop(40);
            MsgTiles[11].SetPaddingRight(40);
            MsgTiles[11].SetPaddingBottom(40);

            MsgTiles[12] = new App.Styling.CardStyle();
            MsgTiles[12].SetTitle(ttkhap6fItlCkmOJ4w.EXokVoh79jkm8LCy3A.xXnHeYExGd(6822));
            MsgTiles[12].SetBackgroundResId(ThemeElegantStripsResId);
            MsgTiles[12].SetTextColor(Resources.GetColor(ThemeElegantStripsTxtClrId));
            MsgTiles[12].SetPaddingLeft(35);
            MsgTiles[12].SetPaddingTop(35);
            MsgTiles[12].SetPaddingRight(35);
            MsgTiles[12].SetPaddingBottom(35);

            MsgTiles[13] = new App.Styling.CardStyle();
            MsgTiles[13].SetTitle(ttkhap6fItlCkmOJ4w.EXokVoh79jkm8LCy3A.xXnHeYExGd(6852));
            MsgTiles[13].SetBackgroundResId(ThemeVibrantResId);
            MsgTiles[13].SetTextColor(Resources.GetColor(ThemeVibrantTxtClrId));
            MsgTiles[13].SetPaddingLeft(40);
            MsgTiles[13].SetPaddingTop(40);
            MsgTiles[13].SetPaddingRight(40);
            MsgTiles[13].SetPaddingBottom(40);

            MsgTiles[14] = new App.Styling.CardStyle();
            MsgTiles[14].SetTitle(ttkhap6fItlCkmOJ4w.EXokVoh79jkm8LCy3A.xXnHeYExGd(6870));
            MsgTiles[14].SetBackgroundResId(ThemeVividResId);
            MsgTiles[14].SetTextColor(Resources.GetColor(ThemeVividTxtClrId));
            MsgTiles[14].SetPaddingLeft(40);
            MsgTiles[14].SetPaddingTop(40);
            MsgTiles[14].SetPaddingRight(40);
            MsgTiles[14].SetPaddingBottom(40);

            MsgTiles[15] = new App.Styling.CardStyle();
            MsgTiles[15].SetTitle(ttkhap6fItlCkmOJ4w.EXokVoh79jkm8LCy3A.xXnHeYExGd(6884));
            MsgTiles[15].SetTileKind(3);
            MsgTiles[15].SetBackgroundResId(ThemeBrickWallResId);
            MsgTiles[15].SetTextColor(Resources.GetColor(ThemeBrickWallTxtClrId));
            MsgTiles[15].SetPaddingLeft(40);
            MsgTiles[15].SetPaddingTop(40);
            MsgTiles[15].SetPaddingRight(40);
            MsgTiles[15].SetPaddingBottom(40);

            MsgTiles[16] = new App.Styling.CardStyle();
            MsgTiles[16].SetTitle(ttkhap6fItlCkmOJ4w.EXokVoh79jkm8LCy3A.xXnHeYExGd(6906));
            MsgTiles[16].SetTileKind(3);
            MsgTiles[16].SetBackgroundResId(ThemeRedLeatherResId);
            MsgTiles[16].SetTextColor(Resources.GetColor(ThemeRedLeatherTxtClrId));
            MsgTiles[16].SetPaddingLeft(40);
            MsgTiles[16].SetPaddingTop(40);
            MsgTiles[16].SetPaddingRight(40);
            MsgTiles[16].SetPaddingBottom(40);
        }

        //
        public void OnKeypadUp() { BtnDone.Visibility = ViewStates.Visible; }

        //
        public void OnKeypadDown()
        {
            // Moving focus to OuterLayout takes it away from EtMessage before the Done button is
            // hidden.
            OuterLayout.RequestFocus();
            BtnDone.Visibility = ViewStates.Gone;
        }

        //
        protected override void OnStop()
        {
            // Temp renders are removed whenever the activity stops, so an image post started after
            // a stop finds no file and fails its existence check.
            base.OnStop();

            if (!string.IsNullOrEmpty(CamBmpFullPath) && System.IO.File.Exists(CamBmpFullPath))
            {
                System.IO.File.Delete(CamBmpFullPath);
            }

            if (!string.IsNullOrEmpty(TmpFullPath) && System.IO.File.Exists(TmpFullPath))
            {
                System.IO.File.Delete(TmpFullPath);
            }
        }

        //
        void OnCamBmpDlgDismissed()
        {
            // Clearing PromptView tells Enable/DisableChildControls and CreatePostImageAsync that
            // the dialog views are gone.
            MsgBox = null;
            PromptView = null;
        }

        //
        private async Task<bool> CreatePostImageAsync()
        {
            // The progress bar stays visible until a successful render hides it; on failure it is
            // left shown, but the caller then dismisses the dialog.
            PbProgress.Visibility = ViewStates.Visible;
            PbProgress.BringToFront();
            DisableChildControls();

            // Builds the same prefixed text as PostTextMessageAsync: prefix, a looked-up
            // separator, then the typed message, so the prefix is baked into the image.
            string msgText = EtMessage.Text;
            if (InstCustomerToken != null && !string.IsNullOrEmpty(InstCustomerToken.MsgPrefix))
            {
                msgText = InstCustomerToken.MsgPrefix + ttkhap6fItlCkmOJ4w.EXokVoh79jkm8LCy3A.xXnHeYExGd(8498) + msgText;
            }

            // draw text over image
            if (CreateTextImage(CamBmpFullPath, msgText, WatermarkIsEnable, MsgTiles[StartIndex]))
            {
                // Reloads the card just written and writes a quality-80 JPEG copy to TmpFullPath;
                // a null decode skips that copy but still counts as success.
                Bitmap bitmap = await Imaging.DecodeBitmapAsync(CamBmpFullPath);
                if (bitmap != null)
                {
                    // Recycle frees the pixel memory right away, and Dispose then releases the
                    // managed wrapper.
                    Imaging.CompressBitmapToFileEx(bitmap, TmpFullPath, Bitmap.CompressFormat.Jpeg, 80);
                    bitmap.Recycle();
                    bitmap.Dispose();
                }

                // Checked after the await because the dialog may have been confirmed or dismissed
                // while decoding, which sets PromptView to null.
                if (PromptView != null)
                {
                    ImageView preview = IvImagePreview;
                    preview.SetImageBitmap(await BitmapFactory.DecodeFileAsync(CamBmpFullPath));
                    IvImagePreview.Visibility = ViewStates.Visible;
                    PbProgress.Visibility = ViewStates.Invisible;
                }

                // Returns true even when the preview was skipped; callers only act on false, by
                // dismissing the dialog.
                EnableChildControls();
                return true;
            }
            else
            {
                // CreateTextImage returned false, so no usable file was written; the toast reuses
                // the same looked-up text as PostImgMessageAsync's missing-file case.
                Android.Widget.Toast.MakeText(this, ttkhap6fItlCkmOJ4w.EXokVoh79jkm8LCy3A.xXnHeYExGd(8750), ToastLength.Short).Show();
                EnableChildControls();
                return false;
            }
        }

        //
        private async Task<bool> PostTextMessageAsync()
        {
            // Assumes the Application is a DortaZa.Application; any other type makes the cast null
            // and the MainAppState access throws.
            ApplicationState appState = (this.Application as DortaZa.Application).MainAppState;
            DortaZa.ProgressIndicator progress = new DortaZa.ProgressIndicator(this, 1, false, false, true, null);
            progress.Show(ttkhap6fItlCkmOJ4w.EXokVoh79jkm8LCy3A.xXnHeYExGd(8236));

            // Get session key
            InitPublicMsg initMsg = new InitPublicMsg(appState.ApiUrl, appState.AppInternalVersion, appState.InstCode);
            // The second argument is passed as true and the third as 45 on every request in this
            // class.
            await initMsg.ExecuteAsync(appState.WebRequestSyncService.WebReq, true, 45);
            // Any code other than 200 stops before a message is built; the toast formats the
            // numeric code into a looked-up template.
            if (initMsg.ResultCode != 200)
            {
                progress.Cancel();
                Android.Widget.Toast.MakeText(this, string.Format(ttkhap6fItlCkmOJ4w.EXokVoh79jkm8LCy3A.xXnHeYExGd(8172), initMsg.ResultCode), ToastLength.Long).Show();
                return false;
            }

            // Create message
            progress.ResetMessage(ttkhap6fItlCkmOJ4w.EXokVoh79jkm8LCy3A.xXnHeYExGd(8286));

            // The text post needs two round trips: InitPublicMsg supplies sessionkey, and only
            // then can SendPublicMsg be built with a header that includes it.
            SendPublicMsg sendMsg = new SendPublicMsg(appState.ApiUrl, appState.AppInternalVersion, appState.InstCode);

            // Defaults are empty strings and group 0; the token fields below replace them only
            // when non-empty or non-zero, so a partial token falls back field by field.
            MessageSession session = new MessageSession
            {
                AppPlatform = 1,
                SessionKey = initMsg.Out.sessionkey,
                MsgGrpId = 0,
                InstKey = string.Empty,
                InstCode = string.Empty
            };

            if (InstCustomerToken != null && !string.IsNullOrEmpty(InstCustomerToken.InstKey))
            {
                session.InstKey = InstCustomerToken.InstKey;
            }
            if (InstCustomerToken != null && !string.IsNullOrEmpty(InstCustomerToken.InstCode))
            {
                session.InstCode = InstCustomerToken.InstCode;
            }
            if (InstCustomerToken != null && InstCustomerToken.MsgGrpId != 0)
            {
                session.MsgGrpId = InstCustomerToken.MsgGrpId;
            }

            // The session travels as JSON encrypted with EncryptSessionString, the counterpart of
            // the decryption used on the intent token in OnCreate.
            string sessionJson = JsonConvert.SerializeObject(session);
            sendMsg.In.msgHeader = Utils.EncryptSessionString(sessionJson);
            sendMsg.In.msgType = ttkhap6fItlCkmOJ4w.EXokVoh79jkm8LCy3A.xXnHeYExGd(5888);

            string msgText = EtMessage.Text;
            if (InstCustomerToken != null && !string.IsNullOrEmpty(InstCustomerToken.MsgPrefix))
            {
                msgText = InstCustomerToken.MsgPrefix + ttkhap6fItlCkmOJ4w.EXokVoh79jkm8LCy3A.xXnHeYExGd(8498) + msgText;
            }
            // The text is UTF-8 encoded and then Base64 encoded; for example the 5 characters
            // "héllo" become 6 bytes and an 8-character Base64 string.
            sendMsg.In.msgTextB64 = System.Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(msgText));

            // Contact Api server
            await sendMsg.ExecuteAsync(appState.WebRequestSyncService.WebReq, true, 45);
            // The progress indicator is closed before the result is checked, so it disappears on
            // both success and failure.
            progress.Cancel();
            if (sendMsg.ResultCode == 200)
            {
                // The success toast uses the Application context because Finish follows at once
                // and the activity is going away.
                Android.Widget.Toast.MakeText(this.Application, ttkhap6fItlCkmOJ4w.EXokVoh79jkm8LCy3A.xXnHeYExGd(8332), ToastLength.Short).Show();
                this.Finish();
                return true;
            }
            else
            {
                // On failure the screen stays open with the text intact, so the user can retry.
                Android.Widget.Toast.MakeText(this, string.Format(ttkhap6fItlCkmOJ4w.EXokVoh79jkm8LCy3A.xXnHeYExGd(8172), sendMsg.ResultCode), ToastLength.Long).Show();
                return false;
            }
        }

        //
        private bool CreateTextImage(string imgFilePath, string text, bool watermarkIsEnable, App.Styling.CardStyle tile)
        {
            // The size is chosen from the character count, the line measure below and four
            // thresholds, each step adding 100 pixels of width and removing 4 points of font size.
            int textLength = text.Length;
            // Deleting every occurrence of the looked-up string and comparing lengths gives
            // occurrences times that string's length.
            int lineCount = text.Length - text.Replace(ttkhap6fItlCkmOJ4w.EXokVoh79jkm8LCy3A.xXnHeYExGd(6930), string.Empty).Length;
            // Example: 250 characters and a measure of 3 pass the 100 and 200 checks only, giving
            // width 600 and font 32; the widest case is 800 wide at font 24.
            int imgWidth = 400;
            int fontSize = 40;

            // Grow the image and shrink the font as the text gets longer
            if (textLength > 100 || lineCount > 5)
            {
                imgWidth += 100;
                fontSize -= 4;
            }
            // The checks are independent, not else-if, so one long text passes every lower
            // threshold as well.
            if (textLength > 200 || lineCount > 10)
            {
                imgWidth += 100;
                fontSize -= 4;
            }
            if (textLength > 300 || lineCount > 15)
            {
                imgWidth += 100;
                fontSize -= 4;
            }
            if (textLength > 400 || lineCount > 20)
            {
                imgWidth += 100;
                fontSize -= 4;
            }

            // Stays false when the bitmap cannot be created or compression fails; the caller
            // treats false as a failed render.
            bool result = false;

            // Paint colour comes from the tile's text colour. The left paint alignment is
            // overridden per line by the layout alignment chosen below.
            TextPaint paint = new TextPaint();
            paint.Color = tile.GetTextColor();
            paint.TextSize = (float)fontSize;
            paint.TextAlign = Paint.Align.Left;
            paint.AntiAlias = true;

            Android.Text.Layout.Alignment alignment;
            // Only the two compared strings change the alignment; the left button's value and any
            // other string fall to AlignNormal.
            if (TextAlign == ttkhap6fItlCkmOJ4w.EXokVoh79jkm8LCy3A.xXnHeYExGd(6936))
            {
                alignment = Android.Text.Layout.Alignment.AlignCenter;
            }
            else if (TextAlign == ttkhap6fItlCkmOJ4w.EXokVoh79jkm8LCy3A.xXnHeYExGd(6952))
            {
                alignment = Android.Text.Layout.Alignment.AlignOpposite;
            }
            else
            {
                alignment = Android.Text.Layout.Alignment.AlignNormal;
            }

            // The text wraps at the image width minus the tile's GetHorizontalPadding value. The image
            // height is then the laid-out text height plus the tile's GetVerticalPadding value, so the
            // bitmap always fits the wrapped text whatever its length.
            StaticLayout textLayout = new StaticLayout(text, paint, imgWidth - tile.GetHorizontalPadding(), alignment, 1f, 5f, true);
            // StaticLayout arguments: line spacing multiplier 1, 5 extra pixels per line, and font
            // padding included, which all add to the height measured here.
            int imgHeight = textLayout.Height + tile.GetVerticalPadding();

            // ARGB_8888 uses 4 bytes per pixel, so an 800 by 1000 card needs about 3.2 MB of pixel
            // memory.
            Bitmap bitmap = Bitmap.CreateBitmap(imgWidth, imgHeight, Bitmap.Config.Argb8888);
            if (bitmap != null)
            {
                using (Canvas canvas = new Canvas(bitmap))
                {
                    // Sets the canvas to the baseline 160 density so drawables and text are not
                    // scaled by the device density.
                    canvas.Density = 160;
                    // Background drawing depends on the tile's GetTileKind value. With 2 the canvas
                    // is filled with a flat colour. With 1 a nine-patch is stretched to the full
                    // image. With 3 the border colour is painted first, then the bitmap is tiled
                    // inside a 7-pixel inset, so the border shows as a frame. Any other value
                    // draws no background.
                    if (tile.GetTileKind() == 2)
                    {
                        canvas.DrawColor(tile.GetBackgroundColor());
                    }
                    else if (tile.GetTileKind() == 1)
                    {
                        using (NinePatchDrawable background = (NinePatchDrawable)Resources.GetDrawable(tile.GetBackgroundResId()))
                        {
                            background.SetBounds(0, 0, imgWidth, imgHeight);
                            background.Draw(canvas);
                        }
                    }
                    else if (tile.GetTileKind() == 3)
                    {
                        canvas.DrawColor(TipTileBorderColor);
                        using (BitmapDrawable background = (BitmapDrawable)Resources.GetDrawable(tile.GetBackgroundResId()))
                        {
                            background.SetBounds(7, 7, imgWidth - 7, imgHeight - 7);
                            background.SetTileModeXY(Shader.TileMode.Repeat, Shader.TileMode.Repeat);
                            background.Draw(canvas);
                        }
                    }

                    // Shifts the origin by the left and top padding so the layout, already
                    // narrowed by the horizontal padding, sits inside the background.
                    canvas.Translate((float)tile.GetPaddingLeft(), (float)tile.GetPaddingTop());
                    textLayout.Draw(canvas);

                    // Written at quality 70 while the canvas is still open; this file is what the
                    // preview and the upload read.
                    result = Imaging.CompressBitmapToFileEx(bitmap, imgFilePath, Bitmap.CompressFormat.Jpeg, 70);
                }

                // Freed here whether or not compression succeeded; paint and layout are disposed
                // after it.
                bitmap.Dispose();
            }

            paint.Dispose();
            textLayout.Dispose();
            return result;
        }

        //
        private async Task<bool> PostImgMessageAsync(string imgFileName, string imgFilePath)
        {
            // 5 M limit for image size
            System.IO.FileInfo fileInfo = new System.IO.FileInfo(imgFilePath);
            // A render that was deleted on stop or never finished leaves no file to send.
            if (!fileInfo.Exists)
            {
                Android.Widget.Toast.MakeText(this, ttkhap6fItlCkmOJ4w.EXokVoh79jkm8LCy3A.xXnHeYExGd(8750), ToastLength.Short).Show();
                return false;
            }
            // 5242880 bytes is 5 × 1024 × 1024. The check runs before the progress dialog or any
            // network call.
            if (fileInfo.Length > 5242880L)
            {
                Android.Widget.Toast.MakeText(this, ttkhap6fItlCkmOJ4w.EXokVoh79jkm8LCy3A.xXnHeYExGd(8632), ToastLength.Long).Show();
                return false;
            }

            // Image posting takes three round trips: upload the bytes, get a session key, then
            // send a message that refers to the uploaded resource.
            ApplicationState appState = (this.Application as DortaZa.Application).MainAppState;

            DortaZa.ProgressIndicator progress = new DortaZa.ProgressIndicator(this, 1, false, false, true, null);
            progress.Show(ttkhap6fItlCkmOJ4w.EXokVoh79jkm8LCy3A.xXnHeYExGd(8710));

            // Resource creation request
            CreateMsgResource createRes = new CreateMsgResource(appState.ApiUrl, appState.AppInternalVersion, appState.InstCode);
            // The entire file is read into memory and Base64 encoded, which grows it by a third; a
            // 5 MB file becomes about 6.7 MB of text.
            createRes.In.b64Data = System.Convert.ToBase64String(System.IO.File.ReadAllBytes(imgFilePath));
            await createRes.ExecuteAsync(appState.WebRequestSyncService.WebReq, true, 45);
            // Only a 200 result that also carries a non-empty postresname leads on; both other
            // paths close the progress indicator and toast the create call's result code.
            if (createRes.ResultCode == 200)
            {
                // The target 'postresname' represents the name of the resource in the server
                if (!string.IsNullOrEmpty(createRes.Out.postresname))
                {
                    // The session step reuses the same progress messages and error handling as
                    // PostTextMessageAsync.
                    progress.ResetMessage(ttkhap6fItlCkmOJ4w.EXokVoh79jkm8LCy3A.xXnHeYExGd(8236));

                    // Get Session Key
                    InitPublicMsg initMsg = new InitPublicMsg(appState.ApiUrl, appState.AppInternalVersion, appState.InstCode);
                    await initMsg.ExecuteAsync(appState.WebRequestSyncService.WebReq, true, 45);
                    if (initMsg.ResultCode != 200)
                    {
                        progress.Cancel();
                        Android.Widget.Toast.MakeText(this, string.Format(ttkhap6fItlCkmOJ4w.EXokVoh79jkm8LCy3A.xXnHeYExGd(8172), initMsg.ResultCode), ToastLength.Long).Show();
                        return false;
                    }

                    // Message creation
                    progress.ResetMessage(ttkhap6fItlCkmOJ4w.EXokVoh79jkm8LCy3A.xXnHeYExGd(8286));

                    SendPublicMsg sendMsg = new SendPublicMsg(appState.ApiUrl, appState.AppInternalVersion, appState.InstCode);

                    // The header is built exactly as in PostTextMessageAsync, so a change to
                    // session fields must be made in both places.
                    MessageSession session = new MessageSession
                    {
                        AppPlatform = 1,
                        SessionKey = initMsg.Out.sessionkey,
                        MsgGrpId = 0,
                        InstKey = string.Empty,
                        InstCode = string.Empty
                    };

                    if (InstCustomerToken != null && !string.IsNullOrEmpty(InstCustomerToken.InstKey))
                    {
                        session.InstKey = InstCustomerToken.InstKey;
                    }
                    if (InstCustomerToken != null && !string.IsNullOrEmpty(InstCustomerToken.InstCode))
                    {
                        session.InstCode = InstCustomerToken.InstCode;
                    }
                    if (InstCustomerToken != null && InstCustomerToken.MsgGrpId != 0)
                    {
                        session.MsgGrpId = InstCustomerToken.MsgGrpId;
                    }

                    string sessionJson = JsonConvert.SerializeObject(session);
                    sendMsg.In.msgHeader = Utils.EncryptSessionString(sessionJson);
                    // The message type comes from a different looked-up entry than the text
                    // post's, and the body text is empty because the content lives in the uploaded
                    // resource.
                    sendMsg.In.msgType = ttkhap6fItlCkmOJ4w.EXokVoh79jkm8LCy3A.xXnHeYExGd(5996);
                    sendMsg.In.msgResId = createRes.Out.postresname;
                    sendMsg.In.msgResName = imgFileName;
                    // Sends a readable size string built from the byte count, not the raw length.
                    sendMsg.In.msgResSize = Utils.GetFileSizeInWord(fileInfo.Length);
                    sendMsg.In.msgTextB64 = "";

                    // Contact Api server
                    await sendMsg.ExecuteAsync(appState.WebRequestSyncService.WebReq, true, 45);
                    progress.Cancel();
                    if (sendMsg.ResultCode == 200)
                    {
                        // After a confirmed send both temp files are removed; on failure they stay
                        // so another attempt can read them.
                        if (System.IO.File.Exists(imgFilePath))
                        {
                            System.IO.File.Delete(imgFilePath);
                        }
                        if (System.IO.File.Exists(this.TmpFullPath))
                        {
                            System.IO.File.Delete(this.TmpFullPath);
                        }
                        Android.Widget.Toast.MakeText(this.Application, ttkhap6fItlCkmOJ4w.EXokVoh79jkm8LCy3A.xXnHeYExGd(8332), ToastLength.Short).Show();
                        this.Finish();
                        return true;
                    }
                    else
                    {
                        Android.Widget.Toast.MakeText(this, string.Format(ttkhap6fItlCkmOJ4w.EXokVoh79jkm8LCy3A.xXnHeYExGd(8172), sendMsg.ResultCode), ToastLength.Long).Show();
                        return false;
                    }
                }
                else
                {
                    // Reached when the create call returned 200 with no resource name.
                    progress.Cancel();
                    Android.Widget.Toast.MakeText(this, string.Format(ttkhap6fItlCkmOJ4w.EXokVoh79jkm8LCy3A.xXnHeYExGd(8172), createRes.ResultCode), ToastLength.Long).Show();
                    return false;
                }
            }
            else
            {
                progress.Cancel();
                Android.Widget.Toast.MakeText(this, string.Format(ttkhap6fItlCkmOJ4w.EXokVoh79jkm8LCy3A.xXnHeYExGd(8172), createRes.ResultCode), ToastLength.Long).Show();
                return false;
            }
        }

        //
        void EtMessage_TextChanged(object sender, Android.Text.TextChangedEventArgs e)
        {
            // The counter shows the raw length, whitespace included, and so does the 5000 limit
            // below.
            TvChar.Text = EtMessage.Text.Length.ToString();

            // Colours and buttons change only on a crossing of the limit: the Enabled check skips
            // the work while the state already matches.
            if (EtMessage.Text.Length <= 5000)
            {
                // At 5001 characters both send buttons are disabled and the counters turn red;
                // going back to 5000 restores gray and enabled.
                if (!BtnSendAsText.Enabled)
                {
                    TvChar.SetTextColor(Android.Graphics.Color.Gray);
                    TvTotal.SetTextColor(Android.Graphics.Color.Gray);
                    BtnSendAsText.Enabled = true;
                    BtnSendAsImage.Enabled = true;
                }
            }
            else
            {
                // Text and image sending share the limit, so both buttons switch together.
                if (BtnSendAsText.Enabled)
                {
                    TvChar.SetTextColor(Android.Graphics.Color.Red);
                    TvTotal.SetTextColor(Android.Graphics.Color.Red);
                    BtnSendAsText.Enabled = false;
                    BtnSendAsImage.Enabled = false;
                }
            }
        }

        //
        private void BtnDone_Click(object sender, System.EventArgs e)
        {
            (GetSystemService(ttkhap6fItlCkmOJ4w.EXokVoh79jkm8LCy3A.xXnHeYExGd(6966)) as InputMethodManager).HideSoftInputFromWindow(EtMessage.WindowToken, HideSoftInputFlags.None);
            // Same steps as OnKeypadDown, plus hiding the soft keyboard through the input method
            // service.
            OuterLayout.RequestFocus();
            BtnDone.Visibility = ViewStates.Gone;
        }

        //
        private void BtnSendAsText_Click(object sender, System.EventArgs e)
        {
            // Whitespace-only text returns before MsgBox is created, which keeps the later
            // SetNegativeButton call from running on an old or null dialog.
            if (!string.IsNullOrEmpty(EtMessage.Text.Trim()))
            {
                (GetSystemService(ttkhap6fItlCkmOJ4w.EXokVoh79jkm8LCy3A.xXnHeYExGd(6966)) as InputMethodManager).HideSoftInputFromWindow(EtMessage.WindowToken, HideSoftInputFlags.None);

                // A fresh confirmation dialog replaces MsgBox each time, with no dismiss callback.
                MsgBox = new SimpleAlertDialog(this, SimpleAlertDlgThemeId, string.Empty, ttkhap6fItlCkmOJ4w.EXokVoh79jkm8LCy3A.xXnHeYExGd(6994), null);
                // MsgBox is cleared before the post starts, so a later MsgBox?.Dismiss in the
                // render handlers does nothing.
                MsgBox.SetPositiveButton(ttkhap6fItlCkmOJ4w.EXokVoh79jkm8LCy3A.xXnHeYExGd(7034), async (s, v) =>
                {
                    MsgBox = null;
                    await PostTextMessageAsync();
                });
            }
            else
            {
                return;
            }

            // Runs only on the path that created the dialog above, since the blank-text path has
            // already returned.
            MsgBox.SetNegativeButton(ttkhap6fItlCkmOJ4w.EXokVoh79jkm8LCy3A.xXnHeYExGd(6544), (s, v) =>
            {
                MsgBox = null;
            });
            // Display is passed true here but false in OnBackPressed; the prompt view argument is
            // null because this dialog has no custom body.
            MsgBox.Display(true, null);
        }

        //
        private void BtnSendAsImage_Click(object sender, EventArgs e)
        {
            // Same whitespace check as the text button, so an image of blank text is never
            // rendered.
            if (string.IsNullOrEmpty(EtMessage.Text.Trim()))
            {
                return;
            }

            (GetSystemService(ttkhap6fItlCkmOJ4w.EXokVoh79jkm8LCy3A.xXnHeYExGd(6966)) as InputMethodManager).HideSoftInputFromWindow(EtMessage.WindowToken, HideSoftInputFlags.None);

            // Dismissing the dialog in any way runs OnCamBmpDlgDismissed, which clears MsgBox and
            // PromptView; confirm and cancel also clear them directly.
            MsgBox = new SimpleAlertDialog(this, SimpleAlertDlgThemeId, string.Empty, ttkhap6fItlCkmOJ4w.EXokVoh79jkm8LCy3A.xXnHeYExGd(7046), OnCamBmpDlgDismissed);
            MsgBox.SetPositiveButton(ttkhap6fItlCkmOJ4w.EXokVoh79jkm8LCy3A.xXnHeYExGd(7034), OnCamBmpDlgAddImageEngrave);
            MsgBox.SetNegativeButton(ttkhap6fItlCkmOJ4w.EXokVoh79jkm8LCy3A.xXnHeYExGd(6544), OnCamBmpDlgDlgCancel);

            // Inflate prompt
            LayoutInflater inflator = LayoutInflater.From(this);
            // A new prompt view is inflated every time, so all dialog widgets below are looked up
            // again and handlers are attached to the new instances.
            PromptView = inflator.Inflate(PromptViewResId, null);

            // Set variables
            PbProgress = PromptView.FindViewById<ProgressBar>(PbProgressResId);
            // The progress bar starts shown and the preview hidden; nothing in this method
            // renders, so that state stays until CreatePostImageAsync runs.
            PbProgress.Visibility = ViewStates.Visible;

            IvImagePreview = PromptView.FindViewById<ImageView>(PreviewImageResId);
            IvImagePreview.Visibility = ViewStates.Invisible;

            // Set image size
            int imgSize = 30 * KeyBrdHgt / 100;

            // A finite obj should not be less than 100 px
            if (imgSize < 100) imgSize = 100;

            // A finite obj should not be greater than 400 px
            if (imgSize > 400) imgSize = 400;

            // Example: a 1920-pixel display gives 576, capped to 400; a 300-pixel display gives
            // 90, raised to 100.
            IvImagePreview.LayoutParameters = new FrameLayout.LayoutParams(imgSize, imgSize);

            ChkWatermark = PromptView.FindViewById<CheckBox>(ChkWatermarkResId);
            // The chained assignment gives the checkbox's Enabled and Checked and
            // WatermarkIsEnable all the value of IsSpinnerChanged.
            ChkWatermark.Enabled = WatermarkIsEnable = ChkWatermark.Checked = IsSpinnerChanged;
            SbWatermark = PromptView.FindViewById<SeekBar>(SbWatermarkResId);
            // Restores the last in-memory seek position; the preference saved on confirm is not
            // read back here.
            SbWatermark.Progress = Watermarkprogress;

            // Allow user to enable/disable following widgets once ChkWatermark widget was checked
            if (ChkWatermark.Enabled)
            {
                ChkWatermark.CheckedChange += ChkWatermark_CheckedChange;
                SbWatermark.StopTrackingTouch += SbWatermark_StopTrackingTouch;
            }
            else
            {
                ChkWatermark.Clickable = false; // without this, it can still allow user to click on checkbox.
                SbWatermark.Enabled = false;
                SbWatermark.Clickable = false;  // without this, it still allow you to drag the seekbar
                LlWatermark = PromptView.FindViewById<LinearLayout>(LlWatermarkResId);
                LlWatermark.Visibility = ViewStates.Gone;
                LlWatermark.Clickable = true;
                LlWatermark.Click += LlWatermark_Click;
            }

            // Prepare tile spinner
            SpnWatermarkList = PromptView.FindViewById<Spinner>(SpinnerResId);
            // The spinner's items come from the string array AdapterDataResId, whose order must
            // match MsgTiles.
            Adapter = ArrayAdapter.CreateFromResource(this, AdapterDataResId, AdapterViewResId);
            Adapter.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);
            SpnWatermarkList.Adapter = Adapter;

            // Defaults to tile 1 when no saved title exists or none matches; the loop stops at the
            // first tile whose title equals the saved one.
            StartIndex = 1;
            // The preference group and key are looked-up strings; OnCamBmpDlgAddImageEngrave
            // writes the same key with the confirmed tile's title.
            string tileName = PlatformUtils.GetStringPreference(ttkhap6fItlCkmOJ4w.EXokVoh79jkm8LCy3A.xXnHeYExGd(2902), ttkhap6fItlCkmOJ4w.EXokVoh79jkm8LCy3A.xXnHeYExGd(7090), string.Empty);
            if (!string.IsNullOrEmpty(tileName))
            {
                for (int i = 0; i < MsgTiles.Length; i++)
                {
                    if (MsgTiles[i].GetTitle() == tileName)
                    {
                        StartIndex = i;
                        break;
                    }
                }
            }

            // The selection is set before the ItemSelected handler is attached, so this call does
            // not go through SpnWatermarkList_ItemSelected.
            SpnWatermarkList.SetSelection(StartIndex);

            // Respond when user changes spinner selection
            SpnWatermarkList.ItemSelected += SpnWatermarkList_ItemSelected;

            // Alignment starts at left on every opening, while the tile choice is restored from
            // preferences.
            BtnLeftCustom = PromptView.FindViewById<ImageButton>(LeftBtnResId);
            // Left alignment starts highlighted, and TextAlign is reset to match it.
            TextAlign = ttkhap6fItlCkmOJ4w.EXokVoh79jkm8LCy3A.xXnHeYExGd(8882);
            // Only the left button gets the highlight here; the centre and right buttons are fresh
            // views with no filter yet.
            BtnLeftCustom.SetColorFilter(BtnColor);
            BtnLeftCustom.Click += BtnLeftCustom_Click;

            BtnCenterCustom = PromptView.FindViewById<ImageButton>(CenterBtnResId);
            BtnCenterCustom.Click += BtnCenterCustom_Click;

            BtnRightCustom = PromptView.FindViewById<ImageButton>(RightBtnResId);
            BtnRightCustom.Click += BtnRightCustom_Click;

            // The inflated prompt view becomes the dialog body.
            MsgBox.Display(true, PromptView);
        }

        //
        async void OnCamBmpDlgAddImageEngrave(object sender, Android.Content.DialogClickEventArgs eventArgs)
        {
            // Cleared before the upload starts, so render handlers that finish later skip the
            // dialog views and their Dismiss calls do nothing.
            MsgBox = null;
            PromptView = null;

            // Stores the chosen tile's title, not its index, so a reorder of MsgTiles still
            // restores by name.
            PlatformUtils.SetStringPreference(ttkhap6fItlCkmOJ4w.EXokVoh79jkm8LCy3A.xXnHeYExGd(2902), ttkhap6fItlCkmOJ4w.EXokVoh79jkm8LCy3A.xXnHeYExGd(7090), MsgTiles[StartIndex].GetTitle());
            // The seek bar position is saved only with the watermark on, so turning it off keeps
            // the earlier saved value.
            if (WatermarkIsEnable)
            {
                PlatformUtils.SetIntPreference(ttkhap6fItlCkmOJ4w.EXokVoh79jkm8LCy3A.xXnHeYExGd(2902), ttkhap6fItlCkmOJ4w.EXokVoh79jkm8LCy3A.xXnHeYExGd(8828), Watermarkprogress);
            }

            // Uploads whatever is currently in CamBmpFullPath, which is the last successful
            // render; the resource name uses the same suffix as that file.
            await PostImgMessageAsync(BmpFileName + ttkhap6fItlCkmOJ4w.EXokVoh79jkm8LCy3A.xXnHeYExGd(6462), CamBmpFullPath);
        }

        //
        void OnCamBmpDlgDlgCancel(object sender, Android.Content.DialogClickEventArgs eventArgs)
        {
            // Cancel clears the same state as any other dismissal.
            OnCamBmpDlgDismissed();
        }

        //
        async void ChkWatermark_CheckedChange(object sender, CompoundButton.CheckedChangeEventArgs e)
        {
            // The seek bar follows the checkbox straight away, then the card is rendered again
            // with the new state.
            WatermarkIsEnable = e.IsChecked;
            SbWatermark.Enabled = WatermarkIsEnable;
            // A failed render closes the whole dialog instead of leaving a stale preview.
            if (!await CreatePostImageAsync())
            {
                MsgBox?.Dismiss();
            }
        }

        //
        async void SbWatermark_StopTrackingTouch(object sender, SeekBar.StopTrackingTouchEventArgs e)
        {
            // Reads the position only when the drag ends, so there is one render per drag and not
            // one per step.
            Watermarkprogress = e.SeekBar.Progress;
            if (!await CreatePostImageAsync())
            {
                MsgBox?.Dismiss();
            }
        }

        //
        void LlWatermark_Click(object sender, EventArgs e)
        {
            // Toast shown centred for the hidden watermark row's click handler.
            Android.Widget.Toast t = Android.Widget.Toast.MakeText(this, ttkhap6fItlCkmOJ4w.EXokVoh79jkm8LCy3A.xXnHeYExGd(7126), ToastLength.Short);
            t.SetGravity(GravityFlags.Center, 0, 0);
            t.Show();
        }

        //
        async void SpnWatermarkList_ItemSelected(object sender, AdapterView.ItemSelectedEventArgs e)
        {
            // The spinner position becomes the MsgTiles index directly, then the card is rendered
            // with that tile.
            StartIndex = e.Position;
            if (!await CreatePostImageAsync())
            {
                MsgBox?.Dismiss();
            }
        }

        //
        async void BtnLeftCustom_Click(object sender, EventArgs e)
        {
            // Each alignment button sets TextAlign, moves the highlight to itself, clears the
            // other two and renders again.
            TextAlign = ttkhap6fItlCkmOJ4w.EXokVoh79jkm8LCy3A.xXnHeYExGd(8882);
            BtnLeftCustom.SetColorFilter(BtnColor);
            // The ColorFilter cast picks the overload that removes the filter, instead of another
            // SetColorFilter overload.
            BtnCenterCustom.SetColorFilter((ColorFilter)null);
            BtnRightCustom.SetColorFilter((ColorFilter)null);
            if (!await CreatePostImageAsync())
            {
                MsgBox?.Dismiss();
            }
        }

        //
        async void BtnCenterCustom_Click(object sender, EventArgs e)
        {
            TextAlign = ttkhap6fItlCkmOJ4w.EXokVoh79jkm8LCy3A.xXnHeYExGd(6936);
            BtnCenterCustom.SetColorFilter(BtnColor);
            BtnLeftCustom.SetColorFilter((ColorFilter)null);
            BtnRightCustom.SetColorFilter((ColorFilter)null);
            if (!await CreatePostImageAsync())
            {
                MsgBox?.Dismiss();
            }
        }

        //
        async void BtnRightCustom_Click(object sender, EventArgs e)
        {
            TextAlign = ttkhap6fItlCkmOJ4w.EXokVoh79jkm8LCy3A.xXnHeYExGd(6952);
            BtnRightCustom.SetColorFilter(BtnColor);
            BtnLeftCustom.SetColorFilter((ColorFilter)null);
            BtnCenterCustom.SetColorFilter((ColorFilter)null);
            if (!await CreatePostImageAsync())
            {
                MsgBox?.Dismiss();
            }
        }

    }
}
