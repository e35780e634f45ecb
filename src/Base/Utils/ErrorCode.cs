namespace Base.Utils
{
    /// <summary>
    /// The outcome of an operation: Success, or an error with its message. Codes are compared by
    /// reference, so shared codes are kept in static fields.
    /// </summary>
    public class ErrorCode
    {
        public static readonly ErrorCode Success = new ErrorCode("Success");

        public string Message { get; }

        public ErrorCode(string message)
        {
            Message = message;
        }

        public override string ToString()
        {
            return Message;
        }
    }
}
