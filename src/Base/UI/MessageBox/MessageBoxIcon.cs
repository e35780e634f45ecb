/*
 * Names the icon choices for a message box, starting with None.
 */
namespace Base.UI.MessageBox
{
    public enum MessageBoxIcon
    {
        None,
        Error,
        Stop,
        Information,
        Warning,
        Question
    }
}
