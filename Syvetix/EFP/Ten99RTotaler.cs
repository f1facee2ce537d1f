/*
 * Totals 1099-R data for IRS filings in the US jurisdiction. Each company gets a vendor count
 * followed by eleven box amounts, giving twelve rows per company in box order. Each amount is
 * fetched by dataProvider.Total1099RColumn with the company id, null and a column name. No company
 * is skipped and nothing is derived here.
 */
using System;
using System.Collections.Generic;
using Syvetix.EFP.EFPCommon;
using Syvetix.EFP.EFPCommon.EFPWebServiceSpace;

namespace Syvetix.EFP
{
	public class Ten99RTotaler : IEFPTotaler
	{
		public bool SupportsSubmissionType(SubmissionType submissionType)
		{
			return submissionType == SubmissionType.IRS;
		}

		public bool SupportsAtlasType(string atlasType)
		{
			// Exact, case-sensitive match on "1099-R".
			return atlasType == "1099-R";
		}

		public bool SupportsJurisdiction(string jurisdiction)
		{
			return jurisdiction == "US";
		}

		public int Priority
		{
			// Constant 1, as in the other totalers here.
			get { return 1; }
		}

        public List<EFPTotal> GetTotals(IDataProvider dataProvider, FilingInfo eFiling, DateTime reportingPeriodStart, DateTime reportingPeriodEnd, List<EFPTotal> totalsFromCreator, System.Collections.Generic.List<EFPError> additionalErrors, SourceWorkspaceType sourceWorkspaceType)
        {
			var totals = new List<EFPTotal>();

			foreach (var company in dataProvider.Companies)
			{
				var companyId = (string) company["CompanyID"];

                totals.Add(new EFPTotal("Total Vendors", dataProvider.TotalVendors(companyId), companyId, TotalType.TotalVendors));
                totals.Add(new EFPTotal("Box 1: Gross Distribution,", dataProvider.Total1099RColumn(companyId, null, "GrossDistribution"), companyId, TotalType.Block1099RGrossDistribution));
                // The taxable amount is read as its own column, not computed from the gross
                // distribution above.
                totals.Add(new EFPTotal("Box 2: Taxable Amount", dataProvider.Total1099RColumn(companyId, null, "TaxableAmount"), companyId, TotalType.Block1099RTaxableAmount));
                totals.Add(new EFPTotal("Box 3: Capital Gain", dataProvider.Total1099RColumn(companyId, null, "CapitalGain"), companyId, TotalType.Block1099RCapitalGain));
                totals.Add(new EFPTotal("Box 4: Federal Income Tax Withheld", dataProvider.Total1099RColumn(companyId, null, "FederalIncomeTaxWithheld"), companyId, TotalType.BlockTotalFederalIncomeTaxWithheld));
                totals.Add(new EFPTotal("Box 5: Employee Contributions", dataProvider.Total1099RColumn(companyId, null, "EmployeeContributions"), companyId, TotalType.Block1099REmployeeContributions));
                totals.Add(new EFPTotal("Box 6: Net Unrealized Appreciation", dataProvider.Total1099RColumn(companyId, null, "NetUnrealizedAppreciation"), companyId, TotalType.Block1099RNetUnrealizedAppreciation));
                totals.Add(new EFPTotal("Box 8: Other", dataProvider.Total1099RColumn(companyId, null, "Other"), companyId, TotalType.Block1099ROther));
                // Box 9b has its own column and type, separate from the Box 5 employee
                // contributions row.
                totals.Add(new EFPTotal("Box 9b: Total Employee Contributions", dataProvider.Total1099RColumn(companyId, null, "TotalEmployeeContributions"), companyId, TotalType.Block1099RTotalEmployeeContributions));
                totals.Add(new EFPTotal("Box 10: Amount Allocable To IRR", dataProvider.Total1099RColumn(companyId, null, "AmountAllocableToIRR"), companyId, TotalType.Block1099RAmountAllocableToIRR));
                // The state and local withholding rows use the shared BlockTotalStateTax and
                // BlockTotalLocalTax types. This is the only totaler here that adds a local tax
                // row.
                totals.Add(new EFPTotal("Box 12: State Tax Withheld", dataProvider.Total1099RColumn(companyId, null, "StateTaxWithheld"), companyId, TotalType.BlockTotalStateTax));
                totals.Add(new EFPTotal("Box 15: Local Tax Withheld", dataProvider.Total1099RColumn(companyId, null, "LocalTaxWithheld"), companyId, TotalType.BlockTotalLocalTax));
            }
            // Three companies yield 36 rows.
            return totals;
        }
	}
}
