/*
 * Wraps Android platform calls for the rest of the app: typed reads and writes of private
 * SharedPreferences, opening the app's store page, getting a data folder path, pinning and
 * releasing screen orientation, and handing a file to another app via an ACTION_VIEW chooser. All
 * members are static and hold no shared state. Each preference call opens the named preferences
 * file by itself, so any two calls that use the same name and key see each other's values.
 * LockScreenOrientation and ReleaseScreenOrientationLock are meant to be used as a pair around
 * work that must not be interrupted by rotation.
 */
using System;
using System.IO;
using Android;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Net;
using Android.Support.V4.Content;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using Java.IO;
using File = Java.IO.File;

namespace DortaZa
{
    public static class PlatformUtils
    {
        /// <summary>
        /// Returns defValue when the key is absent. Opening the named file in Private mode creates
        /// it if needed, and only this app can read it.
        /// </summary>
        public static string GetStringPreference(string prefName, string prefKey, string defValue)
        {
            using (var pref = Application.Context.GetSharedPreferences(prefName, FileCreationMode.Private))
            {
                return pref.GetString(prefKey, defValue);
            }
        }

        /// <summary>
        /// Commit writes synchronously before returning. This method returns false only when an
        /// exception is thrown while opening, editing or committing.
        /// </summary>
        public static bool SetStringPreference(string prefName, string prefKey, string value)
        {
            try
            {
                using (var pref = Application.Context.GetSharedPreferences(prefName, FileCreationMode.Private))
                {
                    using (var editor = pref.Edit())
                    {
                        editor.PutString(prefKey, value);
                        editor.Commit();
                        return true;
                    }
                }
            }
            catch (Exception)
            {
                return false;
            }
        }
        /// <summary>
        /// Returns defValue when the key is absent.
        /// </summary>
        public static bool GetBoolPreference(string prefName, string prefKey, bool defValue)
        {
            using (var pref = Application.Context.GetSharedPreferences(prefName, FileCreationMode.Private))
            {
                return pref.GetBoolean(prefKey, defValue);
            }
        }

        /// <summary>
        /// Same flow as SetStringPreference but stores a boolean. Returns false only if an
        /// exception is thrown.
        /// </summary>
        public static bool SetBoolPreference(string prefName, string prefKey, bool value)
        {
            try
            {
                using (var pref = Application.Context.GetSharedPreferences(prefName, FileCreationMode.Private))
                {
                    using (var editor = pref.Edit())
                    {
                        editor.PutBoolean(prefKey, value);
                        editor.Commit();
                        return true;
                    }
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Returns defValue when the key is absent.
        /// </summary>
        public static int GetIntPreference(string prefName, string prefKey, int defValue)
        {
            using (var pref = Application.Context.GetSharedPreferences(prefName, FileCreationMode.Private))
            {
                return pref.GetInt(prefKey, defValue);
            }
        }

        /// <summary>
        /// Same flow as SetStringPreference but stores an int. Returns false only if an exception
        /// is thrown.
        /// </summary>
        public static bool SetIntPreference(string prefName, string prefKey, int value)
        {
            try
            {
                using (var pref = Application.Context.GetSharedPreferences(prefName, FileCreationMode.Private))
                {
                    using (var editor = pref.Edit())
                    {
                        editor.PutInt(prefKey, value);
                        editor.Commit();
                        return true;
                    }
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Tries the market: scheme first, which a store app on the device can handle. If starting
        /// that activity throws, for example because no app accepts the scheme, it retries with the
        /// web URL for the same package id. That second start is not guarded, so its exception
        /// reaches the caller.
        /// </summary>
        public static void OpenAppInPlayStore(Activity ctx)
        {
            try
            {
                ctx.StartActivity(new Intent(Intent.ActionView, Android.Net.Uri.Parse("market://details?id=" + ctx.ApplicationContext.PackageName)));
            }
            catch (Exception)
            {

                ctx.StartActivity(new Intent(Intent.ActionView, Android.Net.Uri.Parse("https://play.google.com/store/apps/details?id=" + ctx.ApplicationContext.PackageName)));
            }
        }

        public static string GetAppDataDirectoryPath()
        {
            // Resolves the Personal special folder through .NET rather than through an Android
            // Context.
            return System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
        }

        /// <summary>
        /// Turns the current orientation into a fixed RequestedOrientation, so the screen stays in
        /// its present position until ReleaseScreenOrientationLock is called. The configuration
        /// orientation and the display rotation are read together because rotation is measured from
        /// the device's natural position, and that position differs between phones and tablets. Any
        /// combination not listed leaves RequestedOrientation unchanged.
        /// </summary>
        public static void LockScreenOrientation(Activity act)
        {
            switch (act.Resources.Configuration.Orientation)
            {
                case Android.Content.Res.Orientation.Landscape:
                    switch (act.WindowManager.DefaultDisplay.Rotation)
                    {
                        // A landscape configuration at rotation 0 means the device is naturally
                        // landscape. At 90 it is a portrait device turned one way; at 180 and 270
                        // the same two devices are turned the opposite way.
                        case SurfaceOrientation.Rotation0:
                        case SurfaceOrientation.Rotation90:
                            act.RequestedOrientation = ScreenOrientation.Landscape;
                            break;
                        case SurfaceOrientation.Rotation180:
                        case SurfaceOrientation.Rotation270:
                            act.RequestedOrientation = ScreenOrientation.ReverseLandscape;
                            break;
                    }
                    break;
                case Android.Content.Res.Orientation.Portrait:
                    switch (act.WindowManager.DefaultDisplay.Rotation)
                    {
                        // A portrait configuration at rotation 270, for example, is a
                        // landscape-natural device turned to portrait, which counts as normal
                        // portrait here. Rotation 90 or 180 gives reverse portrait.
                        case SurfaceOrientation.Rotation0:
                        case SurfaceOrientation.Rotation270:
                            act.RequestedOrientation = ScreenOrientation.Portrait;
                            break;
                        case SurfaceOrientation.Rotation90:
                        case SurfaceOrientation.Rotation180:
                            act.RequestedOrientation = ScreenOrientation.ReversePortrait;
                            break;
                    }

                    break;
                // A square configuration carries no hint of the natural position, so each rotation
                // maps straight to one orientation: 0 to portrait, 90 to landscape, 180 to reverse
                // portrait, 270 to reverse landscape.
                case Android.Content.Res.Orientation.Square:
                    switch (act.WindowManager.DefaultDisplay.Rotation)
                    {
                        case SurfaceOrientation.Rotation0:
                            act.RequestedOrientation = ScreenOrientation.Portrait;
                            break;
                        case SurfaceOrientation.Rotation90:
                            act.RequestedOrientation = ScreenOrientation.Landscape;
                            break;
                        case SurfaceOrientation.Rotation180:
                            act.RequestedOrientation = ScreenOrientation.ReversePortrait;
                            break;
                        case SurfaceOrientation.Rotation270:
                            act.RequestedOrientation = ScreenOrientation.ReverseLandscape;
                            break;
                    }
                    break;
            }
        }

        public static void ReleaseScreenOrientationLock(Activity act)
        {
            // Unspecified hands orientation choice back to the system and undoes the lock.
            act.RequestedOrientation = ScreenOrientation.Unspecified;
        }

        public static void OpenFileInOtherApp(Activity act, string filePath, string tempFilePath, string extension)
        {
            // An empty extension is taken from the path; a path that has none ends quietly, with
            // no message.
            if (string.IsNullOrEmpty(extension))
            {
                // Path.GetExtension keeps the leading dot, so Substring(1) removes it:
                // "report.PDF" gives ".PDF" and then "PDF".
                extension = Path.GetExtension(filePath);
                if (!string.IsNullOrEmpty(extension)) extension = extension.Substring(1);
                if (string.IsNullOrEmpty(extension)) return;
            }

            // The extension is lowercased before lookup, so "PDF" is looked up as "pdf". An
            // extension passed by the caller must already be without a dot.
            string mimeType = MimeTypeMap.Singleton.GetMimeTypeFromExtension(extension.ToLower());
            if (!string.IsNullOrEmpty(mimeType))
            {
                using (File file = new File(filePath))
                {
                    var intent = new Intent(Intent.ActionView);
                    // The file is shared through a content URI from the FileProvider whose
                    // authority is the package name plus ".provider". GetUriForFile throws if the
                    // file lies outside the provider's configured paths. This overload has no
                    // try/catch, so such errors reach the caller.
                    var uri = FileProvider.GetUriForFile(act, act.ApplicationContext.PackageName + ".provider", file);
                    intent.SetDataAndType(uri, mimeType);
                    // Gives the receiving app temporary read access to the content URI. Without
                    // this flag it could not open the file.
                    intent.AddFlags(ActivityFlags.GrantReadUriPermission);
                    act.StartActivity(Intent.CreateChooser(intent, "Open file"));
                }
            }
            else
            {
                Toast.MakeText(act, "Unknown file type", ToastLength.Long).Show();
            }
        }

        /// <summary>
        /// Same flow as the overload above, but it first checks that the file exists and always
        /// derives the extension from the path. Any exception is shown to the user as a toast
        /// instead of being thrown.
        /// </summary>
        public static void OpenFileInOtherApp(Activity act, string filePath)
        {
            try
            {
                if (!System.IO.File.Exists(filePath))
                {
                    Toast.MakeText(act, "File not found", ToastLength.Long).Show();
                    return;
                }
                string extension = Path.GetExtension(filePath);
                if (!string.IsNullOrEmpty(extension)) extension = extension.Substring(1);
                // A file with no extension returns silently, the same as in the other overload.
                if (string.IsNullOrEmpty(extension)) return;

                string mimeType = MimeTypeMap.Singleton.GetMimeTypeFromExtension(extension.ToLower());
                if (!string.IsNullOrEmpty(mimeType))
                {
                    using (File file = new File(filePath))
                    {
                        var intent = new Intent(Intent.ActionView);
                        var uri = FileProvider.GetUriForFile(act, act.ApplicationContext.PackageName + ".provider", file);
                        intent.SetDataAndType(uri, mimeType);
                        intent.AddFlags(ActivityFlags.GrantReadUriPermission);
                        act.StartActivity(Intent.CreateChooser(intent, "Open file"));
                    }
                }
                else
                {
                    Toast.MakeText(act, "Unknown file type", ToastLength.Long).Show();
                }
            }
            catch (Exception exception)
            {
                Toast.MakeText(act, exception.Message, ToastLength.Long).Show();
            }
        }
    }
}
