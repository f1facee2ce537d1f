/*
 * Emits the 1099-B totals for IRS filings in the US jurisdiction. For each company in the
 * provider, GetTotals appends a vendor count followed by ten box amounts. Each amount is summed by
 * dataProvider.Total1099BColumn from the company id and a column name. Nothing is filtered or
 * computed here, so the output holds eleven rows per company in the order written.
 */
using System;
using System.Collections.Generic;
using Syvetix.EFP.EFPCommon;
using Syvetix.EFP.EFPCommon.EFPWebServiceSpace;

namespace Syvetix.EFP
{
	public class Ten99BTotaler : IEFPTotaler
	{
		public bool SupportsSubmissionType(SubmissionType submissionType)
		{
			return submissionType == SubmissionType.IRS;
		}

		public bool SupportsAtlasType(string atlasType)
		{
			// Exact, case-sensitive match on "1099-B".
			return atlasType == "1099-B";
		}

		public bool SupportsJurisdiction(string jurisdiction)
		{
			return jurisdiction == "US";
		}

		public int Priority
		{
			// Returns the constant 1, the same value every totaler in this document gives.
			get { return 1; }
		}

        public List<EFPTotal> GetTotals(IDataProvider dataProvider, FilingInfo eFiling, DateTime reportingPeriodStart, DateTime reportingPeriodEnd, List<EFPTotal> totalsFromCreator, System.Collections.Generic.List<EFPError> additionalErrors, SourceWorkspaceType sourceWorkspaceType)
        {
			var totals = new List<EFPTotal>();

			foreach (var company in dataProvider.Companies)
			{
				var companyId = (string) company["CompanyID"];

                totals.Add(new EFPTotal("Total Vendors", dataProvider.TotalVendors(companyId), companyId, TotalType.TotalVendors));
                // Every column call passes null as the second argument; only the company id and
                // the column name vary between rows.
                totals.Add(new EFPTotal("Box 2a: Stocks Bonds", dataProvider.Total1099BColumn(companyId, null, "StocksBonds"), companyId, TotalType.Block1099BStocksBonds));
                totals.Add(new EFPTotal("Box 3: Cost Or Other Basis", dataProvider.Total1099BColumn(companyId, null, "CostOrOtherBasis"), companyId, TotalType.Block1099BCostOrOtherBasis));
                // The federal withholding and state tax rows use the shared
                // BlockTotalFederalIncomeTaxWithheld and BlockTotalStateTax types, which the
                // 1099-K, OID and R totalers also use. A row's TotalType alone therefore does not
                // show which form produced it.
                totals.Add(new EFPTotal("Box 4: Federal Income Tax Withheld", dataProvider.Total1099BColumn(companyId, null, "FederalIncomeTaxWithheld"), companyId, TotalType.BlockTotalFederalIncomeTaxWithheld));
                totals.Add(new EFPTotal("Box 5: Wash Sale Loss Disallowed", dataProvider.Total1099BColumn(companyId, null, "WashSaleLossDisallowed"), companyId, TotalType.Block1099BWashSaleLossDisallowed));
                totals.Add(new EFPTotal("Box 7: Bartering", dataProvider.Total1099BColumn(companyId, null, "Bartering"), companyId, TotalType.Block1099BBartering));
                totals.Add(new EFPTotal("Box 9: Realized Profit", dataProvider.Total1099BColumn(companyId, null, "RealizedProfit"), companyId, TotalType.Block1099BRealizedProfit));
                totals.Add(new EFPTotal("Box 10: Unrealized Profit Previous Year,", dataProvider.Total1099BColumn(companyId, null, "UnrealizedProfitPreviousYear"), companyId, TotalType.Block1099BUnrealizedProfitPreviousYear));
                totals.Add(new EFPTotal("Box 11: Unrealized Profit Current Year", dataProvider.Total1099BColumn(companyId, null, "UnrealizedProfitCurrentYear"), companyId, TotalType.Block1099BUnrealizedProfitCurrentYear));
                totals.Add(new EFPTotal("Box 12: Aggregate Profit", dataProvider.Total1099BColumn(companyId, null, "AggregateProfit"), companyId, TotalType.Block1099BAggregateProfit));
                totals.Add(new EFPTotal("Box 15: State Tax Withheld", dataProvider.Total1099BColumn(companyId, null, "StateTaxWithheld"), companyId, TotalType.BlockTotalStateTax));
            }
            // An empty company list gives an empty result.
            return totals;
        }
	}
}
