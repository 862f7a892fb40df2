namespace DortaZa
{
    /// <summary>
    /// The progress indicator callback used for file download and upload calls.
    /// </summary>
    /// <param name="transferId">The tag or name assigned to the file during the
    /// upload/download request.</param>
    /// <param name="percentageCompleted">The total percentage downloaded or uploaded
    /// thus far.</param>
    public delegate void FileTransferProgressIndicator(string transferId, int percentageCompleted);
}
