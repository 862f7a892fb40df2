/*
 * Shows a progress dialog the user cannot cancel and locks screen orientation until Cancel. Show
 * and Cancel should be paired.
 */
using Android.App;

namespace DortaZa
{
    public class StrictProgressIndicator
    {
        private readonly Activity activity;
        private ProgressDialog progressDialog;

        public StrictProgressIndicator(Activity activity)
        {
            this.activity = activity;
        }

        public void Show(string message)
        {
            PlatformUtils.LockScreenOrientation(activity);

            // The arguments set no title, an indeterminate spinner, and no cancel by the user.
            progressDialog = ProgressDialog.Show(activity, string.Empty, message, true, false);
        }

        public void Cancel()
        {
            // Before Show, or after an earlier Cancel, there is no dialog and nothing to do.
            if (progressDialog == null)
                return;
            progressDialog.Cancel();

            progressDialog.Dispose();
            progressDialog = null;

            PlatformUtils.ReleaseScreenOrientationLock(activity);
        }
    }
}
