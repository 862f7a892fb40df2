using Android.Content;

namespace DortaZa
{
    /// <summary>
    /// Represents the 3 different kinds of buttons a user can insert
    /// when building alert and confirm dialogs.
    /// </summary>
    public enum AlertButton
    {
        /// <summary>
        /// Declaration order sets the integer values, Positive 0, Negative 1, Neutral 2.
        /// </summary>
        Positive,
        Negative,
        Neutral
    }
}
