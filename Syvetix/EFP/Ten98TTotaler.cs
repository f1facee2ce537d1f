/*
 * Builds the 1098-T summary for IRS filings in the US jurisdiction. For every company, with no key
 * check, GetTotals adds a vendor count and six box totals. Each value is fetched from the data
 * provider by company id and a column name rather than read from the company record, so each
 * company yields seven rows in a fixed order.
 */
using System;
using System.Collections.Generic;
using Syvetix.EFP.EFPCommon;
using Syvetix.EFP.EFPCommon.EFPWebServiceSpace;

namespace Syvetix.EFP
{
	public class Ten98TTotaler : IEFPTotaler
	{
		public bool SupportsSubmissionType(SubmissionType submissionType)
		{
			return submissionType == SubmissionType.IRS;
		}

		public bool SupportsAtlasType(string atlasType)
		{
			// Requires the exact string "1098-T", and the comparison is case-sensitive.
			return atlasType == "1098-T";
		}

		public bool SupportsJurisdiction(string jurisdiction)
		{
			return jurisdiction == "US";
		}

		public int Priority
		{
			get { return 1; }
		}

        public List<EFPTotal> GetTotals(IDataProvider dataProvider, FilingInfo eFiling, DateTime reportingPeriodStart, DateTime reportingPeriodEnd, List<EFPTotal> totalsFromCreator, System.Collections.Generic.List<EFPError> additionalErrors, SourceWorkspaceType sourceWorkspaceType)
        {
			var totals = new List<EFPTotal>();

			foreach (var company in dataProvider.Companies)
			{
				var companyId = (string) company["CompanyID"];

                // Unlike the 940 and 941 totalers, this one never skips a company, so every
                // company the provider lists gets this row.
                totals.Add(new EFPTotal("Total Vendors", dataProvider.TotalVendors(companyId), companyId, TotalType.TotalVendors));
                // The column name string selects which summed field comes back. The rows cover
                // boxes 1, 2, 4, 5, 6 and 10, in that order.
                totals.Add(new EFPTotal("Box 1: Payments Received For Qualified Tuition", dataProvider.Total1098TColumn(companyId, "PaymentsReceivedForQualifiedTuition"), companyId, TotalType.Block1098TPaymentsReceivedForQualifiedTuition));
                totals.Add(new EFPTotal("Box 2: Amounts Billed For Qualified Tuition And Expenses", dataProvider.Total1098TColumn(companyId, "AmountsBilledForQualifiedTuitionAndExpenses"), companyId, TotalType.Block1098TAmountsBilledForQualifiedTuitionAndExpenses));
                totals.Add(new EFPTotal("Box 4: Adjustments Made For Prior Year", dataProvider.Total1098TColumn(companyId, "AdjustmentsMadeForPriorYear"), companyId, TotalType.Block1098TAdjustmentsMadeForPriorYear));
                totals.Add(new EFPTotal("Box 5: Scholarships Or Grants", dataProvider.Total1098TColumn(companyId, "ScholarshipsOrGrants"), companyId, TotalType.Block1098TScholarshipsOrGrants));
                totals.Add(new EFPTotal("Box 6: Adjustments To Scholarships Or Grants For Prior Year", dataProvider.Total1098TColumn(companyId, "AdjustmentsToScholarshipsOrGrantsForPriorYear"), companyId, TotalType.Block1098TAdjustmentsToScholarshipsOrGrantsForPriorYear));
                totals.Add(new EFPTotal("Box 10: Reimbursements Of Qualified Tuition From Insurance", dataProvider.Total1098TColumn(companyId, "ReimbursementsOfQualifiedTuitionFromInsurance"), companyId, TotalType.Block1098TReimbursementsOfQualifiedTuitionFromInsurance));
            }
            // Seven rows per company, so three companies give 21 entries.
            return totals;
        }
	}
}
