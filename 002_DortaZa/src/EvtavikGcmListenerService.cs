/*
 * Extends the GCM listener service with overrides of the deleted-message, sent and send-error
 * callbacks that only call the base, and leaves subclasses to supply the intent used for
 * notifications.
 */
using Android.Content;
using Android.Gms.Gcm;
using Java.Interop;
using Android.Support.V4.Content;
using Android.App;

namespace DortaZa
{
    public abstract class EvtavikGcmListenerService : GcmListenerService
    {
        public override void OnDeletedMessages()
        {
            base.OnDeletedMessages();
        }

        public override void OnMessageSent(string msgId)
        {
            base.OnMessageSent(msgId);
        }

        public override void OnSendError(string msgId, string error)
        {
            base.OnSendError(msgId, error);
        }

        public abstract Intent GetNotificationIntent();
    }
}
