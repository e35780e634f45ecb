namespace Base.UI.MessageBox
{
    /// <summary>
    /// The button the user closed a message box with; None when it closed without one.
    /// </summary>
    public enum MessageBoxResult
    {
        None,
        OK,
        Cancel,
        Retry,
        Abort,
        Ignore,
        Yes,
        No
    }
}
