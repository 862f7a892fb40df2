namespace AppLib
{
	public static partial class Imaging
	{
		/// <summary>
		/// Start of a file name's extension; RotatePostImage cuts the name at its last one.
		/// </summary>
		public const string FileSuffix = ".";
	}
}
