namespace DortaZa
{
    /// <summary>
    /// This delegate is used if you wish to handle a click action triggered by either
    /// the positive, negative or, neutral buttons of an alert or confirm view.
    /// </summary>
    /// <param name="actionId">The corresponding value of positive equals 0
    /// and so on..</param>
    public delegate void OnAlertDismissed(int actionId);
}
