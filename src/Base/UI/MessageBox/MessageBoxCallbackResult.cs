/*
 * Pairs the button a message box closed with and its input text.
 */
namespace Base.UI.MessageBox
{
    public struct MessageBoxCallbackResult
    {
        public MessageBoxResult DialogResult;
        public string InputTextResult;
    }
}
