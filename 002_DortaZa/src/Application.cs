/*
 * Routes event intents to local broadcast receivers and/or one global receiver on a background
 * task, and starts services while keeping the device awake. For subclasses of SequencialService or
 * ConcurrentService, QueueServiceTask creates that kind's state on first use, acquires its partial
 * wake lock once and counts each started task. ServiceTaskCompleted with 1001 (sequential) or 1002
 * (concurrent) lowers that count, and at zero it releases the lock and drops the state. Both
 * methods lock on the application context so the count and the state change together.
 */
using System;
using System.Threading.Tasks;
using Android.Content;
using Android.Runtime;
using Android.Support.V4.Content;

namespace DortaZa {
    public class Application : Android.App.Application {
        private SequencialServicesState sequencialServicesState;
        private ConcurrentServicesState concurrentServicesState;

        public object GlobalEventReceiver { get; set; }
        public object GcmHandler { get; set; }

        public ApplicationState MainAppState { get; set; }

        public Application() : base() { }

        public Application(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public void SendEvent(Intent eventIntent, EventFlowStrategy strategy) {
            // The work runs on a pool thread, so SendEvent returns before any receiver has run.
            Task.Run(() => {
                if (strategy == EventFlowStrategy.GlobalOnly) {
                    if (GlobalEventReceiver != null) {
                        // If the stored object is not a GlobalEventReceiver, the cast yields null
                        // and the event is dropped without error.
                        var receiver = GlobalEventReceiver as GlobalEventReceiver;
                        if (receiver != null) {
                            receiver.OnGlobalEventReceived(Android.App.Application.Context, eventIntent);
                        }
                    }
                } else {
                    // Local receivers run synchronously on this thread, before the extra is
                    // checked below.
                    LocalBroadcastManager.GetInstance(Android.App.Application.Context).SendBroadcastSync(eventIntent);
                    // Both always forwards the event; GlobalIfNoLocalHandlerExit forwards it
                    // unless the extra equals valueTrue; any other strategy stops after the local
                    // broadcast.
                    if (strategy == EventFlowStrategy.Both
                        || (strategy == EventFlowStrategy.GlobalIfNoLocalHandlerExit
                            && eventIntent.GetStringExtra(StringResources.IntentLocalReceiverExistKey) != StringResources.valueTrue)) {
                        if (GlobalEventReceiver != null) {
                            var receiver = GlobalEventReceiver as GlobalEventReceiver;
                            if (receiver != null) {
                                receiver.OnGlobalEventReceived(Android.App.Application.Context, eventIntent);
                            }
                        }
                    }
                }
            });
        }

        public void QueueServiceTask(Intent intent, Type classType) {
            // This is the same lock that ServiceTaskCompleted takes, so a completion cannot
            // release the wake lock between the count check and the increment.
            lock (Android.App.Application.Context) {
                try {
                    // IsSubclassOf is false for the base types themselves and for unrelated types,
                    // and then nothing is started or counted.
                    if (classType.IsSubclassOf(typeof(SequencialService))) {
                        if (sequencialServicesState == null) {
                            sequencialServicesState = new SequencialServicesState();
                        }
                        var wks = sequencialServicesState;
                        // Only the first task of a batch creates and acquires the lock; later
                        // tasks share it until the count falls back to zero.
                        if (wks.WakeLock == null) {
                            var pwrMgr = Android.OS.PowerManager.FromContext(Android.App.Application.Context);
                            wks.WakeLock = pwrMgr.NewWakeLock(Android.OS.WakeLockFlags.Partial, StringResources.LogTagWakeLockSequencial);
                            wks.WakeLock.Acquire();
                        }
                        // For example, three queued tasks give a RefCount of 3, and the lock is
                        // held until the third completion.
                        wks.RefCount++;
                        intent.SetClass(Android.App.Application.Context, classType);
                        Android.App.Application.Context.StartService(intent);
                    } else if (classType.IsSubclassOf(typeof(ConcurrentService))) {
                        if (concurrentServicesState == null) {
                            concurrentServicesState = new ConcurrentServicesState();
                        }
                        var cwks = concurrentServicesState;
                        if (cwks.WakeLock == null) {
                            var pwrMgr = Android.OS.PowerManager.FromContext(Android.App.Application.Context);
                            cwks.WakeLock = pwrMgr.NewWakeLock(Android.OS.WakeLockFlags.Partial, StringResources.LogTagWakeLockConcurrent);
                            cwks.WakeLock.Acquire();
                        }
                        cwks.RefCount++;
                        intent.SetClass(Android.App.Application.Context, classType);
                        Android.App.Application.Context.StartService(intent);
                    }
                } catch (Exception) {
                    // A task that did not start gives its count (and a lock no other task holds) back, and the
                    // caller learns why.
                    ServiceTaskCompleted(classType.IsSubclassOf(typeof(SequencialService)) ? 1001 : 1002);
                    // Monitor locks are re-entrant, so the call above runs inside this lock on the
                    // same thread before the exception is rethrown.
                    throw;
                }
            }
        }

        /** Returns true if the caller should exit/complete */
        public bool ServiceTaskCompleted(int identifier) {
            // Unknown identifiers leave all state alone and tell the caller to exit.
            if (identifier != 1001 && identifier != 1002) {
                return true;
            }
            bool exitOp = false;
            Android.Content.Context context = Android.App.Application.Context;
            lock (context) {
                try {
                    if (identifier == 1001) {
                        var wks = sequencialServicesState;
                        // With no state (never queued, or already released), nothing changes and
                        // false is returned.
                        if (wks != null) {
                            wks.RefCount--;
                            // Using <= rather than == lets surplus completions still end the
                            // batch; for example, RefCount 1 drops to 0, the lock is released, the
                            // state is cleared and true is returned.
                            if (wks.RefCount <= 0) {
                                wks.WakeLock.Release();
                                sequencialServicesState = null;
                                exitOp = true;
                            }
                        }
                    } else if (concurrentServicesState != null) {
                        var cwks = concurrentServicesState;
                        cwks.RefCount--;
                        if (cwks.RefCount <= 0) {
                            cwks.WakeLock.Release();
                            concurrentServicesState = null;
                            exitOp = true;
                        }
                    }
                } catch (Exception) {
                    // Any failure while releasing is reported as exit, so the caller still
                    // finishes.
                    exitOp = true;
                }
            }
            return exitOp;
        }
    }
}
