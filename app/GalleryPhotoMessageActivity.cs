using Android.App;
using Android.OS;
using AppLib;

namespace DortaZaApp
{
	/// <summary>Sends a photo from the gallery as a message.</summary>
	[Activity(Label = "@string/app_name")]
	public class GalleryPhotoMessageActivity : GalleryPhotoMessageBase
	{
		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			if (IsFinishing)
				return;
			ImagePostPromptResId = Resource.Layout.gallery_prompt;
			ImgPromptResId = Resource.Id.iv_prompt;
			Init();
		}
	}
}
