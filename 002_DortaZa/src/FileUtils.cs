using System;
using System.IO;
using System.Security.Cryptography;
using Android.App;
using Android.Content;
using Android.Database;
using Android.Net;
using Android.OS;
using Android.Provider;
using Environment = System.Environment;
using Uri = Android.Net.Uri;

namespace DortaZa
{
    public static class FileUtils
    {
        /// <summary>
        /// Returns false only on IOException; other exceptions, such as denied access or bad
        /// arguments, reach the caller.
        /// </summary>
        public static bool CopyFile(string srcFilePath, string dstFilePath, bool overwrite = true, bool deleteSourceAfterCopy = false, bool preventGalleryAppearence = true)
        {
            try
            {
                var dirPath = System.IO.Path.GetDirectoryName(dstFilePath);

                if (!System.IO.Directory.Exists(dirPath))
                {
                    System.IO.Directory.CreateDirectory(dirPath);

                    // The gallery marker is written only for a folder this call created, never for
                    // one that already existed.
                    if (preventGalleryAppearence)
                        PreventFolderFromAppearingInGallery(dirPath);
                }

                File.Copy(srcFilePath, dstFilePath, overwrite);

                // The source is deleted only after the copy succeeded, so a failed copy never
                // loses it.
                if (deleteSourceAfterCopy)
                    File.Delete(srcFilePath);

                return true;
            }
            catch (IOException)
            {
                return false;
            }
        }

        /// <summary>
        /// Generates a new file path if provided one exists, so the file won't be overwritten. up to 50.
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns>If false was returned it means the file couldn't be created. The file is probably existing and the loop has expired</returns>
        public static bool GetUniqueFilePath(ref string filePath)
        {
            int i = 1;

            var directoryPath = Path.GetDirectoryName(filePath);

            var fileNameWithoutExtension = Path.GetFileNameWithoutExtension(filePath);
            var fileExtension = Path.GetExtension(filePath);

            // Each try builds on the original name, so "a.txt" gives "a_1.txt", then "a_2.txt", up
            // to "a_49.txt".
            while (File.Exists(filePath) && i != 50)
            {
                filePath = Path.Combine(directoryPath, fileNameWithoutExtension + "_" + i + fileExtension);

                i += 1;
            }

            // False when even "_49" exists.
            return !File.Exists(filePath);
        }

        public static string GetAbsoluteFilePathFromUri(Uri uri, Activity activity)
        {
            string filePath;

            // Document URIs need API 19 (KitKat) or higher; other URIs fall back to the scheme
            // checks below.
            var useNewDocTree = (int)Build.VERSION.SdkInt >= 19 && DocumentsContract.IsDocumentUri(activity, uri);

            //This is done only with newer versions of Android. Also we must be working with media content, therefor the condition of most of the if statements
            if (useNewDocTree)
            {
                if (IsExternalStorageDocument(uri))
                {
                    var docId = DocumentsContract.GetDocumentId(uri);

                    // The document id has the form "type:rest", and split[1] is the part after the
                    // first colon.
                    var split = docId.Split(':');

                    filePath = string.Concat(Android.OS.Environment.ExternalStorageDirectory?.ToString(), "/", split[1]);
                }
                else if (IsDownloadsDocument(uri))
                {
                    var id = DocumentsContract.GetDocumentId(uri);

                    // A document id that is not a number (as newer systems give) names no row here,
                    // so the path stays empty.
                    long downloadId;
                    var contentUri = long.TryParse(id, out downloadId) ? ContentUris.WithAppendedId(Uri.Parse("content://downloads/public_downloads"), downloadId) : null;

                    filePath = contentUri == null ? string.Empty : GetDataColumn(activity, contentUri, null, null);
                }
                else if (IsMediaDocument(uri))
                {
                    var docId = DocumentsContract.GetDocumentId(uri);

                    var split = docId.Split(':');

                    var type = split[0];

                    Uri contentUri = null;

                    if ("image".Equals(type, StringComparison.OrdinalIgnoreCase))
                        contentUri = MediaStore.Images.Media.ExternalContentUri;
                    else if ("video".Equals(type, StringComparison.OrdinalIgnoreCase))
                        contentUri = MediaStore.Video.Media.ExternalContentUri;
                    else if ("audio".Equals(type, StringComparison.OrdinalIgnoreCase))
                        contentUri = MediaStore.Audio.Media.ExternalContentUri;

                    var selectionArgs = new[]
                    {
                        split[1]
                    };

                    filePath = GetDataColumn(activity, contentUri, "_id=?", selectionArgs);
                }
                else
                {
                    // Unknown document providers give an empty string, not null.
                    filePath = string.Empty;
                }
            }
            else if ("content".Equals(uri.Scheme, StringComparison.OrdinalIgnoreCase))
            {
                filePath = GetDataColumn(activity, uri, null, null);
            }
            else if ("file".Equals(uri.Scheme, StringComparison.OrdinalIgnoreCase))
            {
                filePath = uri.Path;
            }
            else
            {
                filePath = string.Empty;
            }

            return filePath;
        }

        /// <summary>
        /// Reads the "_data" column of the first row; returns empty when the cursor is null or has no rows.
        /// </summary>
        public static string GetDataColumn(Activity activity, Uri uri, string selection, string[] selectionArgs)
        {
            var result = string.Empty;

            var columns = new string[]
            {
                "_data"
            };

            Android.Database.ICursor cursor = activity.ManagedQuery(uri, columns, selection, selectionArgs, null);

            try
            {
                if (cursor != null)
                {
                    var columnIndex = cursor.GetColumnIndexOrThrow("_data");

                    // An empty cursor has no first row and leaves the result empty.
                    if (cursor.MoveToFirst())
                        result = cursor.GetString(columnIndex);
                }
            }
            finally
            {
                // The cursor is disposed whatever happens above.
                if (cursor != null)
                    cursor.Dispose();
            }

            return result;
        }

        public static bool IsExternalStorageDocument(Uri uri)
        {
            return "com.android.externalstorage.documents".Equals(uri.Authority);
        }

        public static bool IsDownloadsDocument(Uri uri)
        {
            return "com.android.providers.downloads.documents".Equals(uri.Authority);
        }

        public static bool IsMediaDocument(Uri uri)
        {
            return "com.android.providers.media.documents".Equals(uri.Authority);
        }

        public static void PreventFolderFromAppearingInGallery(string folderPath)
        {
            // The marker file goes into the folder itself.
            using (System.IO.File.Create(System.IO.Path.Combine(folderPath, ".hack_prevent_folder_from_appearing_in_gallery")))
            {
                // Intentionally left blank
            }
        }

        public static string GetFileExtension(string filePath)
        {
            var fileExtension = Path.GetExtension(filePath);

            // Drops the dot and uppercases it: "photo.jpeg" gives "JPEG", and "x.webmx" is cut to
            // "WEBM".
            if (!string.IsNullOrEmpty(fileExtension))
                fileExtension = fileExtension.Substring(1).ToUpper();

            // A null path gives a null extension here and Length throws.
            if (fileExtension.Length > 4)
                fileExtension = fileExtension.Substring(0, 4).ToUpper();

            return fileExtension;
        }

        public static string GetFileChecksum(string filePath)
        {
            var result = string.Empty;

            FileStream stream = null;

            try
            {
                // FileMode.Open throws for a missing file; the catch turns every failure into an
                // empty string.
                stream = new FileStream(filePath, FileMode.Open);

                stream.Position = 0;

                var hash = SHA256.Create().ComputeHash(stream);

                // Lowercase hex, two characters per byte, 64 characters for SHA-256.
                foreach (var @byte in hash)
                    result += string.Format("{0:x2}", @byte);
            }
            catch (Exception)
            {

            }

            // The stream is closed after the catch, so it is closed whether or not hashing failed.
            if (stream != null)
                stream.Close();

            return result;
        }

        // most of the time the path to our internal storage is /data/data/<my_package_name>, but it's me concerned the name of the internal folder
        // could change in the future (if Google wants it), so we use this API

        public static string GetAppDataDirectoryPath()
        {
            return Environment.GetFolderPath(Environment.SpecialFolder.Personal);
        }
    }
}
