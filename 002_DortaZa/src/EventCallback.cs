/*
 * Declares a callback delegate whose Intent argument is optional and defaults to null.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;

namespace DortaZa
{
    public delegate void EventCallback(Intent intent = null);
}
