/*
 * Wraps an AlertDialog builder: once configured through its setter properties, it creates and
 * shows the dialog and reports a user cancel to an observer. Display builds the dialog, applies
 * the two cancel flags, lets an optional callback adjust it before showing, and keeps it so
 * Dismiss can close it later. OnCancel passes the observer the action id fixed at construction.
 */
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Support.V7.App;
using Android.Views;
namespace DortaZa {
    public class Alert : AlertDialog.Builder, IDialogInterfaceOnCancelListener {
        private AlertDialog alert;
        private readonly int alertActionId;
        private readonly OnAlertDismissed observer;

        public Alert(Context context, OnAlertDismissed observer, int actionId) : base(context) {
            this.observer = observer;
            alertActionId = actionId;
        }

        public Alert(Context context, int themeResId, OnAlertDismissed observer, int actionId) : base(context, themeResId) {
            this.observer = observer;
            alertActionId = actionId;
        }

        public bool CancelOnTouchOutside { get; set; }

        public bool IsCancelable { get; set; }

        public string Title { set { SetTitle(value); } }

        public int TitleResource { set { SetTitle(value); } }

        public string Message { set { SetMessage(value); } }

        public int MessageResource { set { SetMessage(value); } }

        public int IconResource {
            set {
                // A value of -1 means no icon, so the builder's icon stays unset.
                if (value != -1) {
                    SetIcon(value);
                }
            }
        }

        public void Display(OnAlertPrepared onPreparedCallback = null, int actionId = 0) {
            alert = Create();
            // The cancel flags are read only here, so they must be set before Display is called.
            alert.SetCancelable(IsCancelable);
            alert.SetOnCancelListener(this);
            alert.SetCanceledOnTouchOutside(CancelOnTouchOutside);

            if (onPreparedCallback != null) {
                // This actionId is the Display argument, not the constructor's id that OnCancel
                // reports.
                onPreparedCallback(alert, actionId);
            }

            alert.Show();
        }

        public void OnCancel(IDialogInterface dialog) {
            if (observer != null) {
                observer(alertActionId);
            }
        }

        public void Dismiss() {
            if (alert != null) {
                alert.Dismiss();
                alert = null;
            }
        }
    }
}
