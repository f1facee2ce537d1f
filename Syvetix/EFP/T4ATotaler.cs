using Syvetix.EFP.EFPCommon.EFPWebServiceSpace;
using System;
using System.Collections.Generic;

namespace Syvetix.EFP
{
    // Summary:
    //     A class that has the ability to calculate totals from a data set and a filing
    //     account.
    public class T4ATotaler : IEFPTotaler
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
            // Only electronic submissions are accepted; every other submission type is rejected.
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
            // The comparison is ordinal and case-sensitive, so only the exact string "T4A"
            // matches.
            if (atlasType == "T4A")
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
            // Only the exact jurisdiction code "CA" is accepted.
            if (jurisdiction == "CA")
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
                // Every totaler shown here returns the same priority of 1, so priority alone does
                // not decide between totalers that support the same form.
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
            // Only companies in the provider's CompaniesForCanada set are totaled. When that set
            // is empty, an empty list is returned rather than null.
            foreach (var company in dataProvider.CompaniesForCanada)
            {
                // ToString is used rather than a string cast, so a non-string CompanyID value is
                // still accepted here. A null value would throw before any total is added.
                string companyId = company["CompanyID"].ToString();
                // This count is always emitted first for each company. The column totals follow in
                // a fixed order, so all totals for one company stay next to each other in the
                // list.
                totals.Add(new EFPTotal("Total T4As", dataProvider.TotalRecipientT4As(companyId), companyId, TotalType.TOTAL_CALCULATED_FIELD_T4A));
                totals.Add(new EFPTotal("Pension Or Superannuation", dataProvider.TotalRecipientT4AColumn(companyId, "PensionOrSuperannuation"), companyId, TotalType.TOTAL_CALCULATED_FIELD_T4A_1));
                totals.Add(new EFPTotal("Lump Sum Payments", dataProvider.TotalRecipientT4AColumn(companyId, "LumpSumPayments"), companyId, TotalType.TOTAL_CALCULATED_FIELD_T4A_2));
                totals.Add(new EFPTotal("Self Employed Commissions", dataProvider.TotalRecipientT4AColumn(companyId, "SelfEmployedCommissions"), companyId, TotalType.TOTAL_CALCULATED_FIELD_T4A_3));
                // The column names here are data keys passed through to the provider unchanged.
                // Display labels may be reworded freely, but these keys must match the provider's
                // T4A columns.
                totals.Add(new EFPTotal("Patronage Allocations", dataProvider.TotalRecipientT4AColumn(companyId, "InfoAmountT4A30"), companyId, TotalType.TOTAL_CALCULATED_FIELD_T4A_4));
                totals.Add(new EFPTotal("Pension Plan Contributions", dataProvider.TotalRecipientT4AColumn(companyId, "InfoAmountT4A32"), companyId, TotalType.TOTAL_CALCULATED_FIELD_T4A_5));
                totals.Add(new EFPTotal("Annuities", dataProvider.TotalRecipientT4AColumn(companyId, "Annuities"), companyId, TotalType.TOTAL_CALCULATED_FIELD_T4A_6));
                totals.Add(new EFPTotal("Other Income", dataProvider.TotalRecipientT4AColumn(companyId, "InfoAmountT4A28"), companyId, TotalType.TOTAL_CALCULATED_FIELD_T4A_7));
                // This total reuses the T4 TotalType values for income tax and pension adjustment,
                // not a T4A-specific type. Anything grouping totals by TotalType will therefore
                // see them alongside the T4 figures.
                totals.Add(new EFPTotal("Income Tax Deducted", dataProvider.TotalRecipientT4AColumn(companyId, "IncomeTaxDeducted"), companyId, TotalType.TOTAL_CALCULATED_FIELD_T4_5));
                totals.Add(new EFPTotal("Pension Adjustment", dataProvider.TotalRecipientT4AColumn(companyId, "InfoAmountT4A34"), companyId, TotalType.TOTAL_CALCULATED_FIELD_T4_6));
                totals.Add(new EFPTotal("RESP Accumulated Income Payments", dataProvider.TotalRecipientT4AColumn(companyId, "InfoAmountT4A40"), companyId, TotalType.TOTAL_CALCULATED_FIELD_T4A_10));
                totals.Add(new EFPTotal("RESP Educational Assistance Payments", dataProvider.TotalRecipientT4AColumn(companyId, "InfoAmountT4A42"), companyId, TotalType.TOTAL_CALCULATED_FIELD_T4A_11));
                totals.Add(new EFPTotal("Fees For Services", dataProvider.TotalRecipientT4AColumn(companyId, "FeesForServices"), companyId, TotalType.TOTAL_CALCULATED_FIELD_T4A_12));
            }
            return totals;
        }
    }
}
