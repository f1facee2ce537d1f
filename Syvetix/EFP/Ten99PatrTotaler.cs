/*
 * Builds 1099-PATR totals for IRS filings in the US jurisdiction. For every company, GetTotals
 * appends a vendor count and ten box amounts (boxes 1 to 10). Each amount is summed by
 * dataProvider.Total1099PatrColumn from the company id, a null second argument and a column name.
 * The result is eleven rows per company, in box order, with no checks or derived values.
 */
using System;
using System.Collections.Generic;
using Syvetix.EFP.EFPCommon;
using Syvetix.EFP.EFPCommon.EFPWebServiceSpace;

namespace Syvetix.EFP
{
	public class Ten99PatrTotaler : IEFPTotaler
	{
		public bool SupportsSubmissionType(SubmissionType submissionType)
		{
			return submissionType == SubmissionType.IRS;
		}

		public bool SupportsAtlasType(string atlasType)
		{
			// Exact, case-sensitive match on "1099-PATR".
			return atlasType == "1099-PATR";
		}

		public bool SupportsJurisdiction(string jurisdiction)
		{
			// Only "US" passes, so this class produces no totals for any other jurisdiction
			// string.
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

                // The vendor row comes first for each company, ahead of the box rows.
                totals.Add(new EFPTotal("Total Vendors", dataProvider.TotalVendors(companyId), companyId, TotalType.TotalVendors));
                totals.Add(new EFPTotal("Box 1: Patronage Dividends", dataProvider.Total1099PatrColumn(companyId, null, "PatronageDividends"), companyId, TotalType.Block1099PatrPatronageDividends));
                totals.Add(new EFPTotal("Box 2: Non Patronage Dividends", dataProvider.Total1099PatrColumn(companyId, null, "NonPatronageDividends"), companyId, TotalType.Block1099PatrNonPatronageDividends));
                totals.Add(new EFPTotal("Box 3: Per Unit Retain Allocations", dataProvider.Total1099PatrColumn(companyId, null, "PerUnitRetainAllocations"), companyId, TotalType.Block1099PatrPerUnitRetainAllocations));
                // Box 4 is the only row here with a shared BlockTotal type; the other nine box
                // rows use Block1099Patr types.
                totals.Add(new EFPTotal("Box 4: FederalIncomeTaxWithheld", dataProvider.Total1099PatrColumn(companyId, null, "FederalIncomeTaxWithheld"), companyId, TotalType.BlockTotalFederalIncomeTaxWithheld));
                totals.Add(new EFPTotal("Box 5: Redemption Of Nonqualified Notices", dataProvider.Total1099PatrColumn(companyId, null, "RedemptionOfNonqualifiedNotices"), companyId, TotalType.Block1099PatrRedemptionOfNonqualifiedNotices));
                totals.Add(new EFPTotal("Box 6: Domestic Production Activities Deduction", dataProvider.Total1099PatrColumn(companyId, null, "DomesticProductionActivitiesDeduction"), companyId, TotalType.Block1099PatrDomesticProductionActivitiesDeduction));
                totals.Add(new EFPTotal("Box 7: Investment Credit", dataProvider.Total1099PatrColumn(companyId, null, "InvestmentCredit"), companyId, TotalType.Block1099PatrInvestmentCredit));
                totals.Add(new EFPTotal("Box 8: Work Opportunity Credit", dataProvider.Total1099PatrColumn(companyId, null, "WorkOpportunityCredit"), companyId, TotalType.Block1099PatrWorkOpportunityCredit));
                totals.Add(new EFPTotal("Box 9: Patrons AMT Adjustment", dataProvider.Total1099PatrColumn(companyId, null, "PatronsAMTAdjustment"), companyId, TotalType.Block1099PatrPatronsAMTAdjustment));
                // Box 10 ends each company's run. Unlike the 1099-B, K, OID and R totalers, no
                // state tax row is added.
                totals.Add(new EFPTotal("Box 10: Other Credits And Deductions", dataProvider.Total1099PatrColumn(companyId, null, "OtherCreditsAndDeductions"), companyId, TotalType.Block1099PatrOtherCreditsAndDeductions));
            }
            // Returns an empty list for a provider with no companies.
            return totals;
        }
	}
}
