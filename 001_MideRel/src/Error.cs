namespace MideRel.Core
{
    public enum ErrorCode
    {
        CompatibilityManagerDriversInstallationProcessError
    }

    /// <summary>
    /// An error the compatibility manager reports: its code and the text shown for it.
    /// </summary>
    public sealed class Error
    {
        public Error(ErrorCode code, string message)
        {
            Code = code;
            Message = message;
        }

        public ErrorCode Code { get; private set; }

        public string Message { get; private set; }
    }
}
