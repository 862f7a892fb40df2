// Stand-in for the file picker plug-in (Plugin.FilePicker.CrossFilePicker, Plugin.FilePicker.Abstractions: IFilePicker,
// FileData): PickFile returns the file that the device has been told the user picks (once), or null when the user
// cancels (nothing was told).
using System.Threading.Tasks;
using Plugin.FilePicker.Abstractions;

namespace Plugin.FilePicker
{
	public partial class CrossFilePicker
	{
		/// <summary>The file the user picks next; null means the user cancels.</summary>
		public static FileData NextPick { get; set; }
		/// <summary>How many times the picker was shown.</summary>
		public static int PickCount { get; set; }
		public static IFilePicker Current { get; } = new FilePickerImplementation();
	}

	public partial class FilePickerImplementation : IFilePicker
	{
		public Task<FileData> PickFile()
		{
			lock (typeof(CrossFilePicker))
			{
				CrossFilePicker.PickCount++;
				var pick = CrossFilePicker.NextPick;
				CrossFilePicker.NextPick = null;
				return Task.FromResult(pick);
			}
		}
	}
}

namespace Plugin.FilePicker.Abstractions
{
	public partial interface IFilePicker
	{
		Task<FileData> PickFile();
	}

	public partial class FileData
	{
		public FileData(string fileName, byte[] dataArray) { FileName = fileName; DataArray = dataArray; }
		public string FileName { get; }
		public byte[] DataArray { get; }
	}
}
