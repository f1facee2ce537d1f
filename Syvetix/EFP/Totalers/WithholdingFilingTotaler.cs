using System;
using Syvetix.EFP.EFPCommon.EFPWebServiceSpace;
using Syvetix.EFP.Totalers;

namespace Syvetix.EFP.Totalers
{
    /// <summary>
    /// Totaler for the Withholding.
    /// </summary>
    /// <seealso cref="Syvetix.EFP.IEFPTotaler" />
    public partial class WithholdingFilingTotaler : IEFPTotaler
    {
        /// <summary>
        /// Determines whether a particular submission type is supported.
        /// </summary>
        /// <param name="submissionType">Type of the submission.</param>
        /// <returns>
        ///   <c>true</c> if the specified submission type is supported; otherwise, <c>false</c>.
        /// </returns>
        public bool SupportsSubmissionType(SubmissionType submissionType)
        {
            // Plain filings and combined filing-and-payment submissions are accepted.
            if (submissionType == SubmissionType.Filing || submissionType == SubmissionType.FilingAndPayment)
                return true;
            return false;
        }

        /// <summary>
        /// Determines whether a particular atlas type is supported.
        /// </summary>
        /// <param name="atlasType">Type of the atlas.</param>
        /// <returns>
        ///   <c>true</c> if the specified atlas type is supported; otherwise, <c>false</c>.
        /// </returns>
        public bool SupportsAtlasType(string atlasType)
        {
            // The match is exact, so "Annual Withholding" and "Unemployment-Withholding" do not
            // match here and are handled by their own totalers.
            if (atlasType == "Withholding")
                return true;
            return false;
        }

        /// <summary>
        /// Determines whether a particular jurisdiction is supported.
        /// </summary>
        /// <param name="jurisdiction">The jurisdiction.</param>
        /// <returns>
        ///   <c>true</c> if the specified jurisdiction is supported; otherwise, <c>false</c>.
        /// </returns>
        public bool SupportsJurisdiction(string jurisdiction)
        {
            // "US-IL" and "US" are both excluded. The comparison is exact and case-sensitive, so a
            // code in another case or form is still accepted.
            if (jurisdiction == "US-IL" || jurisdiction == "US")
                return false;
            return true;
        }
    }
}
