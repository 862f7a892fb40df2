using System;
using Android.Content;
using Android.Graphics;
using DortaZa;
using Java.Interop;
using Android.Net;
using System.Threading.Tasks;
using System.IO;
using Android.Preferences;
using Android.Support.V4.Content;
using Path = System.IO.Path;

namespace AppLib
{
    public static class Global
    {
        public static object MsgUnreadCntLock = new object();

        public static int GetInternetConnectionType()
        {
            int connectionType = 0;

            try
            {
                using (var cm = (ConnectivityManager)Android.App.Application.Context.GetSystemService(Android.Content.Context.ConnectivityService))
                using (NetworkInfo networkInfo = cm.ActiveNetworkInfo)
                {
                    if (networkInfo != null && networkInfo.IsConnected)
                    {
                        if (networkInfo.Type == ConnectivityType.Wifi || networkInfo.Type == ConnectivityType.Wimax)
                        {
                            connectionType = (int)Enums.ConnectionMode.WiFi;
                        }
                        else
                        {
                            connectionType = (int)Enums.ConnectionMode.Cellular;
                        }
                    }
                    else
                    {
                        connectionType = (int)Enums.ConnectionMode.None;
                    }
                }
            }
            catch (Exception)
            {
                connectionType = (int)Enums.ConnectionMode.Cellular;
            }

            return connectionType;
        }

        public static string GetFileSizeText(string filePath)
        {
            FileInfo fileInfo = new FileInfo(filePath);

            if (fileInfo.Length < 1024)
            {
                return fileInfo.Length.ToString() + " bytes";
            }
            else if (fileInfo.Length < 1048576)
            {
                return (fileInfo.Length / 1024).ToString() + " KB";
            }
            else
            {
                double result = (fileInfo.Length / 1048576.0);
                return result.ToString("F1") + " MB";
            }
        }

        public static void ResetUnreadMessageCount()
        {
            lock (MsgUnreadCntLock)
            {
                PlatformUtils.SetIntPreference("app_prefs", "unread_msg_count", 0);
            }
        }

        public static int GetUnreadMesageCount()
        {
            int unreadCount = 0;

            lock (MsgUnreadCntLock)
            {
                unreadCount = PlatformUtils.GetIntPreference("app_prefs", "unread_msg_count", 0);
            }

            return unreadCount;
        }

        public static void IncrementUnreadMessageCount()
        {
            lock (MsgUnreadCntLock)
            {
                int cnt = PlatformUtils.GetIntPreference("app_prefs", "unread_msg_count", 0);

                cnt++;

                PlatformUtils.SetIntPreference("app_prefs", "unread_msg_count", cnt);
            }
        }

        public static void SetSyncPending()
        {
            try
            {
                PlatformUtils.SetBoolPreference("app_prefs", "sync_pending", true);
            }
            catch { }
        }

        public static void ResetSyncPending()
        {
            try
            {
                PlatformUtils.SetBoolPreference("app_prefs", "sync_pending", false);
            }
            catch { }
        }

        public static bool GetSyncPending()
        {
            bool syncPending = false;

            try
            {
                syncPending = PlatformUtils.GetBoolPreference("app_prefs", "sync_pending", false);
            }
            catch { }

            return syncPending;
        }

        public static void ResetPartiallyProcessedPostStatus(InstituteDal dal)
        {
            foreach (DownloadQueue download in dal.QueryRecords<DownloadQueue>("select * from DownloadQueue where DownloadType = 1"))
            {
                Post post = dal.GetItem<Post>(download.Key);

                if (post.ID != 0)
                {
                    post.State = (int)Enums.PostState.New;
                    dal.SaveItem(post);
                }
            }

            dal.ExecuteScalerValue<int>("DELETE FROM DownloadQueue WHERE DownloadType != 3;");
        }

        public static bool IsPasscodeSet()
        {
            if (string.IsNullOrEmpty(PlatformUtils.GetStringPreference("app_prefs", "passcode", "")))
                return false;
            else
                return true;
        }
    }

    public static partial class Imaging
    {
        public static bool CompressImageEx(string imgPath)
        {
            try
            {
                bool compressImage = false;

                FileInfo fileInfo = new FileInfo(imgPath);

                if (fileInfo.Length > 102400)
                {
                    compressImage = true;
                }

                BitmapFactory.Options options = new BitmapFactory.Options();
                options.InJustDecodeBounds = true;
                BitmapFactory.DecodeFile(imgPath, options);

                int height = options.OutHeight;
                int width = options.OutWidth;

                int sampleSize = 1;
                float scale = 0;

                if (compressImage)
                {
                    if (width > height)
                    {
                        int tempWidth = width;
                        while ((tempWidth / 2) > 1000f)
                        {
                            tempWidth /= 2;
                            sampleSize *= 2;
                        }

                        scale = Math.Min(1f, 1000f / (float)tempWidth);
                    }
                    else
                    {
                        int tempHeight = height;
                        while ((tempHeight / 2) > 750f)
                        {
                            tempHeight /= 2;
                            sampleSize *= 2;
                        }

                        scale = Math.Min(1f, 750f / (float)tempHeight);
                    }
                }

                options.InSampleSize = sampleSize;
                options.InJustDecodeBounds = false;
                options.InPreferredConfig = Bitmap.Config.Argb8888;
                options.InScaled = false;
                options.InDither = false;

                Bitmap srcBmp = BitmapFactory.DecodeFile(imgPath, options);

                if (srcBmp == null)
                {
                    return false;
                }

                bool matrixCreated = false;

                try
                {
                    var matrix = new Matrix();

                    if (compressImage)
                    {
                        matrix.PostScale(scale, scale);
                    }

                    var orientation = new Android.Media.ExifInterface(imgPath).GetAttributeInt(Android.Media.ExifInterface.TagOrientation, (int)Android.Media.Orientation.Undefined);

                    if (orientation != (int)Android.Media.Orientation.Undefined)
                    {
                        switch (orientation)
                        {
                            case (int)Android.Media.Orientation.Rotate270:
                                matrix.PostRotate(270);
                                break;
                            case (int)Android.Media.Orientation.Rotate180:
                                matrix.PostRotate(180);
                                break;
                            case (int)Android.Media.Orientation.Rotate90:
                                matrix.PostRotate(90);
                                break;
                        }

                        matrixCreated = true;
                    }

                    if (compressImage || matrixCreated)
                    {
                        Bitmap newBmp = Bitmap.CreateBitmap(srcBmp, 0, 0, srcBmp.Width, srcBmp.Height, matrix, true);
                        if (newBmp != srcBmp)
                            srcBmp.Dispose();
                        srcBmp = newBmp;
                    }
                }
                catch (IOException) { }

                string ext = Path.GetExtension(imgPath);
                ext = string.IsNullOrEmpty(ext) ? string.Empty : ext.ToLower();

                int quality = 100;
                int size = 0;

                if ((int)Android.OS.Build.VERSION.SdkInt < 12)
                {
                    size = srcBmp.RowBytes * srcBmp.Height;
                }
                else if ((int)Android.OS.Build.VERSION.SdkInt < 19)
                {
                    size = srcBmp.ByteCount;
                }
                else
                {
                    size = srcBmp.AllocationByteCount;
                }

                if (ext != ".png")
                {
                    if (size > (512000))
                    {
                        quality = 80;
                    }
                    else if (size > (409600))
                    {
                        quality = 85;
                    }
                    else if (size > (307200))
                    {
                        quality = 90;
                    }
                    else if (size > (204800))
                    {
                        quality = 95;
                    }
                }

                if (compressImage || matrixCreated || quality < 100)
                {
                    using (FileStream fileStream = new FileStream(imgPath, FileMode.Create))
                    {
                        if (ext == ".png")
                        {
                            srcBmp.Compress(Bitmap.CompressFormat.Png, quality, fileStream);
                        }
                        else
                        {
                            srcBmp.Compress(Bitmap.CompressFormat.Jpeg, quality, fileStream);
                        }

                        fileStream.Flush();
                        fileStream.Dispose();
                    }
                }

                if (srcBmp != null)
                {
                    srcBmp.Dispose();
                }
            }
            catch { return false; }

            return true;
        }

        public static Task<Bitmap> DecodeBitmapAsync(string path)
        {
            return Task.Factory.StartNew<Bitmap>(() =>
            {
                return Imaging.DecodeBitmap(path);
            });
        }

        public static Bitmap DecodeBitmap(string path)
        {
            try
            {
                Bitmap source = BitmapFactory.DecodeFile(path);

                if (source != null)
                {
                    var screenSize = Android.App.Application.Context.Resources.DisplayMetrics;
                    float size = (screenSize.WidthPixels < screenSize.HeightPixels) ? (screenSize.WidthPixels / 2) : (screenSize.HeightPixels / 2);
                    float pixelRatio = (source.Width > source.Height) ? (float)source.Width / size : (float)source.Height / size;

                    int newHeight = (int)((float)source.Width / pixelRatio);
                    int newWidth = (int)((float)source.Height / pixelRatio);

                    Bitmap scaled = null;

                    if (newHeight > 0 && newWidth > 0)
                    {
                        scaled = Bitmap.CreateScaledBitmap(source, newHeight, newWidth, true);
                    }

                    source.Recycle();
                    source.Dispose();

                    return scaled;
                }
            }
            catch { }

            return null;
        }

        public static bool CompressBitmapToFileEx(Bitmap bmp, string filePath, Android.Graphics.Bitmap.CompressFormat format, int quality = 80)
        {
            try
            {
                string directory = Path.GetDirectoryName(filePath);

                if (!Directory.Exists(directory))
                {
                    Directory.CreateDirectory(directory);
                    FileUtils.PreventFolderFromAppearingInGallery(directory);
                }

                using (FileStream stream = new FileStream(filePath, FileMode.Create))
                {
                    bmp.Compress(format, quality, stream);

                    stream.Flush();

                    stream.Close();
                }

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static bool RotatePostImage(string localFilePath, string localTnFilePath, string localFileName, int postId, int angle, ref string changedFileName, InstituteDal dal)
        {
            try
            {
                string localFilePathEx = Path.Combine(localFilePath, localFileName);
                string localTnFilePathEx = string.Empty;

                var matrix = new Matrix();
                matrix.SetRotate(angle);

                Bitmap tempBitmap = BitmapFactory.DecodeFile(localFilePathEx);

                if (tempBitmap == null)
                {
                    return false;
                }

                Bitmap rotatedBitmap = Bitmap.CreateBitmap(tempBitmap, 0, 0, tempBitmap.Width, tempBitmap.Height, matrix, false);

                if (rotatedBitmap != null)
                {
                    string targetPath = localFilePathEx;

                    bool changeFileName = false;

                    string extension = Path.GetExtension(localFilePathEx);
                    extension = string.IsNullOrEmpty(extension) ? string.Empty : extension.ToLower();

                    if (extension.ToLower() != ".png")
                    {
                        localTnFilePathEx = Path.Combine(localTnFilePath, localFileName);

                        changeFileName = true;

                        int pos = localFileName.LastIndexOf(FileSuffix, StringComparison.OrdinalIgnoreCase);

                        if (pos != -1)
                        {
                            localFileName = localFileName.Substring(0, pos);
                        }

                        localFileName += ".png";

                        targetPath = Path.Combine(localFilePath, localFileName);
                    }

                    using (FileStream stream = new FileStream(targetPath, FileMode.Create))
                    {
                        rotatedBitmap.Compress(Bitmap.CompressFormat.Png, 100, stream);
                        stream.Flush();
                        stream.Close();
                    }

                    Bitmap thumbnail = DecodeBitmap(targetPath);

                    if (thumbnail != null)
                    {
                        CompressBitmapToFileEx(thumbnail, Path.Combine(localTnFilePath, localFileName), Bitmap.CompressFormat.Jpeg, 80);
                        thumbnail.Dispose();
                    }

                    tempBitmap.Dispose();
                    rotatedBitmap.Dispose();

                    if (changeFileName)
                    {
                        Post post = dal.GetItem<Post>(postId);

                        post.LocalImageFileName = localFileName;

                        if (!string.IsNullOrEmpty(post.FileExtension))
                        {
                            post.FileExtension = ".png";
                        }

                        post.FileSizeText = Global.GetFileSizeText(targetPath);

                        dal.SaveItem(post);

                        if (File.Exists(localFilePathEx))
                        {
                            File.Delete(localFilePathEx);
                        }

                        if (File.Exists(localTnFilePathEx))
                        {
                            File.Delete(localTnFilePathEx);
                        }

                        changedFileName = localFileName;
                    }

                    return true;
                }
            }
            catch { }

            return false;
        }

        public static bool RotateImage(string localFilePath, string localFileName, int angle)
        {
            try
            {
                string localFilePathEx = Path.Combine(localFilePath, localFileName);

                var matrix = new Matrix();
                matrix.SetRotate(angle);

                Bitmap tempBitmap = BitmapFactory.DecodeFile(localFilePathEx);

                if (tempBitmap == null)
                {
                    return false;
                }

                Bitmap rotatedBitmap = Bitmap.CreateBitmap(tempBitmap, 0, 0, tempBitmap.Width, tempBitmap.Height, matrix, false);

                if (rotatedBitmap != null)
                {
                    using (FileStream stream = new FileStream(localFilePathEx, FileMode.Create))
                    {
                        rotatedBitmap.Compress(Bitmap.CompressFormat.Png, 100, stream);
                        stream.Flush();
                        stream.Close();
                    }

                    tempBitmap.Dispose();
                    rotatedBitmap.Dispose();

                    return true;
                }
            }
            catch { }

            return false;
        }
    }
}
