using Syvetix.EFP.EFPCommon.EFPWebServiceSpace;
using System;
using System.Collections.Generic;

namespace Syvetix.EFP
{
    // Summary:
    //     A class that has the ability to calculate totals from a data set and a filing
    //     account.
    public class Ten98Totaler : IEFPTotaler
    {
        // Summary:
        //     Determines this IEFPTotaler supports the given IEFPCreator
        //
        // Parameters:
        //   submissionType:
        //     The IEFPCreator.SubmissionType to check for support.
        //
        // Returns:
        //     True if this IEFPTotaler supports the given SubmissionType; false otherwise.
        public bool SupportsSubmissionType(SubmissionType submissionType)
        {
            // Only electronic submissions are supported.
            if (submissionType == SubmissionType.ELECTRONIC)
            {
                return true;
            }
            return false;
        }
        //
        // Summary:
        //     Determines this IEFPTotaler supports the given IEFPCreator
        //
        // Parameters:
        //   atlasType:
        //     The IEFPCreator atlas type to check for support.
        //
        // Returns:
        //     True if this IEFPTotaler supports the atlas type, false otherwise.
        public bool SupportsAtlasType(string atlasType)
        {
            // Only the exact string "1098" matches. Variants such as "1098-C" and "1098-E" have
            // their own totalers.
            if (atlasType == "1098")
            {
                return true;
            }
            return false;
        }
        //
        // Summary:
        //     Determines if this IEFPTotaler supports the given jurisdiction.
        //
        // Parameters:
        //   jurisdiction:
        //     The jurisdiction to check for support.
        //
        // Returns:
        //     True if this IEFPTotaler supports the given jurisdiction; false otherwise.
        public bool SupportsJurisdiction(string jurisdiction)
        {
            // Only the exact jurisdiction code "US" is accepted.
            if (jurisdiction == "US")
            {
                return true;
            }
            return false;
        }
        //
        // Summary:
        //     The priority of the totaler.
        public int Priority
        {
            get
            {
                return 1;
            }
        }

        //
        // Summary:
        //     Retrieves a list of totals that represent the current dataset
        //
        // Parameters:
        //   dataProvider:
        //     An IDataProvider that the data to calculate is to be retrieved from.
        //
        //   eFiling:
        //     The FilingInfo this IEFPTotaler's totals will represent.
        //
        //   reportingPeriodStart:
        //     The starting date of the reporting period.
        //
        //   reportingPeriodEnd:
        //     The ending date of the reporting period.
        //
        //   totalsFromCreator:
        //     The list of totals calculated by an IEFPCreator.
        //
        //   additionalErrors:
        //     If necessary, any additional errors encountered prior to totaling are to be
        //     stored here.
        //
        //   sourceWorkspaceType:
        //     To inform the totaler whether the workspace in question is DMF (process and submit).
        //
        // Returns:
        //     A list of totals that represent the current dataset for this IEFPTotalers eFiling.
        public List<EFPTotal> GetTotals(IDataProvider dataProvider, FilingInfo eFiling, DateTime reportingPeriodStart, DateTime reportingPeriodEnd,
            List<EFPTotal> totalsFromCreator, List<EFPError> additionalErrors, SourceWorkspaceType sourceWorkspaceType)
        {
            List<EFPTotal> totals = new List<EFPTotal>();
            // This totaler uses Companies rather than the Canadian set. An empty set yields an
            // empty list.
            foreach (var company in dataProvider.Companies)
            {
                // The direct cast requires CompanyID to be a string or null. Any other type throws
                // an InvalidCastException.
                string companyId = (string)company["CompanyID"];
                // Total Vendors comes from the general vendor count, not from a count of 1098
                // records specifically.
                totals.Add(new EFPTotal("Total Vendors", dataProvider.TotalVendors(companyId), companyId, TotalType.TOTAL_CALCULATED_FIELD_USE_FORM));
                // The box number is part of the display label only. The TotalType value is what
                // identifies each figure.
                totals.Add(new EFPTotal("Box 1: Mortgage Interest Received", dataProvider.Total1098Column(companyId, "MortgageInterestReceivedFromBorrower"), companyId, TotalType.T1098_MORTGAGE_INTEREST_RECEIVED));
                totals.Add(new EFPTotal("Box 2: Points Paid On Purchase of Residence", dataProvider.Total1098Column(companyId, "PointsPaidOnPurchaseOfPrincipalResidence"), companyId, TotalType.T1098_POINTS_PAID));
                totals.Add(new EFPTotal("Box 3: Refund Of Overpaid Interest", dataProvider.Total1098Column(companyId, "RefundOfOverpaidInterest"), companyId, TotalType.T1098_REFUND));
                totals.Add(new EFPTotal("Box 4: Mortgage Insurance Premiums", dataProvider.Total1098Column(companyId, "MortgageInsurancePremiums"), companyId, TotalType.T1098_MORTGAGE_INSURANCE));
            }
            return totals;
        }
    }
}
