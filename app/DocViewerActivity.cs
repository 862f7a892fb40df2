using Android.App;
using Android.OS;
using Android.Webkit;
using AppLib;

namespace DortaZaApp
{
	/// <summary>Shows the document whose URL the intent carries.</summary>
	[Activity(Label = "@string/app_name")]
	public class DocViewerActivity : DocViewerBase
	{
		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			SetContentView(Resource.Layout.doc_viewer);
			// This lookup works only after SetContentView, since FindViewById searches the
			// inflated layout.
			Dv = FindViewById<WebView>(Resource.Id.doc_viewer);
			InitViewer();
		}
	}
}
