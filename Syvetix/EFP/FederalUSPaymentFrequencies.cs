namespace Syvetix.EFP
{
    /// <summary>
    ///Gives an indication of how often the company is required to pay its federal liabilities
    /// </summary>
	public enum FederalUSPaymentFrequencies
	{
        Semi_Weekly,
        Monthly,
        Quarterly,
        /// <summary>
        /// Returned when no deposit schedule can be determined.
        /// </summary>
        Unknown
    };
}
