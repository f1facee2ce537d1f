using System;
using Syvetix.EFP.EFPCommon.EFPWebServiceSpace;
using Syvetix.EFP.Totalers;

namespace Syvetix.EFP.Totalers
{
    /// <summary>
    /// Totaler for the New Hire.
    /// </summary>
    /// <seealso cref="Syvetix.EFP.IEFPTotaler" />
    public partial class NewHireFilingTotaler : IEFPTotaler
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
            // Combined filing-and-payment submissions are accepted along with plain filings.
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
            // The match is exact and case-sensitive, so "New Hire" must keep its space and
            // capitals. Null returns false.
            if (atlasType == "New Hire")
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
            // No jurisdiction is excluded for new hire filings.
            return true;
        }
    }
}
