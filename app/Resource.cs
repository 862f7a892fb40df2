// The app's resource ids, in the form of a generated Resource.designer.cs: they match Resources/layout/*.xml,
// Resources/values/*.xml and Resources/drawable/.
namespace DortaZaApp
{
	public partial class Resource
	{
		public partial class Array
		{
			/// <summary>
			/// Ids take aapt's 0xPPTTEEEE form: package 0x7f, one type byte per class (array 03,
			/// colour 05, drawable 07), then the entry index. These are const, so another assembly
			/// that uses them keeps the old values until it is rebuilt.
			/// </summary>
			public const int msg_tiles = 0x7f030000;
		}

		public partial class Color
		{
			/// <summary>
			/// Each _text colour goes with the drawable of the same name without the suffix.
			/// </summary>
			public const int accent = 0x7f050000;
			public const int tile_border = 0x7f050001;
			public const int yellow_note_text = 0x7f050002;
			public const int blue_note_text = 0x7f050003;
			public const int green_note_text = 0x7f050004;
			public const int classic_board_text = 0x7f050005;
			public const int cork_board_text = 0x7f050006;
			public const int calm_ivory_text = 0x7f050007;
			public const int bright_blue_text = 0x7f050008;
			public const int vintage_text = 0x7f050009;
			public const int angel_pink_text = 0x7f05000a;
			public const int elegant_strips_text = 0x7f05000b;
			public const int vibrant_text = 0x7f05000c;
			public const int vivid_text = 0x7f05000d;
			public const int brick_wall_text = 0x7f05000e;
			public const int red_leather_text = 0x7f05000f;
		}

		public partial class Drawable
		{
			public const int yellow_note = 0x7f070000;
			public const int blue_note = 0x7f070001;
			public const int green_note = 0x7f070002;
			public const int classic_board = 0x7f070003;
			/// <summary>
			/// black_board and green_board have no _text colour, so TextMessageActivity gives those
			/// two themes only a drawable.
			/// </summary>
			public const int black_board = 0x7f070004;
			public const int green_board = 0x7f070005;
			public const int cork_board = 0x7f070006;
			public const int calm_ivory = 0x7f070007;
			public const int bright_blue = 0x7f070008;
			public const int vintage = 0x7f070009;
			public const int angel_pink = 0x7f07000a;
			public const int elegant_strips = 0x7f07000b;
			public const int vibrant = 0x7f07000c;
			public const int vivid = 0x7f07000d;
			public const int brick_wall = 0x7f07000e;
			public const int red_leather = 0x7f07000f;
		}

		public partial class Id
		{
			/// <summary>
			/// Each id must match an android:id in the layouts. Android's FindViewById gives null
			/// for an id that is not in the content view.
			/// </summary>
			public const int erp_container = 0x7f080000;
			public const int erp_web_view = 0x7f080001;
			public const int doc_viewer = 0x7f080002;
			public const int iv_prompt = 0x7f080003;
			public const int outer_layout = 0x7f080004;
			public const int tv_for = 0x7f080005;
			public const int et_message = 0x7f080006;
			public const int tv_char = 0x7f080007;
			public const int tv_total = 0x7f080008;
			public const int btn_done = 0x7f080009;
			public const int btn_cancel = 0x7f08000a;
			public const int btn_send_as_text = 0x7f08000b;
			public const int btn_send_as_image = 0x7f08000c;
			public const int pb_progress = 0x7f08000d;
			public const int iv_preview = 0x7f08000e;
			public const int spn_tiles = 0x7f08000f;
			public const int btn_align_left = 0x7f080010;
			public const int btn_align_center = 0x7f080011;
			public const int btn_align_right = 0x7f080012;
			public const int ll_watermark = 0x7f080013;
			public const int chk_watermark = 0x7f080014;
			public const int sb_watermark = 0x7f080015;
		}

		public partial class Layout
		{
			/// <summary>
			/// Each layout id names a file in Resources/layout, for example doc_viewer.xml.
			/// </summary>
			public const int main = 0x7f0b0000;
			public const int doc_viewer = 0x7f0b0001;
			public const int gallery_prompt = 0x7f0b0002;
			public const int text_message = 0x7f0b0003;
			public const int text_message_prompt = 0x7f0b0004;
			public const int tile_item = 0x7f0b0005;
		}

		public partial class String
		{
			public const int app_name = 0x7f0f0000;
			public const int done = 0x7f0f0001;
			public const int cancel = 0x7f0f0002;
			public const int send_as_text = 0x7f0f0003;
			public const int send_as_image = 0x7f0f0004;
			public const int msg_limit = 0x7f0f0005;
			public const int watermark = 0x7f0f0006;
		}
	}
}
