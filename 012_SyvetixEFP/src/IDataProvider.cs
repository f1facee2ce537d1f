namespace Syvetix.EFP
{
    /// <summary>
    /// Error is the constructor default; Log is the mildest level.
    /// </summary>
    public enum EFPErrorSeverity
    {
        Error,
        Warning,
        Log
    }

    public enum EFPErrorType
    {
        Spec,
        Script,
        Data,
        Validation,
        Other
    }
}
