namespace Common.Types
{
    /// <summary>
    /// Success or failure of an operation, with the message to show the caller on failure. A bool
    /// converts to it without a message, a string converts to a failure with that message.
    /// </summary>
    public class DetailedResult
    {
        public bool Success { get; }
        public string Message { get; }

        public DetailedResult(bool success, string message = null)
        {
            Success = success;
            Message = message;
        }

        public static implicit operator DetailedResult(bool success) => new DetailedResult(success);

        public static implicit operator DetailedResult(string failureMessage) => new DetailedResult(false, failureMessage);

        public static implicit operator bool(DetailedResult result) => result.Success;
    }
}
