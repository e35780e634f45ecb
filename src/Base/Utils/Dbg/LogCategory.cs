/*
 * Lists the five kinds a log entry can be filed under.
 */
namespace Base.Utils.Dbg
{
    public enum LogCategory
    {
        Message,
        Warning,
        Error,
        Assert,
        Exception
    }
}
