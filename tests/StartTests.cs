using System;
using System.IO;
using System.Text;
using AppLib;
using DortaZaApp;
using StandIn;
using Xunit;

namespace Tests
{
	public class StartTests
	{
		// Job 30: the app launches on the device with its state built, the launcher hosts the ERP fragment, and the
		// launcher's four intents start the four screens, each set up by its Init.
		[Fact]
		public void AppLaunchesWithErpFragmentAndItsIntentsReachTheFourScreens()
		{
			var output = AppContext.BaseDirectory;
			Device.Boot(typeof(MainApplication), typeof(Resource), Path.Combine(output, "Resources"), Path.Combine(output, "Assets"));
			var state = ((DortaZa.Application)Device.Application).MainAppState;
			Assert.IsType<InstituteDal>(state.InstDal);
			Assert.All(new[] { state.TempStoragePath, state.MessageFilesPath, state.ThumbnailImagesPath }, d => Assert.True(Directory.Exists(d)));

			var main = (MainActivity)Device.Launch(typeof(MainActivity));
			Device.WaitIdle();
			Assert.Same(main.Erp, main.SupportFragmentManager.FindFragmentById(Resource.Id.erp_container));
			Assert.Same(main, main.Erp.RootActivity);
			Assert.Equal(state.AppUrl + "/app/index.html#home", main.Erp.WebSource);

			var url = "file:///android_asset/www/filereader.html";
			Device.RunOnUi(() => main.Erp.OpenUrlInDocViewer(Convert.ToBase64String(Encoding.UTF8.GetBytes(url))));
			Device.WaitIdle();
			var doc = Assert.IsType<DocViewerActivity>(Device.CurrentActivity);
			Assert.Equal(url, doc.Dv.Url);
			Assert.Contains("could not be loaded", doc.Dv.PageContent);
			Device.PressBack();
			Device.WaitIdle();

			var text = Assert.IsType<TextMessageActivity>(Device.StartActivity(main.GetTextMessageIntent()));
			Assert.Same(text, text.EtMessage.Screen);
			Assert.Equal(Android.Views.ViewStates.Gone, text.BtnDone.Visibility);
			Device.PressBack();
			Device.WaitIdle();

			var gallery = Assert.IsType<GalleryPhotoMessageActivity>(Device.StartActivity(main.GetGalleryPhotoMessageIntent()));
			Assert.Equal(state.TempStoragePath, gallery.TempStoragePath);
			Device.WaitIdle();

			var picks = Plugin.FilePicker.CrossFilePicker.PickCount;
			var file = Assert.IsType<FileMessageActivity>(Device.StartActivity(main.GetFileMessageIntent()));
			Assert.Equal(state.TempStoragePath, file.TempStoragePath);
			Device.WaitIdle();
			Assert.Equal(picks + 1, Plugin.FilePicker.CrossFilePicker.PickCount);
			Assert.Same(main, Device.CurrentActivity);
			Assert.Empty(Device.Crashes);
		}
	}
}
