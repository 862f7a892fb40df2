using System;
using System.IO;
using Android.App;
using AppLib;
using DortaZa;

namespace DortaZaApp
{
	/// <summary>The app: builds its state (institution, version, folders, push ids, local database) when it starts.</summary>
	[Application(Label = "@string/app_name")]
	public class MainApplication : DortaZa.Application
	{
		public override void OnCreate()
		{
			base.OnCreate();
			var files = PlatformUtils.GetAppDataDirectoryPath();
			var state = new ApplicationState
			{
				InstCode = "demo",
				AppInternalVersion = 1,
				PackageName = this.PackageName,
				MainActivityName = typeof(MainActivity).FullName,
				TempStoragePath = Folder(files, "temp"),
				MessageFilesPath = Folder(files, "messages"),
				ThumbnailImagesPath = Folder(files, "thumbnails"),
				GcmId1 = "100000000001",
				GcmId2 = "demo",
				PNGeneral = "general",
				PKGcmToken = "GcmToken",
				PKInstallationId = "InstallationId",
			};
			MainAppState = state;
			var dal = new InstituteDal();
			state.InstDal = dal;
			// A failed database setup is only logged, so startup continues with InstDal already
			// set.
			try
			{
				dal.InitializeDb();
			}
			catch (Exception e)
			{
				Android.Util.Log.Warn("MainApplication", "InitializeDb failed: " + e.Message);
			}
		}

		/// <summary>
		/// CreateDirectory also makes missing parents, does nothing when the folder exists, and
		/// returns the absolute path.
		/// </summary>
		static string Folder(string parent, string name) => Directory.CreateDirectory(Path.Combine(parent, name)).FullName;
	}
}
