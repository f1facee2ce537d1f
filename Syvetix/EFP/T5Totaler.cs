using Syvetix.EFP.EFPCommon.EFPWebServiceSpace;
using System;
using System.Collections.Generic;

namespace Syvetix.EFP
{
    // Summary:
    //     A class that has the ability to calculate totals from a data set and a filing
    //     account.
    public class T5Totaler : IEFPTotaler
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
            // Only the exact, case-sensitive string "T5" matches.
            if (atlasType == "T5")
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
            // Companies come from CompaniesForCanada, so US-only companies are never totaled here.
            // An empty set yields an empty list.
            foreach (var company in dataProvider.CompaniesForCanada)
            {
                // ToString tolerates non-string ids, but a null CompanyID would throw.
                string companyId = company["CompanyID"].ToString();
                // The count total leads each company's block. The fifteen column totals follow in
                // a fixed order, so the list order itself carries meaning.
                totals.Add(new EFPTotal("Total T5s", dataProvider.TotalRecipientT5s(companyId), companyId, TotalType.TOTAL_CALCULATED_FIELD_T5));
                totals.Add(new EFPTotal("Interest From Canadian Sources", dataProvider.TotalRecipientT5Column(companyId, "CanadianInterest"), companyId, TotalType.TOTAL_CALCULATED_FIELD_T5_1));
                totals.Add(new EFPTotal("Actual Amount Of Eligible Dividends", dataProvider.TotalRecipientT5Column(companyId, "EligibleActualDividends"), companyId, TotalType.TOTAL_CALCULATED_FIELD_T5_2));
                totals.Add(new EFPTotal("Taxable Amount Of Eligible Dividends", dataProvider.TotalRecipientT5Column(companyId, "EligibleTaxableDividends"), companyId, TotalType.TOTAL_CALCULATED_FIELD_T5_3));
                totals.Add(new EFPTotal("Dividend Tax Credit For Eligible Dividends", dataProvider.TotalRecipientT5Column(companyId, "EligibleDividendTaxCredit"), companyId, TotalType.TOTAL_CALCULATED_FIELD_T5_4));
                totals.Add(new EFPTotal("Actual Amount Of Dividends Other Than Eligible Dividends", dataProvider.TotalRecipientT5Column(companyId, "ActualDividends"), companyId, TotalType.TOTAL_CALCULATED_FIELD_T5_5));
                totals.Add(new EFPTotal("Taxable Amount Of Dividends Other Than Eligible Dividends", dataProvider.TotalRecipientT5Column(companyId, "TaxableDividends"), companyId, TotalType.TOTAL_CALCULATED_FIELD_T5_6));
                totals.Add(new EFPTotal("Dividend Tax Credit For Dividends Other Than Eligible Dividends", dataProvider.TotalRecipientT5Column(companyId, "DividendTaxCredit"), companyId, TotalType.TOTAL_CALCULATED_FIELD_T5_7));
                // Keys named InfoAmountT5 followed by digits are provider column names and are
                // passed through exactly as written.
                totals.Add(new EFPTotal("Income From Canadian Sources", dataProvider.TotalRecipientT5Column(companyId, "InfoAmountT514"), companyId, TotalType.TOTAL_CALCULATED_FIELD_T5_8));
                totals.Add(new EFPTotal("Foreign Income", dataProvider.TotalRecipientT5Column(companyId, "InfoAmountT515"), companyId, TotalType.TOTAL_CALCULATED_FIELD_T5_9));
                // TOTAL_CALCULATED_FIELD_T5_14 is placed before T5_10. List order follows these
                // lines, not the numbering of the TotalType values.
                totals.Add(new EFPTotal("Foreign Tax Paid", dataProvider.TotalRecipientT5Column(companyId, "InfoAmountT516"), companyId, TotalType.TOTAL_CALCULATED_FIELD_T5_14));
                totals.Add(new EFPTotal("Royalties From Canadian Sources", dataProvider.TotalRecipientT5Column(companyId, "InfoAmountT517"), companyId, TotalType.TOTAL_CALCULATED_FIELD_T5_10));
                totals.Add(new EFPTotal("Capital Gains Dividends", dataProvider.TotalRecipientT5Column(companyId, "CapitalGainsDividends"), companyId, TotalType.TOTAL_CALCULATED_FIELD_T5_11));
                totals.Add(new EFPTotal("Accrued Income Annuities", dataProvider.TotalRecipientT5Column(companyId, "InfoAmountT519"), companyId, TotalType.TOTAL_CALCULATED_FIELD_T5_12));
                totals.Add(new EFPTotal("Amount Eligible For Resource Allowance Deduction", dataProvider.TotalRecipientT5Column(companyId, "InfoAmountT520"), companyId, TotalType.TOTAL_CALCULATED_FIELD_T5_13));
            }
            return totals;
        }
    }
}
