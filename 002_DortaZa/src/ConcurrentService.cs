/*
 * Runs background work for Android services in two ways: ConcurrentService starts each command on
 * a thread-pool task, so commands can overlap, while SequencialService, an IntentService, handles
 * intents one after another. Both call the virtual ExecuteBackgroundTask, which subclasses
 * override, and ignore any exception it throws. Each then reports to the application through
 * ServiceTaskCompleted with its own code. Only the concurrent service stops itself, and only when
 * that call returns true. The two state classes just hold a reference count and a wake lock behind
 * get/set properties.
 */
using System;

using Android.App;
using Android.Content;
using Android.OS;

namespace DortaZa
{
    public class ConcurrentServicesState
    {
        private int refCount;

        private PowerManager.WakeLock wakeLock;

        public int RefCount
        {
            get { return refCount; } set { refCount = value; }
        }

        public PowerManager.WakeLock WakeLock
        {
            get { return wakeLock; } set { wakeLock = value; }
        }
    }

    public class ConcurrentService : Service
    {
        // storing the most recent command start id
        int lastStartId;

        public override IBinder OnBind(Intent intent)
        {
            return null;
        }

        public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
        {
            // The finishing task reads this field, not its own command's id, so StopSelfResult
            // gets the newest id recorded at that moment.
            lastStartId = startId;

            System.Threading.Tasks.Task.Run(() =>
            {
                try
                {
                    ExecuteBackgroundTask(intent);
                }
                catch (Exception)
                {

                }

                if ((Application as Application).ServiceTaskCompleted(1002))
                    StopSelfResult(lastStartId);
            });

            // If the process is killed, the system does not recreate the service until a new start
            // command arrives.
            return StartCommandResult.NotSticky;
        }

        protected virtual void ExecuteBackgroundTask(Intent intent)
        {

        }
    }

    public class SequencialServicesState
    {
        private int refCount;

        private PowerManager.WakeLock wakeLock;

        public int RefCount
        {
            get { return refCount; } set { refCount = value; }
        }

        public PowerManager.WakeLock WakeLock
        {
            get { return wakeLock; } set { wakeLock = value; }
        }
    }

    public class SequencialService : IntentService
    {
        public SequencialService(string identifier) : base(identifier)
        {
        }

        protected override void OnHandleIntent(Intent intent)
        {
            try
            {
                ExecuteBackgroundTask(intent);
            }
            catch (Exception)
            {

            }

            (Application as Application).ServiceTaskCompleted(1001);
        }

        protected virtual void ExecuteBackgroundTask(Intent intent)
        {

        }
    }
}
