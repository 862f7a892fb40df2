using System;
using System.IO;
using System.Json;
using System.Linq;
using DortaZa;
using Xunit;

namespace Tests
{
	public class FrameworkNote : SQLiteTableBase
	{
		public string Text { get; set; }
		public int Count { get; set; }
	}

	public class FrameworkApiInput
	{
		public string UserId { get; set; }
		public int Count { get; set; }
		public bool Flag { get; set; }
		public long Big { get; set; }
		public double Ratio { get; set; }
		/// <summary>
		/// Left null: a null nullable property must produce no JSON key.
		/// </summary>
		public int? Skipped { get; set; }
	}

	public class FrameworkTests
	{
		static string NewTempFolder()
		{
			var dir = Path.Combine(Path.GetTempPath(), "fw-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			return dir;
		}

		// Job 6: the local database.
		[Fact]
		public void DataAccessLayerSavesAndQueriesRecords()
		{
			StandIn.Device.Boot();
			var dir = NewTempFolder();
			// A fresh folder gives an empty database. It is closed before the folder is deleted.
			var dal = new DataAccessLayer(Path.Combine(dir, "test.db3"), false);
			dal.Database.CreateTable<FrameworkNote>();
			var note = new FrameworkNote { Key = "first", Text = "a", Count = 1 };
			var id = dal.SaveItem(note);
			Assert.True(id > 0);
			note.Text = "b";
			// Saving an item that already has an ID updates it and returns the same ID.
			Assert.Equal(id, dal.SaveItem(note));
			Assert.Equal("b", dal.GetItem<FrameworkNote>(id).Text);
			Assert.Equal(id, dal.GetItem<FrameworkNote>("first").ID);
			// A missing key gives a blank record with ID 0, not null.
			Assert.Equal(0, dal.GetItem<FrameworkNote>("missing").ID);
			dal.SaveItem(new FrameworkNote { Key = "second", Count = 5 });
			Assert.Equal(2, dal.QueryRecords<FrameworkNote>("select * from FrameworkNote where Count > ?", 0).Count);
			Assert.Equal("second", dal.QueryRecord<FrameworkNote>("select * from FrameworkNote where Count = ?", 5).Key);
			Assert.Equal(1, dal.Execute("update FrameworkNote set Count = Count + 1 where Key = ?", "second"));
			// 1 from the first note plus 5 + 1 from the second gives 7.
			Assert.Equal(7, dal.ExecuteScalerValue<int>("select sum(Count) from FrameworkNote"));
			dal.Database.Close();
			Directory.Delete(dir, true);
		}

		// Job 7, up to the request: the input's properties become lower-cased JSON keys; a failed download keeps the old file.
		[Fact]
		public void WebApiInputMapsToLowerCasedJsonKeys()
		{
			var api = new WebApiBase<FrameworkApiInput, FrameworkApiInput>("api", "http://localhost/", "auth");
			api.In.UserId = "u1";
			api.In.Count = 3;
			api.In.Flag = true;
			// 2^40 is past int range but exact as a double, so it survives as a JSON number.
			api.In.Big = 1L << 40;
			api.In.Ratio = 0.5;
			var jo = new JsonObject();
			api.OnPrepareJsonInput(jo);
			// Only the key set is checked, hence the sort. Skipped is absent because it is null.
			Assert.Equal(new[] { "big", "count", "flag", "ratio", "userid" }, jo.Keys.OrderBy(k => k));
			var body = JsonValue.Parse(jo.Stringify());
			Assert.Equal("u1", body.Get("userid").AsString());
			Assert.Equal(3, body.Get("count").AsInteger());
			Assert.True(body.Get("flag").AsBool());
			Assert.Equal(1L << 40, body.Get("big").AsNumber());
			Assert.Equal(0.5, body.Get("ratio").AsNumber());

			// A download that fails keeps the file already at its path.
			var dir = NewTempFolder();
			var kept = Path.Combine(dir, "kept.txt");
			File.WriteAllText(kept, "good");
			// Nothing listens on port 1 of loopback, so the download fails.
			api.DownloadFile("http://127.0.0.1:1/kept.txt", kept);
			Assert.Equal("good", File.ReadAllText(kept));
			Directory.Delete(dir, true);
		}

		// Job 8: the JSON helpers over parsed and built values.
		[Fact]
		public void JsonExtensionsReadConvertAndSet()
		{
			var root = JsonValue.Parse("{\"name\":\"x\",\"count\":2.9,\"ok\":true,\"none\":null,\"list\":[1,{\"k\":\"v\"}]}");
			Assert.Equal("x", root.Get("name").AsString());
			Assert.Null(root.Get("name").AsNumber());
			// 2.9 gives 2: the value is truncated, not rounded.
			Assert.Equal(2, root.Get("count").AsInteger());
			Assert.True(root.Get("ok").AsBool());
			Assert.True(root.Get("none").IsNull());
			// A missing key gives null. A JSON null gives a value whose IsNull is true.
			Assert.Null(root.Get("missing"));
			var list = root.Get("list").AsArray();
			Assert.Equal(2, list.Count);
			Assert.Equal("v", list[1].Get("k").AsString());
			// Properties come back in document order.
			Assert.Equal(new[] { "name", "count", "ok", "none", "list" }, root.AsObject().GetPropertyValues().Select(p => p.Key));
			Assert.True(root.Get("ok").TryConvert(out var flag));
			Assert.Equal(true, flag);
			// An object has no plain value, so the conversion fails and yields null.
			Assert.False(list[1].TryConvert(out var nested));
			Assert.Null(nested);

			var obj = new JsonObject();
			Assert.True(obj.TrySet("i", 3));
			// 2^53 = 9007199254740992 is the last integer a double holds with no gap. 2^53 + 1
			// would round, so TrySet throws instead.
			Assert.True(obj.TrySet("l", 1L << 53));
			Assert.True(obj.TrySet("c", 'z'));
			Assert.True(obj.TrySet("n", null));
			Assert.False(obj.TrySet("o", new object()));
			Assert.Throws<ArgumentOutOfRangeException>(() => obj.TrySet("big", (1L << 53) + 1));
			Assert.Throws<ArgumentOutOfRangeException>(() => obj.TrySet("max", ulong.MaxValue));
			obj.Set("s", "t").Set("b", false);
			Assert.True(obj.Get("i").TryConvert(out var boxed));
			// A number comes back as double, whatever type it was set from.
			Assert.IsType<double>(boxed);
			Assert.Equal(3.0, boxed);
			var array = new JsonArray().Append(JsonValue.CreateNumberValue(1)).Append(obj);
			var back = JsonValue.Parse(array.Stringify()).AsArray();
			Assert.Equal(1, back[0].AsInteger());
			Assert.Equal(9007199254740992.0, back[1].Get("l").AsNumber());
			Assert.Equal("z", back[1].Get("c").AsString());
			Assert.True(back[1].Get("n").IsNull());
			Assert.False(back[1].Get("b").AsBool());
			// The throwing TrySet left no key behind.
			Assert.Null(back[1].Get("big"));
		}

		// Job 9: files (GetAbsoluteFilePathFromUri on the device).
		[Fact]
		public void FileUtilsCopyUniquePathChecksumAndExtension()
		{
			var dir = NewTempFolder();
			var src = Path.Combine(dir, "a.txt");
			File.WriteAllText(src, "abc");
			var dst = Path.Combine(dir, "sub", "b.txt");
			Assert.True(FileUtils.CopyFile(src, dst));
			Assert.Equal("abc", File.ReadAllText(dst));
			Assert.Equal("ba7816bf8f01cfea414140de5dae2223b00361a396177a9cb410ff61f20015ad", FileUtils.GetFileChecksum(dst));
			Assert.Equal(string.Empty, FileUtils.GetFileChecksum(Path.Combine(dir, "missing")));
			var path = Path.Combine(dir, "c.txt");
			Assert.True(FileUtils.CopyFile(src, path, deleteSourceAfterCopy: true));
			Assert.False(File.Exists(src));
			// c.txt exists now, so the first free name is c_1.txt.
			Assert.True(FileUtils.GetUniqueFilePath(ref path));
			Assert.Equal(Path.Combine(dir, "c_1.txt"), path);
			// With c_1 through c_49 all taken, the search gives up and returns false.
			for (int i = 1; i < 50; i++)
				File.WriteAllText(Path.Combine(dir, "c_" + i + ".txt"), "");
			path = Path.Combine(dir, "c.txt");
			Assert.False(FileUtils.GetUniqueFilePath(ref path));
			Assert.Equal("JPEG", FileUtils.GetFileExtension("photo.jpeg"));
			Assert.Equal("WEBM", FileUtils.GetFileExtension("x.webmx"));
			Directory.Delete(dir, true);

			// A media item no longer in the store, and a downloads document whose id is not a number, give no path.
			StandIn.Device.Boot();
			var screen = (RecordingScreen)StandIn.Device.Launch(typeof(RecordingScreen));
			// Neither URI leads to a file, and each gives an empty string, not null.
			Assert.Equal(string.Empty, FileUtils.GetAbsoluteFilePathFromUri(Android.Net.Uri.Parse("content://media/external/images/media/99"), screen));
			Assert.Equal(string.Empty, FileUtils.GetAbsoluteFilePathFromUri(Android.Net.Uri.Parse("content://com.android.providers.downloads.documents/document/msf:12"), screen));
		}
	}
}
