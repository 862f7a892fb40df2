namespace DortaZa
{
    /// <summary>
    /// General event handling template to respond to the dismissal of a dialog
    /// window.
    /// </summary>
    public delegate void OnDialogDismissed();
}
