namespace DortaZa
{
    /// <summary>
    /// Represents a type of API request method.
    /// </summary>
    public enum WebApiRequestMethod
    {
        /// <summary>
        /// Get is zero and the default when no method is set.
        /// </summary>
        Get,
        Post
    }
}
