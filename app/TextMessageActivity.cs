using Android.App;
using Android.OS;
using Android.Widget;
using AppLib;

namespace DortaZaApp
{
	/// <summary>Composes a text message, sent as text or as an image of a tile.</summary>
	[Activity(Label = "@string/app_name")]
	public class TextMessageActivity : TextMessageBase
	{
		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			// When the base has already called Finish, the layout is not set and Init is never
			// reached.
			if (IsFinishing)
				return;
			SetContentView(Resource.Layout.text_message);
			OuterLayout = FindViewById<LinearLayout>(Resource.Id.outer_layout);
			EtMessage = FindViewById<TextMessageEditText>(Resource.Id.et_message);
			TvFor = FindViewById<TextView>(Resource.Id.tv_for);
			TvChar = FindViewById<TextView>(Resource.Id.tv_char);
			TvTotal = FindViewById<TextView>(Resource.Id.tv_total);
			BtnDone = FindViewById<Button>(Resource.Id.btn_done);
			BtnCancel = FindViewById<Button>(Resource.Id.btn_cancel);
			BtnSendAsText = FindViewById<Button>(Resource.Id.btn_send_as_text);
			BtnSendAsImage = FindViewById<Button>(Resource.Id.btn_send_as_image);

			// These are handed over as ids rather than views. FindViewById here searches only the
			// text_message layout.
			PromptViewResId = Resource.Layout.text_message_prompt;
			PbProgressResId = Resource.Id.pb_progress;
			PreviewImageResId = Resource.Id.iv_preview;
			ChkWatermarkResId = Resource.Id.chk_watermark;
			SbWatermarkResId = Resource.Id.sb_watermark;
			LlWatermarkResId = Resource.Id.ll_watermark;
			SpinnerResId = Resource.Id.spn_tiles;
			AdapterDataResId = Resource.Array.msg_tiles;
			AdapterViewResId = Resource.Layout.tile_item;
			LeftBtnResId = Resource.Id.btn_align_left;
			CenterBtnResId = Resource.Id.btn_align_center;
			RightBtnResId = Resource.Id.btn_align_right;
			// BtnColor and TipTileBorderColor hold resolved colour values. The theme TxtClrId
			// fields below hold colour resource ids instead.
			BtnColor = Resources.GetColor(Resource.Color.accent);
			TipTileBorderColor = Resources.GetColor(Resource.Color.tile_border);

			// Each theme pairs a background drawable with its text colour id.
			ThemeYellowNoteResId = Resource.Drawable.yellow_note;
			ThemeYellowNoteTxtClrId = Resource.Color.yellow_note_text;
			ThemeBlueNoteResId = Resource.Drawable.blue_note;
			ThemeBlueNoteTxtClrId = Resource.Color.blue_note_text;
			ThemeGreenNoteResId = Resource.Drawable.green_note;
			ThemeGreenNoteTxtClrId = Resource.Color.green_note_text;
			ThemeClassicBoardResId = Resource.Drawable.classic_board;
			ThemeClassicBoardTxtClrId = Resource.Color.classic_board_text;
			// The two boards get no text colour id, since Resource.Color defines none for them.
			ThemeBlackBoardResId = Resource.Drawable.black_board;
			ThemeGreenBoardResId = Resource.Drawable.green_board;
			ThemeCorkBoardResId = Resource.Drawable.cork_board;
			ThemeCorkBoardTxtClrId = Resource.Color.cork_board_text;
			ThemeCalmIvoryResId = Resource.Drawable.calm_ivory;
			ThemeCalmIvoryTxtClrId = Resource.Color.calm_ivory_text;
			ThemeBrightBlueResId = Resource.Drawable.bright_blue;
			ThemeBrightBlueTxtClrId = Resource.Color.bright_blue_text;
			ThemeVintageResId = Resource.Drawable.vintage;
			ThemeVintageTxtClrId = Resource.Color.vintage_text;
			ThemeAngelPinkResId = Resource.Drawable.angel_pink;
			ThemeAngelPinkTxtClrId = Resource.Color.angel_pink_text;
			ThemeElegantStripsResId = Resource.Drawable.elegant_strips;
			ThemeElegantStripsTxtClrId = Resource.Color.elegant_strips_text;
			ThemeVibrantResId = Resource.Drawable.vibrant;
			ThemeVibrantTxtClrId = Resource.Color.vibrant_text;
			ThemeVividResId = Resource.Drawable.vivid;
			ThemeVividTxtClrId = Resource.Color.vivid_text;
			ThemeBrickWallResId = Resource.Drawable.brick_wall;
			ThemeBrickWallTxtClrId = Resource.Color.brick_wall_text;
			ThemeRedLeatherResId = Resource.Drawable.red_leather;
			ThemeRedLeatherTxtClrId = Resource.Color.red_leather_text;

			// This cast relies on the app's Application being a DortaZa.Application, as
			// MainApplication is. Its OnCreate, which sets MainAppState, runs before any activity
			// is created.
			TempStoragePath = ((DortaZa.Application)Application).MainAppState.TempStoragePath;
			// Init comes last, after every field above has been set.
			Init();
		}
	}
}
