/*
 * Extends AlertDialog.Builder to show a message with an optional title, and calls back when the
 * user cancels. Display must run before Dismiss has anything to close, and Dismiss clears the
 * reference, so repeat calls do nothing.
 */
using Android.Content;
using Android.Runtime;
using Android.Support.V7.App;
using Android.Views;

namespace DortaZa
{
    public class SimpleAlertDialog : AlertDialog.Builder, IDialogInterfaceOnCancelListener
    {
        AlertDialog dialog;

        public void SetPromptIcon(int resId)
        {
            SetIcon(resId);
        }

        readonly OnDialogDismissed onDialogDismissed;

        /// <summary>
        /// A theme id of 0 or less gives the default dialog theme.
        /// </summary>
        public SimpleAlertDialog(Context context, int themeId, string message) : base(context, themeId > 0 ? themeId : 0)
        {
            SetMessage(message);
        }

        public SimpleAlertDialog(Context context, int themeId, string title, string message, OnDialogDismissed onDialogDismissed) : this(context, themeId, message)
        {
            SetTitle(title);
            this.onDialogDismissed = onDialogDismissed;
        }

        public void Display(bool isCancelable = true, View view = null)
        {
            // Each call builds a new dialog, and Dismiss acts only on the latest one.
            dialog = Create();

            dialog.SetOnCancelListener(this);

            // Touching outside never closes the dialog; the back key still cancels it unless
            // isCancelable is false.
            dialog.SetCanceledOnTouchOutside(false);

            if (!isCancelable)
                dialog.SetCancelable(false);

            if (view != null)
                dialog.SetView(view);

            dialog.Show();
        }

        /// <summary>
        /// Fires only on cancellation; closing through Dismiss does not call it.
        /// </summary>
        public void OnCancel(IDialogInterface dialog)
        {
            if (onDialogDismissed != null)
                onDialogDismissed();
        }

        public void Dismiss()
        {
            if (dialog != null)
            {
                dialog.Dismiss();

                dialog = null;
            }
        }
    }
}
