namespace Syvetix.EFP
{
    /// <summary>
    /// What a filing submits; the filing catalogue gives each filing its type, and totalers and validators say which
    /// types they support.
    /// </summary>
    public enum SubmissionType
    {
        None,
        Filing,
        FilingAndPayment,
        Payment,
        RegularFiling,
        FilingAndReporting,
        CreateFile,
        IRS,
        ELECTRONIC
    }

    /// <summary>
    /// Where a filing's data comes from.
    /// </summary>
    public enum SourceWorkspaceType
    {
        DMF,
        GSC,
        MemoryStream
    }
}
