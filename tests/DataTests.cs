using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Android.Content;
using Android.Support.V4.Content;
using AppLib;
using DortaZa;
using Xunit;
using Constants = AppLib.Constants;
using Hidden = ttkhap6fItlCkmOJ4w.EXokVoh79jkm8LCy3A;

namespace Tests
{
	/// <summary>The app as the data side joins it: its state with folders, storage id and the local database.</summary>
	public class DataApp : DortaZa.Application
	{
		public List<(string Post, int State)> Progress = new List<(string, int)>();

		public override void OnCreate()
		{
			base.OnCreate();
			string Folder(string name) => Directory.CreateDirectory(Path.Combine(PlatformUtils.GetAppDataDirectoryPath(), name)).FullName;
			MainAppState = new ApplicationState
			{
				InstCode = "demo", AppInternalVersion = 1, StorageId = "s1", InstDal = new InstituteDal(),
				TempStoragePath = Folder("temp"), MessageFilesPath = Folder("messages"), ThumbnailImagesPath = Folder("thumbs"),
				OnPostDownloadProgress = (post, state) => { lock (Progress) Progress.Add((post, state)); },
			};
		}
	}

	/// <summary>Records the broadcasts it gets.</summary>
	public class DataCatcher : BroadcastReceiver
	{
		public readonly List<Intent> Got = new List<Intent>();
		public override void OnReceive(Context context, Intent intent) { lock (Got) Got.Add(intent); }
		public List<Intent> Of(string action) { lock (Got) return Got.Where(i => i.Action == action).ToList(); }
	}

	/// <summary>A loopback HTTP server on a free port; the handler answers each request.</summary>
	sealed class DataServer : IDisposable
	{
		readonly HttpListener listener = new HttpListener();
		public readonly string Url;
		public readonly ConcurrentDictionary<string, int> Hits = new ConcurrentDictionary<string, int>();

		public DataServer(Action<HttpListenerContext, int> handle)
		{
			// HttpListener needs an explicit port in its prefix, so a throwaway listener on port 0
			// picks a free one and is stopped before HttpListener takes it.
			var probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			Url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
			probe.Stop();
			listener.Prefixes.Add(Url);
			listener.Start();
			new Thread(() =>
			{
				try
				{
					while (true)
					{
						// Once Dispose closes the listener, GetContext throws, and the outer catch
						// ends this background thread quietly.
						var c = listener.GetContext();
						// The count is taken before handling, so the handler sees 1 on the first
						// request to a path, 2 on the second, and so on.
						var n = Hits.AddOrUpdate(c.Request.Url.AbsolutePath, 1, (_, v) => v + 1);
						// A throwing handler aborts the response, so the client sees a broken
						// connection rather than a partial success.
						try { handle(c, n); c.Response.Close(); } catch (Exception) { c.Response.Abort(); }
					}
				}
				catch (Exception) { }
			}) { IsBackground = true }.Start();
		}

		public static void Reply(HttpListenerContext c, int status, string body = "") => Reply(c, status, Encoding.UTF8.GetBytes(body));

		public static void Reply(HttpListenerContext c, int status, byte[] body, bool chunked = false)
		{
			c.Response.StatusCode = status;
			// A chunked reply carries no Content-Length, which the download below must reject.
			if (chunked) c.Response.SendChunked = true;
			else c.Response.ContentLength64 = body.Length;
			c.Response.OutputStream.Write(body, 0, body.Length);
		}

		public void Dispose() => listener.Close();
	}

	public class DataTests
	{
		/// <summary>
		/// The cast holds only after StandIn.Device.Boot(typeof(DataApp)) has made a DataApp the
		/// application context.
		/// </summary>
		static DataApp App => (DataApp)Android.App.Application.Context;
		static InstituteDal Dal => (InstituteDal)App.MainAppState.InstDal;

		/// <summary>Boots the app and creates its tables through the same classes InitializeDb uses.</summary>
		static InstituteDal Start()
		{
			StandIn.Device.Boot(typeof(DataApp));
			var db = Dal.Database;
			db.CreateTable<DownloadQueue>(); db.CreateTable<Post>(); db.CreateTable<PostFields>(); db.CreateTable<SynchronizedUpdates>();
			db.CreateTable<SyncState>(); db.CreateTable<SyncUpdate>(); db.CreateTable<MessageSyncHash>(); db.CreateTable<DbInfo>();
			return Dal;
		}

		static DataCatcher Listen(params string[] actions)
		{
			var catcher = new DataCatcher();
			var filter = new IntentFilter();
			foreach (var a in actions) filter.AddAction(a);
			// Registered both locally and app-wide so a broadcast is caught whichever way it is
			// sent; the Single checks then also show each one goes out only one way.
			LocalBroadcastManager.GetInstance(App).RegisterReceiver(catcher, filter);
			App.RegisterReceiver(catcher, filter);
			return catcher;
		}

		static void Run(Type service, Action<Intent> extras)
		{
			var intent = new Intent(App, service);
			extras(intent);
			App.StartService(intent);
			// The service works in the background, so the test waits for the device to go idle
			// before asserting; a crash there is only seen through Crashes.
			StandIn.Device.WaitIdle();
			Assert.Empty(StandIn.Device.Crashes);
		}

		// Job 15: the database file lies where GetDbFilePath says, under the personal (files) folder.
		[Fact]
		public void DatabaseOpensAtItsPathUnderThePersonalFolder()
		{
			var dal = Start();
			var path = InstituteDal.GetDbFilePath();
			Assert.StartsWith(Path.Combine(StandIn.Device.DataDir, "files") + "/", path);
			Assert.Equal(path, dal.Database.DatabasePath);
			Assert.True(File.Exists(path));
			// An existing version 1 database is upgraded step by step to version 3.
			dal.Database.DropTable<MessageSyncHash>();
			dal.SaveItem(new DbInfo { Key = Hidden.xXnHeYExGd(416), Version = 1 });
			dal.InitializeDb();
			Assert.Equal(3, dal.GetItem<DbInfo>(Hidden.xXnHeYExGd(416)).Version);
			Assert.Equal(0, dal.Database.Table<MessageSyncHash>().Count());
		}

		// Job 16: the static HTTP helpers' results, the retry after a reset, and the download through the temp file.
		[Fact]
		public void FeedAndDownloadRequestsMapStatuses()
		{
			StandIn.Device.Boot(typeof(DataApp));
			var bytes = Enumerable.Range(0, 10000).Select(i => (byte)i).ToArray();
			using var server = new DataServer((c, n) =>
			{
				var p = c.Request.Url.AbsolutePath.Trim('/');
				if (p == "ok") DataServer.Reply(c, 200, "body");
				else if (p == "flaky") DataServer.Reply(c, n % 2 == 1 ? 503 : 200, "again");
				else if (p == "file") DataServer.Reply(c, 200, bytes);
				else if (p == "chunked") DataServer.Reply(c, 200, bytes, true);
				else if (p == "short") { c.Response.ContentLength64 = bytes.Length; c.Response.OutputStream.Write(bytes, 0, 5000); c.Response.Abort(); }
				else DataServer.Reply(c, int.Parse(p));
			});
			var u = server.Url;
			var cwr = new ControlledWebRequest();
			Assert.Equal("body", InstMsgSyncService.GetUpdates(u + "ok", cwr));
			Assert.Equal(new Uri(u + "ok"), cwr.WebReq.RequestUri);
			Assert.Equal(Constants.VAL_SYNC_NOT_AUTH, InstMsgSyncService.GetUpdates(u + "401", null));
			Assert.Equal(Constants.VAL_SYNC_NOT_AUTH, InstMsgSyncService.GetUpdates(u + "403", null, true));
			Assert.Null(InstMsgSyncService.GetUpdates(u + "500", null));
			// One hit only: a 404 is not retried even with retry asked for.
			Assert.Null(InstMsgSyncService.GetUpdates(u + "404", null, true));
			Assert.Equal(1, server.Hits["/404"]);
			Assert.Equal("again", InstMsgSyncService.GetUpdates(u + "flaky", null, true));
			Assert.Equal(2, server.Hits["/flaky"]);
			Assert.Null(InstMsgSyncService.GetUpdates(u + "flaky", null));

			string content = null;
			Assert.Equal(HttpStatusCode.OK, InstMsgSyncService.DownloadString(u + "ok", ref content, null));
			Assert.Equal("body", content);
			content = "kept";
			Assert.Equal((HttpStatusCode)404, InstMsgSyncService.DownloadString(u + "404", ref content, null));
			// A 500 comes back as 409, and a failed download leaves content as it was.
			Assert.Equal((HttpStatusCode)409, InstMsgSyncService.DownloadString(u + "500", ref content, null));
			Assert.Equal("kept", content);

			var target = Path.Combine(StandIn.Device.DataDir, "dl", "f.bin");
			var temp = target + Constants.TEMP_FILE_SUFFIX;
			var reports = new List<(string, int, bool)>();
			Assert.Equal(HttpStatusCode.OK, InstMsgSyncService.DownloadFile(u + "file", target, "P1",
				(post, pc) => reports.Add((post, pc, File.Exists(temp) && !File.Exists(target))), null));
			Assert.Equal(bytes, File.ReadAllBytes(target));
			Assert.False(File.Exists(temp));
			Assert.Contains(reports, r => r.Item1 == "P1" && r.Item2 > 0 && r.Item2 <= 100 && r.Item3);
			Assert.Equal((HttpStatusCode)409, InstMsgSyncService.DownloadFile(u + "short", target, "P1", null, null));
			Assert.False(File.Exists(temp));
			Assert.Equal((HttpStatusCode)409, InstMsgSyncService.DownloadFile(u + "chunked", target, "P1", null, null));
			// A checksum that does not match gives 416; the target keeps the bytes of the earlier
			// good download.
			Assert.Equal((HttpStatusCode)416, InstMsgSyncService.DownloadFile(u + "file", target, "P1", null, null, false, "not-the-sum"));
			Assert.Equal((HttpStatusCode)404, InstMsgSyncService.DownloadFile(u + "404", target, "P1", null, null));
			Assert.False(File.Exists(temp));
			Assert.Equal(bytes, File.ReadAllBytes(target));
		}

		// Job 16: the friend-keys command queues each key with its suffix, resolves it (an extras key is broadcast) and
		// drops it; offline at boot the sync enables the connectivity receiver and reports the alarm sync done.
		[Fact]
		public void SyncServiceFriendKeysCommandAndOffline()
		{
			var dal = Start();
			var caught = Listen(Constants.RCV_INTENT_ALRM_SYNC, Constants.RCV_INTENT_UPDATES_UI, Constants.RCV_INTENT_USER_EXTRAS_UPDATED);
			Run(typeof(InstMsgSyncService), i => i.PutExtra("ServiceCommand", Constants.USER_FRIEND_KEYS).PutExtra(Constants.KEY_USER_FRIEND_KEYS, "k1,k2;extras;hi"));
			// An empty SyncUpdate table shows each queued key was dropped once resolved.
			Assert.Empty(dal.QueryRecords<SyncUpdate>("select * from SyncUpdate"));
			Assert.Equal("hi/el", caught.Of(Constants.RCV_INTENT_USER_EXTRAS_UPDATED).Single().GetStringExtra(Constants.INTENT_KEY_STATUS_MSG));
			Assert.Single(caught.Of(Constants.RCV_INTENT_UPDATES_UI));
			Assert.Single(caught.Of(Constants.RCV_INTENT_ALRM_SYNC));

			StandIn.Device.SetNetwork(StandIn.Network.None);
			Assert.False(StandIn.Device.IsComponentEnabled(typeof(InternetChangeBCReceiver)));
			Run(typeof(InstMsgSyncService), i => i.PutExtra(Constants.KEY_REASON, Constants.VAL_BOOTSTRAP));
			// With no network the connectivity receiver is enabled so sync can start again later;
			// the alarm-sync broadcast still goes out, making 2 over both runs.
			Assert.True(StandIn.Device.IsComponentEnabled(typeof(InternetChangeBCReceiver)));
			Assert.Equal(2, caught.Of(Constants.RCV_INTENT_ALRM_SYNC).Count);
			Assert.False(App.MainAppState.IsMsgSyncCallInProgress);
		}

		// Job 16: a private feed page queues each unseen link once, skips the last synced one and moves the index a day
		// back from the final link's stamp; the recall deletes its post; the user extras go out with their message.
		[Fact]
		public void SyncQueuesFeedLinksAndResolvesRecallAndExtras()
		{
			var dal = Start();
			PlatformUtils.SetStringPreference("Login", "MobileNo", "5550100");
			// The first link appears twice, the second equals LastSyncToken and the last recalls
			// the post saved below.
			var links = new[] { "202401010800A;extras;hello", "LAST;extras;old", "202401010800A;extras;hello", "202401051230P1;recall" };
			using var server = new DataServer((c, n) => DataServer.Reply(c, 200, c.Request.Url.AbsolutePath == "/private"
				? "{\"updates\":[" + string.Join(",", links.Select(l => "{\"link\":\"f/" + l + "\"}")) + "]}" : "{\"updates\":[]}"));
			dal.SaveItem(new SyncState { Key = Constants.KEY_SS_MSGSYNC, Source = server.Url + "private", PublicSource = server.Url + "public",
				IndexToken = "202312310000", PublicIndexToken = "202312310000", LastSyncToken = "LAST;extras;old" });
			dal.SaveItem(new Post { Key = "202401051230P1" });
			// Set beforehand so the run can be seen to clear it.
			Global.SetSyncPending();
			var caught = Listen(Constants.RCV_INTENT_USER_EXTRAS_UPDATED, Constants.RCV_INTENT_ALRM_SYNC);

			Run(typeof(InstMsgSyncService), i => i.PutExtra(Constants.KEY_REASON, Constants.VAL_USER_INITIATED));
			var left = dal.QueryRecords<SyncUpdate>("select * from SyncUpdate");
			Assert.Equal(new[] { ("202401010800A;extras;hello", 1) }, left.Select(s => (s.Key, s.RetryCount)));
			Assert.Equal(new[] { "hello" }, caught.Of(Constants.RCV_INTENT_USER_EXTRAS_UPDATED).Select(i => i.GetStringExtra(Constants.INTENT_KEY_STATUS_MSG)));
			Assert.True(dal.GetItem<Post>("202401051230P1").IsDeleted);
			var state = dal.GetItem<SyncState>(Constants.KEY_SS_MSGSYNC);
			// The index moves a day back from the final link's stamp: 202401051230 gives
			// 202401041230.
			Assert.Equal(("202401051230P1;recall", "202401041230"), (state.LastSyncToken, state.IndexToken));
			Assert.Equal(1, server.Hits["/private"]);
			Assert.Equal(1, server.Hits["/public"]);
			Assert.False(Global.GetSyncPending());
			Assert.Single(caught.Of(Constants.RCV_INTENT_ALRM_SYNC));
		}

		// Job 17: cancelling a post that is not queued marks it failed (-1) in the table and reports -1 to the app.
		[Fact]
		public void FileSyncCancelOfUnqueuedPostMarksItFailed()
		{
			var dal = Start();
			dal.SaveItem(new Post { Key = "P9", State = (int)Enums.PostState.New, Direction = 1, Type = 2 });
			// The command value comes from the same hidden call the service reads.
			Run(typeof(FileSyncService), i => i.PutExtra(Constants.KEY_SERVICE_COMMAND, Hidden.xXnHeYExGd(3894)).PutExtra(Constants.KEY_POST_ID, "P9"));
			Assert.Equal(-1, dal.GetItem<Post>("P9").State);
			// Progress is filled by OnPostDownloadProgress, so -1 here is what the app was told.
			Assert.Equal(new[] { ("P9", -1) }, App.Progress);
		}

		// Job 18: the clear-temp-files command (built with the same hidden calls the service reads) empties the folder.
		[Fact]
		public void AppMsgServiceClearsTempFiles()
		{
			Start();
			var folder = Directory.CreateDirectory(Path.Combine(App.MainAppState.TempStoragePath, Hidden.xXnHeYExGd(4570))).FullName;
			File.WriteAllText(Path.Combine(folder, "a.tmp"), "a");
			File.WriteAllText(Path.Combine(folder, "b.jpg"), "b");
			Run(typeof(InstAppMsgService), i => i.PutExtra("ServiceCommand", Hidden.xXnHeYExGd(4052)));
			Assert.Empty(Directory.GetFiles(folder));
			// No partial wake lock may stay held once the command is done.
			Assert.Equal(0, StandIn.Device.HeldWakeLocks(Android.OS.WakeLockFlags.Partial));
		}

		// Job 25: connection type, unread count (raised by each new unread post saved), sync pending, passcode and the
		// reset of partly processed posts.
		[Fact]
		public void GlobalCountersSettingsAndQueueReset()
		{
			var dal = Start();
			Assert.Equal((int)Enums.ConnectionMode.WiFi, Global.GetInternetConnectionType());
			StandIn.Device.SetNetwork(StandIn.Network.Mobile);
			Assert.Equal((int)Enums.ConnectionMode.Cellular, Global.GetInternetConnectionType());
			StandIn.Device.SetNetwork(StandIn.Network.None);
			Assert.Equal((int)Enums.ConnectionMode.None, Global.GetInternetConnectionType());

			Assert.True(InstMsgSyncService.AddPost(new Post { Key = "U1" }, dal));
			Assert.True(InstMsgSyncService.AddPost(new Post { Key = "U2" }, dal));
			// A post saved as read does not raise the count, so three saves give 2.
			Assert.True(InstMsgSyncService.AddPost(new Post { Key = "R3", IsRead = true }, dal));
			Assert.Equal(2, Global.GetUnreadMesageCount());
			Global.ResetUnreadMessageCount();
			Assert.Equal(0, Global.GetUnreadMesageCount());
			Global.SetSyncPending();
			Assert.True(Global.GetSyncPending());
			Global.ResetSyncPending();
			Assert.False(Global.GetSyncPending());
			Assert.False(Global.IsPasscodeSet());
			PlatformUtils.SetStringPreference("app_prefs", "passcode", "1234");
			Assert.True(Global.IsPasscodeSet());

			// A post in state -4 returns to New and its type 1 queue row is removed, while the
			// type 3 row stays.
			dal.SaveItem(new Post { Key = "M1", State = -4 });
			dal.SaveItem(new DownloadQueue { Key = "M1", DownloadType = 1 });
			dal.SaveItem(new DownloadQueue { Key = "X3", DownloadType = 3 });
			Global.ResetPartiallyProcessedPostStatus(dal);
			Assert.Equal((int)Enums.PostState.New, dal.GetItem<Post>("M1").State);
			Assert.Equal(new[] { "X3" }, dal.QueryRecords<DownloadQueue>("select * from DownloadQueue").Select(q => q.Key));
		}
	}
}
