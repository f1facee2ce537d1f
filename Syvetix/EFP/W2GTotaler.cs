using Syvetix.EFP.EFPCommon.EFPWebServiceSpace;
using System;
using System.Collections.Generic;

namespace Syvetix.EFP
{
    // Summary:
    //     A class that has the ability to calculate totals from a data set and a filing
    //     account.
    public class W2GTotaler : IEFPTotaler
    {
        //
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
            // Only the exact, case-sensitive string "W-2G" matches.
            if (atlasType == "W-2G")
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
            // Every company in Companies is totaled. An empty set yields an empty list.
            foreach (var company in dataProvider.Companies)
            {
                // The cast throws when CompanyID is not a string.
                string companyId = (string)company["CompanyID"];
                totals.Add(new EFPTotal("Total Vendors", dataProvider.TotalVendors(companyId), companyId, TotalType.TOTAL_CALCULATED_FIELD_USE_FORM));
                // The second argument is passed as null on every call in this method. What null
                // selects is decided by the provider.
                totals.Add(new EFPTotal("Box 1: Gross Winnings", dataProvider.TotalW2GColumn(companyId, null, "GrossWinnings"), companyId, TotalType.T08_GROSS_WINNINGS));
                // Federal withholding shares the T08_FEDERAL_TAX_WITHHELD type with the 1042-S and
                // annual withholding totals.
                totals.Add(new EFPTotal("Box 4: Federal Income Tax Withheld", dataProvider.TotalW2GColumn(companyId, null, "FederalIncomeTaxWithheld"), companyId, TotalType.T08_FEDERAL_TAX_WITHHELD));
                totals.Add(new EFPTotal("Box 7: Winnings From Identical Wagers", dataProvider.TotalW2GColumn(companyId, null, "WinningsFromIdenticalWagers"), companyId, TotalType.T08_WINNINGS_FROM_IDENTICAL_WAGERS));
                // State withholding shares T08_STATE_TAX_WITHHELD with the 1042-S totals.
                totals.Add(new EFPTotal("Box 15: State Tax Withheld", dataProvider.TotalW2GColumn(companyId, null, "StateTaxWithheld"), companyId, TotalType.T08_STATE_TAX_WITHHELD));
                totals.Add(new EFPTotal("Box 17: Local Tax Withheld", dataProvider.TotalW2GColumn(companyId, null, "LocalTaxWithheld"), companyId, TotalType.T08_LOCAL_TAX_WITHHELD));
            }
            return totals;
        }
    }
}
