using System;
using Syvetix.EFP.EFPCommon.EFPWebServiceSpace;
using Syvetix.EFP.Totalers;

namespace Syvetix.EFP
{
    /// <summary>
    /// Totaler for the Unemployment.
    /// </summary>
    /// <seealso cref="Syvetix.EFP.IEFPTotaler" />
    public partial class UnemploymentFilingTotaler : IEFPTotaler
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
            // Filing and FilingAndPayment are accepted here, and Payment alone is not. The
            // withholding subclass inherits this rule.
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
        public virtual bool SupportsAtlasType(string atlasType)
        {
            // This is virtual so that a subclass can claim a different atlas type while keeping
            // the submission and jurisdiction rules. The match is exact and case-sensitive, and
            // null gives false.
            if (atlasType == "Unemployment")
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
            // Every jurisdiction is accepted, and subclasses inherit this because the method is
            // not virtual.
            return true;
        }
    }
}
