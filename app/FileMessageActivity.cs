using Android.App;
using Android.OS;
using AppLib;

namespace DortaZaApp
{
	/// <summary>Sends a picked file as a message (the base screen looks up no views).</summary>
	[Activity(Label = "@string/app_name")]
	public class FileMessageActivity : FileMessageBase
	{
		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			if (IsFinishing)
				return;
			Init();
		}
	}
}
