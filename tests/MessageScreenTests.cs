using System;
using System.IO;
using System.Linq;
using Android.App;
using Android.Content;
using AppLib;
using DortaZa;
using DortaZaApp;
using Plugin.FilePicker;
using Plugin.FilePicker.Abstractions;
using StandIn;
using Xunit;

namespace Tests
{
	public class MessageScreenTests
	{
		/// <summary>
		/// MsgPrefix must appear as the first line of the confirm question.
		/// </summary>
		const string GoodToken = "{\"MsgGrpId\":7,\"MsgPrefix\":\"To 3B\",\"InstKey\":\"key1\",\"InstCode\":\"inst1\"}";

		static void BootApp()
		{
			Device.Boot(typeof(MainApplication), typeof(Resource), Path.Combine(AppContext.BaseDirectory, "Resources"));
		}

		static Android.App.Activity Start(Type screen, string token)
		{
			var activity = Device.StartActivity(new Intent(Android.App.Application.Context, screen).PutExtra("token", token));
			Device.WaitIdle();
			return activity;
		}

		/// <summary>
		/// Picked files are copied here, so copies are looked for under this folder.
		/// </summary>
		static string TempFolder => ((DortaZa.Application)Android.App.Application.Context).MainAppState.TempStoragePath;

		// Job 21: token, permission, picked file copied to temp, confirm with prefix, Cancel, 10 MB limit, send reaches the web API.
		[Fact]
		public void FileScreenPicksConfirmsLimitsAndSends()
		{
			BootApp();
			// An unreadable token toasts and ends the screen before any permission is asked.
			var broken = Start(typeof(FileMessageActivity), "not a token");
			Assert.Equal(new[] { Resource1.msg_error_msgdata_format_wrong }, Screen.Toasts);
			Assert.True(broken.IsDestroyed);
			Assert.Empty(Device.PermissionRequests);

			Device.DeniedPermissions.Add(Android.Manifest.Permission.ReadExternalStorage);
			var refused = Start(typeof(FileMessageActivity), Utils.EncryptSessionString(GoodToken));
			Assert.Equal(Resource1.permission_denied_readwrite_extstorage, Screen.Toasts.Last());
			Assert.True(refused.IsDestroyed);
			Device.DeniedPermissions.Clear();
			Device.PermissionRequests.Clear();

			CrossFilePicker.NextPick = new FileData("notes.txt", new byte[] { 1, 2, 3 });
			var screen = Start(typeof(FileMessageActivity), Utils.EncryptSessionString(GoodToken));
			// Only this screen's request remains, because the refused attempt's requests were
			// cleared.
			Assert.Equal(new[] { Android.Manifest.Permission.ReadExternalStorage }, Device.PermissionRequests.Single());
			var copy = Path.Combine(TempFolder, "notes.txt");
			Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(copy));
			var dialog = Screen.TopDialog;
			Assert.Equal("To 3B\nSend file: notes.txt ?", dialog.Message);
			// The user visits another app and comes back: the question is still there.
			Device.RunOnUi(() => screen.StartActivityForResult(new Intent(Intent.ActionView, Android.Net.Uri.Parse("https://example.com/")), 9));
			Device.WaitIdle();
			Assert.Same(dialog, Screen.TopDialog);
			dialog.Tap("Cancel");
			Device.WaitIdle();
			Assert.True(screen.IsDestroyed);

			// A name given with a folder part is copied into temp storage under its name alone.
			CrossFilePicker.NextPick = new FileData("Documents/report.txt", new byte[] { 4 });
			screen = Start(typeof(FileMessageActivity), Utils.EncryptSessionString(GoodToken));
			Assert.Equal(new byte[] { 4 }, File.ReadAllBytes(Path.Combine(TempFolder, "report.txt")));
			Assert.Equal("To 3B\nSend file: report.txt ?", Screen.TopDialog.Message);
			Screen.TopDialog.Tap("Cancel");
			Device.WaitIdle();

			// 10 × 1024 × 1024 = 10485760, so 10485761 bytes is one byte over the limit. The
			// refused copy is deleted.
			CrossFilePicker.NextPick = new FileData("big.bin", new byte[10485761]);
			screen = Start(typeof(FileMessageActivity), Utils.EncryptSessionString(GoodToken));
			Screen.TopDialog.Tap("Send");
			Device.WaitIdle();
			Assert.Equal(Resource1.file_size_exceed_country_limit, Screen.Toasts.Last());
			Assert.False(File.Exists(Path.Combine(TempFolder, "big.bin")));

			CrossFilePicker.NextPick = new FileData("small.bin", new byte[10]);
			screen = Start(typeof(FileMessageActivity), Utils.EncryptSessionString(GoodToken));
			Screen.TopDialog.Tap("Send");
			// Taken before waiting, while the upload is still running.
			var progress = Screen.Dialogs.OfType<ProgressDialog>().Last();
			Assert.Equal(Resource1.file_upload_in_progress, progress.Message);
			Device.WaitIdle();
			Assert.False(progress.IsShowing);
			Assert.Empty(Device.Crashes);
		}

		// Job 20: token read, read permission asked, chooser opened, the picked image's URI resolved to its file.
		[Fact]
		public void PhotoScreenAsksPermissionOpensChooserAndResolvesPick()
		{
			BootApp();
			var broken = Start(typeof(GalleryPhotoMessageActivity), "not a token");
			Assert.Single(Screen.Toasts);
			Assert.True(broken.IsDestroyed);
			Assert.Empty(Device.PermissionRequests);

			var photo = Path.Combine(Device.DataDir, "sdcard", "DCIM", "photo.jpg");
			Directory.CreateDirectory(Path.GetDirectoryName(photo));
			File.WriteAllBytes(photo, new byte[] { 0xFF, 0xD8, 0xFF, 0xD9 });
			var uri = Device.AddToMediaStore(photo);
			// Queued before the start, so the chooser answers with this pick at once.
			Device.ActivityAnswers.Enqueue(new ActivityAnswer(Result.Ok, new Intent().SetData(uri)));
			var screen = Start(typeof(GalleryPhotoMessageActivity), Utils.EncryptSessionString(GoodToken));
			Assert.Single(Device.PermissionRequests);
			var chooser = Device.HandedToOtherApps.Single();
			Assert.Equal(Intent.ActionChooser, chooser.Action);
			Assert.NotNull(chooser.GetParcelableExtra(Intent.ExtraIntent));
			// The answer was used up by the chooser.
			Assert.Empty(Device.ActivityAnswers);
			Assert.Equal(photo, FileUtils.GetAbsoluteFilePathFromUri(uri, (DortaZa.Activity)screen));
			Assert.DoesNotContain("加载图片失败！", Screen.Toasts);
			Assert.Empty(Device.Crashes);
		}
	}
}
