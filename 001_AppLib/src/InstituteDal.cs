namespace AppLib {
	using DortaZa;
	using SQLite;
	using System;
	using System.IO;

	/// <summary>
	/// Data layer for the local SQLite file, kept in a subfolder of the personal folder.
	/// </summary>
	public class InstituteDal : DataAccessLayer {
		public InstituteDal()
			: base(GetDbFilePath(), false) {
		}
		public static string GetDbFilePath() {
			string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), ttkhap6fItlCkmOJ4w.EXokVoh79jkm8LCy3A.xXnHeYExGd(370));
			if (!Directory.Exists(path))
				Directory.CreateDirectory(path);
			path = Path.Combine(path, ttkhap6fItlCkmOJ4w.EXokVoh79jkm8LCy3A.xXnHeYExGd(392));
			return path;
		}
		/// <summary>
		/// A missing or unreadable info row leaves Version at 0 and triggers a full create; each
		/// step saves the new version before the next check, so 1 goes to 2 and then to 3 in one
		/// call.
		/// </summary>
		public bool InitializeDb() {
			var info = new DbInfo();
			try {
				info = GetItem<DbInfo>(ttkhap6fItlCkmOJ4w.EXokVoh79jkm8LCy3A.xXnHeYExGd(416));
			} catch (Exception) { }
			// A fresh install builds every table and index at the latest layout and jumps straight
			// to version 3, skipping the upgrade steps.
			if (info.Version == 0) {
				Database.CreateTable<DownloadQueue>();
				Database.CreateIndex(ttkhap6fItlCkmOJ4w.EXokVoh79jkm8LCy3A.xXnHeYExGd(428), ttkhap6fItlCkmOJ4w.EXokVoh79jkm8LCy3A.xXnHeYExGd(458), true);
				Database.CreateTable<Post>();
				Database.CreateIndex(ttkhap6fItlCkmOJ4w.EXokVoh79jkm8LCy3A.xXnHeYExGd(468), ttkhap6fItlCkmOJ4w.EXokVoh79jkm8LCy3A.xXnHeYExGd(458), true);
				Database.CreateIndex(ttkhap6fItlCkmOJ4w.EXokVoh79jkm8LCy3A.xXnHeYExGd(468), new[] { ttkhap6fItlCkmOJ4w.EXokVoh79jkm8LCy3A.xXnHeYExGd(480) }, false);
				Database.CreateIndex(ttkhap6fItlCkmOJ4w.EXokVoh79jkm8LCy3A.xXnHeYExGd(468), new[] { ttkhap6fItlCkmOJ4w.EXokVoh79jkm8LCy3A.xXnHeYExGd(500) }, false);
				Database.CreateTable<PostFields>();
				Database.CreateIndex(ttkhap6fItlCkmOJ4w.EXokVoh79jkm8LCy3A.xXnHeYExGd(516), ttkhap6fItlCkmOJ4w.EXokVoh79jkm8LCy3A.xXnHeYExGd(458), true);
				Database.CreateTable<SynchronizedUpdates>();
				Database.CreateIndex(ttkhap6fItlCkmOJ4w.EXokVoh79jkm8LCy3A.xXnHeYExGd(540), ttkhap6fItlCkmOJ4w.EXokVoh79jkm8LCy3A.xXnHeYExGd(458), true);
				Database.CreateTable<SyncState>();
				Database.CreateIndex(ttkhap6fItlCkmOJ4w.EXokVoh79jkm8LCy3A.xXnHeYExGd(582), ttkhap6fItlCkmOJ4w.EXokVoh79jkm8LCy3A.xXnHeYExGd(458), true);
				Database.CreateTable<SyncUpdate>();
				Database.CreateIndex(ttkhap6fItlCkmOJ4w.EXokVoh79jkm8LCy3A.xXnHeYExGd(604), ttkhap6fItlCkmOJ4w.EXokVoh79jkm8LCy3A.xXnHeYExGd(458), true);
				Database.CreateTable<MessageSyncHash>();
				Database.CreateTable<DbInfo>();
				info.Key = ttkhap6fItlCkmOJ4w.EXokVoh79jkm8LCy3A.xXnHeYExGd(416);
				// Must stay equal to the last upgrade step's target version, or an existing
				// database would be upgraded again.
				info.Version = 3;
				SaveItem(info);
			} else {
				if (info.Version == 1) {
					Database.CreateTable<Post>();
					info.Version = 2;
					SaveItem(info);
				}
				if (info.Version == 2) {
					Database.CreateTable<SynchronizedUpdates>();
					Database.CreateTable<SyncUpdate>();
					Database.CreateTable<MessageSyncHash>();
					info.Version = 3;
					SaveItem(info);
				}
			}
			// Always returns false, whatever path ran.
			return false;
		}
	}

	public class DbInfo : SQLiteTableBase {
		int version;

		public int Version {
			get { return version; }
			set { version = value; }
		}
		/// <summary>
		/// Zero is the sentinel meaning no schema exists yet.
		/// </summary>
		public DbInfo() {
			Version = 0;
		}
	}
	public class DownloadQueue : SQLiteTableBase {
		public int DownloadType { get; set; }
		public DownloadQueue() {
		}
	}
	/// <summary>
	/// Sync hashes; the sync drops the one equal to a feed's new index token.
	/// </summary>
	public class MessageSyncHash : SQLiteTableBase {
		public string Hash { get; set; }
	}
}
