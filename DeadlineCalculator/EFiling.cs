namespace Syvetix.EFP.DeadlineCalculator
{
    /// <summary>
    /// A filing of the Atlas Filing Information (the EFP web service's filing catalogue); the filing
    /// workers only ask whether a TJ and frequency has one.
    /// </summary>
    public class EFiling
    {
    }
}
