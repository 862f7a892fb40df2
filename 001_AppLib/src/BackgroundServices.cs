/*
 * Two Android services manage the files attached to posts. FileSyncService keeps a queue of post
 * ids under Locker, and start commands add ids to it or cancel them. A single worker thread
 * downloads the post at the head of the queue, records its state in the database and reports
 * progress to the shared ApplicationState. The service exits once the queue is empty.
 * InstAppMsgService handles one intent at a time under a wake lock, deleting post files and
 * thumbnails and running database queries for a single post or for all posts, or emptying a folder
 * in temporary storage.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Media;
using DortaZa;



namespace AppLib
{
    [Service]
    public class FileSyncService : BaseStarterService
    {
        /// <summary>
        /// Both fields are reassigned from the application on every OnStartCommand before the
        /// command is handled, so AddTask and CancelTask always see them set.
        /// </summary>
        InstituteDal MyDB;
        ApplicationState AppState;

        /// <summary>
        /// Ordered queue of post ids, created in OnCreate and only touched under Locker; index 0 is
        /// the post the worker thread is currently handling.
        /// </summary>
        List<string> BgroundFileSyncList;
        public object Locker;
        /// <summary>
        /// The worker thread reads this field without taking the lock; it is written under Locker
        /// only when the thread starts or when RemoveTask promotes the next id.
        /// </summary>
        public string TaskIdInProcess;
        /// <summary>
        /// Lets CancelTask start only one abort for the current post; it is reset whenever a new
        /// head becomes current.
        /// </summary>
        public bool IsCurrentPostInterrupted;

        public override void ExitService()
        {
            base.ExitService();
            // Clearing the shared request means a later AbortCurrentRequest finds nothing to
            // abort.
            AppState.WebRequestFileSync.WebReq = null;
        }

        /// <summary>
        /// Queues a post unless it is already listed; a duplicate id changes nothing except
        /// LatestStartId. A new id marks the post state -5, reports it, saves a DownloadQueue row
        /// with DownloadType 1, and starts the worker if none exists.
        /// </summary>
        public void AddTask(string postId, int startId)
        {
            lock (Locker)
            {
                int index = -1;
                for (int i = 0; i < BgroundFileSyncList.Count; i++)
                {
                    if (BgroundFileSyncList[i] == postId)
                    {
                        index = i;
                        break;
                    }
                }
                if (index == -1)
                {
                    BgroundFileSyncList.Add(postId);
                    Post post = MyDB.GetItem<Post>(postId);
                    post.State = -5;
                    MyDB.SaveItem<Post>(post);
                    DownloadProgressMessageHandler(post.Key, -5);
                    DownloadQueue queueItem = new DownloadQueue();
                    queueItem.Key = postId;
                    queueItem.DownloadType = 1;
                    MyDB.SaveItem<DownloadQueue>(queueItem);
                    // Only one worker thread is created. When one already exists, the new id waits
                    // in the list until RemoveTask reaches it.
                    if (ServiceThread == null)
                    {
                        // The wake lock is taken before the thread starts so the device stays
                        // awake for the whole queue.
                        AcquireWakeLock();
                        TaskIdInProcess = BgroundFileSyncList[0];
                        IsCurrentPostInterrupted = false;
                        ServiceThread = new System.Threading.Thread(ThreadFunction);
                        ServiceThread.Start();
                    }
                }
                LatestStartId = startId;
            }
        }

        /// <summary>
        /// The worker calls this after each post. It pops the head, runs a query with the finished
        /// id, and makes the next id current. When the list becomes empty it returns false and
        /// exits the service, which ends the worker loop. For example, with [A, B] the call removes
        /// A, sets B current and returns true; the next call removes B and returns false.
        /// </summary>
        public bool RemoveTask()
        {
            bool result = true;
            lock (Locker)
            {
                if (BgroundFileSyncList.Count > 0)
                {
                    string finishedPostId = BgroundFileSyncList[0];
                    BgroundFileSyncList.RemoveAt(0);
                    MyDB.ExecuteScalerValue<int>(ttkhap6fItlCkmOJ4w.EXokVoh79jkm8LCy3A.xXnHeYExGd(3786), finishedPostId);
                }
                if (BgroundFileSyncList.Count != 0)
                {
                    TaskIdInProcess = BgroundFileSyncList[0];
                    IsCurrentPostInterrupted = false;
                }
                else
                {
                    result = false;
                    ExitService();
                }
            }
            return result;
        }

        /// <summary>
        /// If the cancelled post is the head and the worker is running, the post stays queued and
        /// only its request is aborted. The worker then finishes and RemoveTask pops it. Any other
        /// queued post is removed at once, set to state -1 and passed to the same query as
        /// RemoveTask. A post that is not queued is only set to -1.
        /// </summary>
        public void CancelTask(string postId, int startId)
        {
            lock (Locker)
            {
                int index = -1;
                for (int i = 0; i < BgroundFileSyncList.Count; i++)
                {
                    if (BgroundFileSyncList[i] == postId)
                    {
                        index = i;
                        break;
                    }
                }
                Post post;
                if (index > -1)
                {
                    // When the head is listed but no thread exists, the else branch removes it
                    // directly.
                    if (index == 0 && ServiceThread != null)
                    {
                        if (!IsCurrentPostInterrupted)
                        {
                            // The abort runs on the thread pool, so the web request is not touched
                            // while Locker is held.
                            Task.Run(AbortCurrentRequest);
                        }

                        IsCurrentPostInterrupted = true;
                    }
                    else
                    {
                        BgroundFileSyncList.RemoveAt(index);
                        post = MyDB.GetItem<Post>(postId);
                        post.State = -1;
                        MyDB.SaveItem<Post>(post);
                        DownloadProgressMessageHandler(post.Key, -1);
                        MyDB.ExecuteScalerValue<int>(ttkhap6fItlCkmOJ4w.EXokVoh79jkm8LCy3A.xXnHeYExGd(3786), postId);
                    }
                }
                else
                {
                    post = MyDB.GetItem<Post>(postId);
                    post.State = -1;
                    MyDB.SaveItem<Post>(post);
                    DownloadProgressMessageHandler(post.Key, -1);
                }
                // In the head-abort case the list still holds the post, so the service does not
                // exit here.
                if (BgroundFileSyncList.Count == 0)
                {
                    ExitService();
                }
                // LatestStartId is updated for every cancel, even when nothing is removed.
                LatestStartId = startId;
            }
        }

        /// <summary>
        /// Posts whose ID is 0 or whose Direction is not 1 are not downloaded, but RemoveTask still
        /// pops them, so the loop always moves forward.
        /// </summary>
        public void ThreadFunction()
        {
            do
            {
                if (!string.IsNullOrEmpty(TaskIdInProcess))
                {
                    Post post = MyDB.GetItem<Post>(TaskIdInProcess);
                    if (post.ID != 0 && post.Direction == 1)
                    {
                        DownloadPost(post);
                    }
                }
            } while (RemoveTask());
        }

        public override void OnCreate()
        {
            base.OnCreate();
            // OnCreate runs before any OnStartCommand, so the lock and the list exist before
            // AddTask or CancelTask can use them.
            Locker = new object();
            BgroundFileSyncList = new List<string>();
        }

        /// <summary>
        /// Reads the command and post id extras. Commands other than the two recognised ones are
        /// ignored. NotSticky means Android will not recreate the service with a null intent after
        /// killing it.
        /// </summary>
        public override Android.App.StartCommandResult OnStartCommand(Android.Content.Intent intent, Android.App.StartCommandFlags flags, int startId)
        {
            DortaZa.Application app = (DortaZa.Application)base.Application;
            AppState = app.MainAppState;
            MyDB = (InstituteDal)AppState.InstDal;
            var command = intent.GetStringExtra(ttkhap6fItlCkmOJ4w.EXokVoh79jkm8LCy3A.xXnHeYExGd(3730));
            var postId = intent.GetStringExtra(ttkhap6fItlCkmOJ4w.EXokVoh79jkm8LCy3A.xXnHeYExGd(3868));
            if (command == ttkhap6fItlCkmOJ4w.EXokVoh79jkm8LCy3A.xXnHeYExGd(3884))
            {
                AddTask(postId, startId);
            }
            else if (command == ttkhap6fItlCkmOJ4w.EXokVoh79jkm8LCy3A.xXnHeYExGd(3894))
            {
                CancelTask(postId, startId);
            }
            return StartCommandResult.NotSticky;
        }

        /// <summary>
        /// Progress is capped at 99, so 100 is never reported from here. Completion is signalled by
        /// the negative state -2 instead. Negative states (-5 queued, -4 started, -2 done, -1
        /// failed) pass through unchanged.
        /// </summary>
        public void DownloadProgressMessageHandler(string postId, int percentageCompleted)
        {
            if (percentageCompleted > 99)
                percentageCompleted = 99;
            if (AppState.BeingDownloadedPostId == postId)
            {
                AppState.BeingDownloadedState = percentageCompleted;
            }
            AppState.UpdatePostProgress(postId, percentageCompleted);
        }

        /// <summary>
        /// Marks the post as started (-4) and mirrors that state into AppState. It then downloads
        /// to MessageFilesPath, passing the stored checksum and a progress callback. The outcome is
        /// saved as -2 or -1. The method always returns true.
        /// </summary>
        bool DownloadPost(Post post)
        {
            System.Net.HttpStatusCode statusCode;
            string filePath;
            string fileChecksum;
            post.State = -4;
            MyDB.SaveItem<Post>(post);
            DownloadProgressMessageHandler(post.Key, -4);
            filePath = System.IO.Path.Combine(AppState.MessageFilesPath, post.LocalImageFileName);
            AppState.BeingDownloadedPostId = post.Key;
            AppState.BeingDownloadedState = -4;
            fileChecksum = string.Empty;
            PostFields postFields = MyDB.GetItem<PostFields>(post.Key);
            // A PostFields ID of 0 means no row was found; the checksum then stays empty.
            if (postFields.ID != 0)
                fileChecksum = postFields.FileChecksum;

            // The URL is the storage URL, the storage id, a fixed separator and the post's ResId
            // concatenated.
            statusCode = InstMsgSyncService.DownloadFile(AppState.StorageUrl + AppState.MessageStorageId + ttkhap6fItlCkmOJ4w.EXokVoh79jkm8LCy3A.xXnHeYExGd(3910) + post.ResId,
                filePath, post.Key, (a, b) => DownloadProgressMessageHandler(a, b), AppState.WebRequestFileSync, true, fileChecksum);
            // Once this id is cleared, later progress calls stop updating BeingDownloadedState.
            AppState.BeingDownloadedPostId = string.Empty;
            if (statusCode == System.Net.HttpStatusCode.OK)
            {
                try
                {
                    // Failures in the image or audio step are swallowed, and the post is still
                    // marked done (-2).
                    if (post.Type == 2)
                    {
                        Bitmap bitmap = Imaging.DecodeBitmap(filePath);
                        if (bitmap != null)
                        {
                            // The thumbnail is written as a JPEG at quality 80, using the same
                            // file name under ThumbnailImagesPath.
                            Imaging.CompressBitmapToFileEx(bitmap, System.IO.Path.Combine(AppState.ThumbnailImagesPath, post.LocalImageFileName), Bitmap.CompressFormat.Jpeg, 80);
                            bitmap.Dispose();
                        }
                    }
                    else if (post.Type == 3 && post.FileExtension.ToLower() == ttkhap6fItlCkmOJ4w.EXokVoh79jkm8LCy3A.xXnHeYExGd(3916))
                    {
                        try
                        {
                            using (MediaPlayer player = new MediaPlayer())
                            {
                                player.SetDataSource(filePath);
                                player.Prepare();
                                post.AudioDurationInMs = player.Duration;
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
                catch (Exception)
                {
                }
                post.State = -2;
                MyDB.SaveItem<Post>(post);
                DownloadProgressMessageHandler(post.Key, -2);
            }
            else
            {
                // HTTP 416, Range Not Satisfiable, is recorded as complete (-2) but skips the
                // thumbnail and duration steps. Any other non-OK status is recorded as failed
                // (-1).
                if ((int)statusCode == 416)
                {
                    post.State = -2;
                    MyDB.SaveItem<Post>(post);
                    DownloadProgressMessageHandler(post.Key, -2);
                }
                else
                {
                    post.State = -1;
                    MyDB.SaveItem<Post>(post);
                    DownloadProgressMessageHandler(post.Key, -1);
                }
            }
            return true;
        }

        /// <summary>
        /// Hashes the whole file with SHA-256 and appends each byte formatted with a format string.
        /// Any exception, such as a missing file, leaves the result empty or partial. The stream is
        /// closed after the catch, so it is released on both paths.
        /// </summary>
        public static string GetFileChecksum(string filePath)
        {
            string checksum = string.Empty;
            FileStream stream = null;
            try
            {
                stream = new FileStream(filePath, FileMode.Open);
                stream.Position = 0;
                byte[] bytes = SHA256.Create().ComputeHash(stream);
                foreach (byte value in bytes)
                {
                    checksum += string.Format(ttkhap6fItlCkmOJ4w.EXokVoh79jkm8LCy3A.xXnHeYExGd(3928), value);
                }
            }
            catch (Exception)
            {
            }
            if (stream != null)
            {
                stream.Close();
            }
            return checksum;
        }

        /// <summary>
        /// Runs from Task.Run outside the lock; exceptions from a request that is aborting or
        /// already finished are swallowed.
        /// </summary>
        private void AbortCurrentRequest()
        {
            try
            {
                if (AppState.WebRequestFileSync.WebReq != null)
                    AppState.WebRequestFileSync.WebReq?.Abort();
            }
            catch (Exception)
            {
            }
        }
    }

    [global::Android.App.Service]
    public class InstAppMsgService : BaseIntentService
    {
        DortaZa.ApplicationState AppState;

        public InstAppMsgService() : base(ttkhap6fItlCkmOJ4w.EXokVoh79jkm8LCy3A.xXnHeYExGd(3944))
        {
        }

        /// <summary>
        /// Acquires the wake lock before any work. The outer catch swallows every exception so that
        /// execution always reaches ReleaseWakeLock at the end.
        /// </summary>
        protected override void OnHandleIntent(Intent intent)
        {
            base.OnHandleIntent(intent);
            DortaZa.Application app = (DortaZa.Application)base.Application;
            AppState = app.MainAppState;
            AcquireWakeLock();
            try
            {
                string command = this.ServiceCommand;
                if (command == ttkhap6fItlCkmOJ4w.EXokVoh79jkm8LCy3A.xXnHeYExGd(3982))
                {
                    var postId = intent.GetStringExtra(ttkhap6fItlCkmOJ4w.EXokVoh79jkm8LCy3A.xXnHeYExGd(4090));
                    string query;
                    // With no post id the query covers all posts. Otherwise the id is inserted
                    // with each single quote doubled, so that a quote inside the id stays within
                    // the string literal.
                    if (string.IsNullOrEmpty(postId))
                        query = ttkhap6fItlCkmOJ4w.EXokVoh79jkm8LCy3A.xXnHeYExGd(4108);
                    else
                        query = ttkhap6fItlCkmOJ4w.EXokVoh79jkm8LCy3A.xXnHeYExGd(4148) + postId.Replace("'", "''") + ttkhap6fItlCkmOJ4w.EXokVoh79jkm8LCy3A.xXnHeYExGd(4216);

                    var posts = (AppState.InstDal as InstituteDal).QueryRecords<Post>(query);

                    var messageFilesPath = System.IO.Path.Combine(AppState.MessageFilesPath);
                    var thumbnailsPath = System.IO.Path.Combine(AppState.ThumbnailImagesPath);
                    foreach (var post in posts)
                    {
                        // Only types 2 and 3 have a message file; type 2 also has a thumbnail.
                        if (post.Type == 2 || post.Type == 3)
                        {
                            string fname = System.IO.Path.Combine(messageFilesPath, post.LocalImageFileName);
                            if (File.Exists(fname))
                                File.Delete(fname);
                            if (post.Type == 2)
                            {
                                fname = System.IO.Path.Combine(thumbnailsPath, post.LocalImageFileName);
                                if (File.Exists(fname))
                                    File.Delete(fname);
                            }
                        }
                    }

                    string deleteQuery;
                    // The second query is chosen the same way as the first: the id, with its
                    // quotes doubled, when present, and the all-posts query otherwise.
                    if (string.IsNullOrEmpty(postId))
                        deleteQuery = ttkhap6fItlCkmOJ4w.EXokVoh79jkm8LCy3A.xXnHeYExGd(4222);
                    else
                        deleteQuery = ttkhap6fItlCkmOJ4w.EXokVoh79jkm8LCy3A.xXnHeYExGd(4284) + postId.Replace("'", "''") + ttkhap6fItlCkmOJ4w.EXokVoh79jkm8LCy3A.xXnHeYExGd(4216);

                    (AppState.InstDal as InstituteDal).ExecuteScalerValue<int>(deleteQuery);
                    // The unread count is reset before the completion broadcast.
                    Global.ResetUnreadMessageCount();
                    this.BroadcastCompletion(ttkhap6fItlCkmOJ4w.EXokVoh79jkm8LCy3A.xXnHeYExGd(4374), ExecutionStates.COMPLETED, 200);
                    // The second broadcast carries the post id and is skipped when the id contains
                    // a particular substring, compared without regard to case.
                    if (string.IsNullOrEmpty(postId) || postId.IndexOf(ttkhap6fItlCkmOJ4w.EXokVoh79jkm8LCy3A.xXnHeYExGd(4400), StringComparison.OrdinalIgnoreCase) == -1)
                    {
                        this.BroadcastCompletion(ttkhap6fItlCkmOJ4w.EXokVoh79jkm8LCy3A.xXnHeYExGd(4406), ExecutionStates.COMPLETED, 200, postId);
                    }
                }
                else if (command == ttkhap6fItlCkmOJ4w.EXokVoh79jkm8LCy3A.xXnHeYExGd(4018))
                {
                    // Deletes the files of every post, then runs three fixed queries, resets the
                    // unread count and stores a preference value before broadcasting completion.
                    string query = ttkhap6fItlCkmOJ4w.EXokVoh79jkm8LCy3A.xXnHeYExGd(4108);
                    var posts = (AppState.InstDal as InstituteDal).QueryRecords<Post>(query);

                    var messageFilesPath = System.IO.Path.Combine(AppState.MessageFilesPath);
                    var thumbnailsPath = System.IO.Path.Combine(AppState.ThumbnailImagesPath);
                    foreach (var post in posts)
                    {
                        if (post.Type == 2 || post.Type == 3)
                        {
                            string fname = System.IO.Path.Combine(messageFilesPath, post.LocalImageFileName);
                            if (File.Exists(fname))
                                File.Delete(fname);
                            if (post.Type == 2)
                            {
                                fname = System.IO.Path.Combine(thumbnailsPath, post.LocalImageFileName);
                                if (File.Exists(fname))
                                    File.Delete(fname);
                            }
                        }
                    }
                    query = ttkhap6fItlCkmOJ4w.EXokVoh79jkm8LCy3A.xXnHeYExGd(4222);
                    (AppState.InstDal as InstituteDal).ExecuteScalerValue<int>(query);
                    (AppState.InstDal as InstituteDal).ExecuteScalerValue<int>(ttkhap6fItlCkmOJ4w.EXokVoh79jkm8LCy3A.xXnHeYExGd(4432));
                    (AppState.InstDal as InstituteDal).ExecuteScalerValue<int>(ttkhap6fItlCkmOJ4w.EXokVoh79jkm8LCy3A.xXnHeYExGd(4480));
                    Global.ResetUnreadMessageCount();
                    string pvalue = ttkhap6fItlCkmOJ4w.EXokVoh79jkm8LCy3A.xXnHeYExGd(4526);
                    // The preference is written with the value pvalue under a fixed key and a
                    // third fixed argument.
                    PlatformUtils.SetStringPreference(ttkhap6fItlCkmOJ4w.EXokVoh79jkm8LCy3A.xXnHeYExGd(2902), pvalue, ttkhap6fItlCkmOJ4w.EXokVoh79jkm8LCy3A.xXnHeYExGd(324));
                    this.BroadcastCompletion(ttkhap6fItlCkmOJ4w.EXokVoh79jkm8LCy3A.xXnHeYExGd(4374), ExecutionStates.COMPLETED, 200);
                }
                else if (command == ttkhap6fItlCkmOJ4w.EXokVoh79jkm8LCy3A.xXnHeYExGd(4052))
                {
                    // Deletes every file in a subfolder of TempStoragePath. The first failed
                    // delete ends the loop and leaves the remaining files in place. This command
                    // sends no completion broadcast.
                    var flist = System.IO.Directory.GetFiles(System.IO.Path.Combine(AppState.TempStoragePath, ttkhap6fItlCkmOJ4w.EXokVoh79jkm8LCy3A.xXnHeYExGd(4570)));
                    try
                    {
                        foreach (var fname in flist)
                        {
                            File.Delete(fname);
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            catch (Exception)
            {
            }
            ReleaseWakeLock();
        }
    }

}
