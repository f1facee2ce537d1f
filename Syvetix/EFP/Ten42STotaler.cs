using Syvetix.EFP.EFPCommon.EFPWebServiceSpace;
using System;
using System.Collections.Generic;

namespace Syvetix.EFP
{
    // Summary:
    //     A class that has the ability to calculate totals from a data set and a filing
    //     account.
    public class Ten42STotaler : IEFPTotaler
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
            // Only the exact, case-sensitive string "1042-S" matches.
            if (atlasType == "1042-S")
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
                totals.Add(new EFPTotal("Box 2: Gross Income", dataProvider.Total1042SColumn(companyId, "GrossIncome"), companyId, TotalType.T1042S_GROSS_INCOME));
                totals.Add(new EFPTotal("Box 4: Net Income", dataProvider.Total1042SColumn(companyId, "NetIncome"), companyId, TotalType.T1042S_NET_INCOME));
                // This reuses the shared T08_FEDERAL_TAX_WITHHELD type, so it is grouped with the
                // W-2G and annual withholding figures of the same type.
                totals.Add(new EFPTotal("Box 7: Federal Income Tax Withheld", dataProvider.Total1042SColumn(companyId, "FederalTaxWithheld"), companyId, TotalType.T08_FEDERAL_TAX_WITHHELD));
                totals.Add(new EFPTotal("Box 8: Withholding by Other Agents", dataProvider.Total1042SColumn(companyId, "WithholdingByOtherAgents"), companyId, TotalType.T1042S_WITHHOLDING_BY_OTHER_AGENTS));
                totals.Add(new EFPTotal("Box 9: Total Withholding Credit", dataProvider.Total1042SColumn(companyId, "TotalWithholdingCredit"), companyId, TotalType.T1042S_TOTAL_WITHHOLDING_CREDIT));
                totals.Add(new EFPTotal("Box 10: Amount Repaid", dataProvider.Total1042SColumn(companyId, "AmountRepaid"), companyId, TotalType.T1042S_AMOUNT_REPAID));
                // The shared state withholding type is reused here as well, the same as in the
                // W-2G totals.
                totals.Add(new EFPTotal("Box 23: State Tax Withheld", dataProvider.Total1042SColumn(companyId, "StateTaxWithheld"), companyId, TotalType.T08_STATE_TAX_WITHHELD));
            }
            return totals;
        }
    }
}
