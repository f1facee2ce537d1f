namespace Syvetix.EFP
{
    /// <summary>
    /// Used to Classify Sub type elements with friendlier caption
    /// </summary>
    public class LiabilitySubType
    {
        /// <summary>
        /// Name of Sub Type
        /// </summary>
        public string SubType { get; set; }

        /// <summary>
        /// Friendlier Name of Sub Type
        /// </summary>
        public string FriendlySubType { get; set; }

        /// <summary>
        /// Constructor
        /// </summary>
        public LiabilitySubType() { }
    }
}
