namespace DortaZa
{
    /// <summary>
    /// Representation of the destruction of any type of progress indicator. The delegate
    /// is called after an indicator is dismissed. Please note that this is a general dismissed
    /// event and does not require any consumer input.
    /// </summary>
    public delegate void OnProgressKilled();
}
