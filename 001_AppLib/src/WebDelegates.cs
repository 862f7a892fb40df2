namespace AppLib
{
	public delegate void OnProgressChanged(int progress);

	/// <summary>
	/// Only the failing URL is passed; the error itself is not.
	/// </summary>
	public delegate void OnInternetError(string url);

	public delegate void OnPageStart(string url);

	public delegate void OnPageFinish(string url);

	public delegate void OnHomePageLoaded();
}
