using System;
using System.Collections.Generic;
using Syvetix.EFP.EFPCommon.EFPWebServiceSpace;
using Syvetix.EFP.Totalers;

namespace Syvetix.EFP.Totalers
{
    /// <summary>
    /// Totaler for the Payment.
    /// </summary>
    /// <seealso cref="Syvetix.EFP.IEFPTotaler" />
    public class PaymentTotaler : IEFPTotaler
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
            // Only a payment-only submission is accepted, so FilingAndPayment goes to a filing
            // totaler instead.
            if (submissionType == SubmissionType.Payment)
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
            // Every atlas type is accepted, so the payment totaler is selected by submission type
            // alone.
            return true;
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
            // Every jurisdiction is accepted, which leaves the submission type as the only filter
            // for payments.
            return true;
        }

        /// <summary>
        /// As the generic filing totalers, after every other totaler.
        /// </summary>
        public int Priority
        {
            get { return 5; }
        }

        /// <summary>
        /// Gets totaled value for Liabiltiies
        /// </summary>
        /// <param name="dataProvider">The data provider.</param>
        /// <param name="eFiling">The filing information.</param>
        /// <param name="reportingPeriodStart">The reporting period start.</param>
        /// <param name="reportingPeriodEnd">The reporting period end.</param>
        /// <param name="totalsFromCreator">Liability Records to total</param>
        /// <returns></returns>
        public List<EFPTotal> GetTotals(IDataProvider dataProvider, FilingInfo eFiling, DateTime reportingPeriodStart,
            DateTime reportingPeriodEnd, List<EFPTotal> totalsFromCreator, List<EFPError> additionalErrors, SourceWorkspaceType sourceWorkspaceType)
        {
            // Callers get null, not an empty list, and must allow for that before iterating.
            return null;
        }
    }
}
