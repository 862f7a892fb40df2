// Stand-in for the Android framework's MIME map (Android.Webkit.MimeTypeMap): the common file extensions a device knows.
using System.Collections.Generic;

namespace Android.Webkit
{
	public partial class MimeTypeMap : Java.Lang.Object
	{
		static readonly Dictionary<string, string> types = new Dictionary<string, string>
		{
			["pdf"] = "application/pdf", ["doc"] = "application/msword", ["docx"] = "application/vnd.openxmlformats-officedocument.wordprocessingml.document",
			["xls"] = "application/vnd.ms-excel", ["xlsx"] = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet",
			["ppt"] = "application/vnd.ms-powerpoint", ["pptx"] = "application/vnd.openxmlformats-officedocument.presentationml.presentation",
			["txt"] = "text/plain", ["csv"] = "text/comma-separated-values", ["rtf"] = "text/rtf", ["htm"] = "text/html", ["html"] = "text/html",
			["xml"] = "text/xml", ["json"] = "application/json", ["js"] = "application/javascript", ["css"] = "text/css", ["zip"] = "application/zip",
			["apk"] = "application/vnd.android.package-archive", ["jpg"] = "image/jpeg", ["jpeg"] = "image/jpeg", ["png"] = "image/png",
			["gif"] = "image/gif", ["bmp"] = "image/bmp", ["webp"] = "image/webp", ["svg"] = "image/svg+xml", ["mp3"] = "audio/mpeg",
			["wav"] = "audio/x-wav", ["ogg"] = "audio/ogg", ["mp4"] = "video/mp4", ["3gp"] = "video/3gpp",
		};
		public static MimeTypeMap Singleton { get; } = new MimeTypeMap();
		/// <summary>
		/// Extensions outside this list give null here, though a device's larger table knows many
		/// more.
		/// </summary>
		public string GetMimeTypeFromExtension(string extension) => extension != null && types.TryGetValue(extension, out var type) ? type : null;
	}
}
