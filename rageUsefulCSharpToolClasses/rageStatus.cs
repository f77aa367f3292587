namespace rageUsefulCSharpToolClasses
{
    /// <summary>
    /// The result of an operation: success, or the error that stopped it.
    /// </summary>
    public class rageStatus
    {
        public rageStatus()
        {
        }

        public rageStatus(string errorMessage)
        {
            ErrorMessage = errorMessage;
        }

        internal string ErrorMessage { get; private set; }

        public bool Success()
        {
            return ErrorMessage == null;
        }
    }
}
