/*
 * Forwards each received broadcast intent to a callback on an activity's UI thread, after tagging
 * the intent with a "formName" extra, and offers an empty overridable hook for global events.
 */
namespace DortaZa
{
    using System;
    using Android.App;
    using Android.Content;

    [BroadcastReceiver]
    public class EventReceiver : BroadcastReceiver
    {
        private readonly EventCallback OnReceiveNotification;
        private readonly Activity _CurrentActivity;

        public EventReceiver(Activity currentActivity, EventCallback onReceiveNotification)
        {
            _CurrentActivity = currentActivity;
            OnReceiveNotification = onReceiveNotification;
        }
        public override void OnReceive(Context context, Intent intent)
        {

            // The extra is added before dispatch, so the callback sees it; its value is this
            // receiver's ToString result.
            intent.PutExtra("formName", this.ToString());
            try
            {
                // Nothing is dispatched if either the activity or the callback is null.
                if (_CurrentActivity != null && OnReceiveNotification != null)
                    _CurrentActivity.RunOnUiThread(() => OnReceiveNotification?.Invoke(intent));
            }
            catch (Exception)
            {
            }

        }
    }

    public class GlobalEventReceiver
    {
        /// <summary>
        /// Does nothing unless a subclass overrides it.
        /// </summary>
        public virtual void OnGlobalEventReceived(Context context, Intent intent)
        {

        }
    }
}
