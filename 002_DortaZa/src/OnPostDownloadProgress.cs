namespace DortaZa
{
    /// <summary>
    /// The delegate used to handle post download progress events.
    /// </summary>
    /// <param name="postId">The unique identifier assigned to the post by the server.</param>
    /// <param name="percentageCompleted">The percentage of the data transmission that has
    /// been completed at the time of the event.</param>
    public delegate void OnPostDownloadProgress(string postId, int percentageCompleted);
}
