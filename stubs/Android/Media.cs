// Stand-in for the Android framework (Android.Media.MediaPlayer): prepares a local audio file to learn its length.
// This device plays nothing and reads only WAV (RIFF) files; any other file fails to prepare, as unplayable
// content does on a device.
using System;
using System.IO;
using System.Text;

namespace Android.Media
{
	public partial class MediaPlayer : Java.Lang.Object
	{
		string source;

		public void SetDataSource(string path) => source = path;

		/// <summary>The length in milliseconds once prepared.</summary>
		public int Duration { get; private set; }

		public void Prepare()
		{
			if (source == null) throw new Java.Lang.IllegalStateException("No data source");
			if (!File.Exists(source)) throw new Java.IO.IOException("Prepare failed.: status=0x1");
			using var reader = new BinaryReader(File.OpenRead(source));
			if (reader.BaseStream.Length < 12 || Encoding.ASCII.GetString(reader.ReadBytes(4)) != "RIFF" ||
				reader.ReadInt32() < 0 || Encoding.ASCII.GetString(reader.ReadBytes(4)) != "WAVE")
				throw new Java.IO.IOException("Prepare failed.: status=0x1");
			int byteRate = 0;
			while (reader.BaseStream.Position + 8 <= reader.BaseStream.Length)
			{
				var id = Encoding.ASCII.GetString(reader.ReadBytes(4));
				var size = reader.ReadInt32();
				if (id == "fmt " && size >= 16)
				{
					reader.ReadBytes(8);
					byteRate = reader.ReadInt32();
					reader.ReadBytes(size - 12);
				}
				else if (id == "data" && byteRate > 0)
				{
					Duration = (int)(size * 1000L / byteRate);
					return;
				}
				else reader.BaseStream.Seek(size + (size & 1), SeekOrigin.Current);
			}
			throw new Java.IO.IOException("Prepare failed.: status=0x1");
		}
	}
}
