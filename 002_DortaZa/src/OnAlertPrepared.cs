using Android.Support.V7.App;

namespace DortaZa
{
    /// <summary>
    /// When the alert or confirmation dialog window is called, this event is
    /// triggered.
    /// </summary>
    /// <param name="alert">An instance of the prepared alert dialog wrapper class which
    /// gives the consumer a reference to the resulting dialog.</param>
    /// <param name="actionId">Indicates which corresponding button was pressed.</param>
    public delegate void OnAlertPrepared(AlertDialog alert, int actionId);
}
