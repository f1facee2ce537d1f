/*
 * Summarises 1099-OID data for IRS filings in the US jurisdiction. Each company in the provider
 * yields nine rows: a vendor count and eight box totals. The box totals come from
 * dataProvider.Total1099OidColumn, called with the company id, null and a column name. Rows are
 * appended in box order with no filtering or derived values.
 */
using System;
using System.Collections.Generic;
using Syvetix.EFP.EFPCommon;
using Syvetix.EFP.EFPCommon.EFPWebServiceSpace;

namespace Syvetix.EFP
{
	public class Ten99OidTotaler : IEFPTotaler
	{
		public bool SupportsSubmissionType(SubmissionType submissionType)
		{
			return submissionType == SubmissionType.IRS;
		}

		public bool SupportsAtlasType(string atlasType)
		{
			// Case-sensitive match on "1099-OID", so "1099-oid" is rejected.
			return atlasType == "1099-OID";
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

                totals.Add(new EFPTotal("Total Vendors", dataProvider.TotalVendors(companyId), companyId, TotalType.TotalVendors));
                totals.Add(new EFPTotal("Box 1: Original Issue Discount Current Year", dataProvider.Total1099OidColumn(companyId, null, "DiscountForThisYear"), companyId, TotalType.Block1099OidDiscountForThisYear));
                totals.Add(new EFPTotal("Box 2: Other Periodic Interest", dataProvider.Total1099OidColumn(companyId, null, "OtherPeriodicInterest"), companyId, TotalType.Block1099OidOtherPeriodicInterest));
                totals.Add(new EFPTotal("Box 3: Early Withdrawal Penalty", dataProvider.Total1099OidColumn(companyId, null, "EarlyWithdrawalPenalty"), companyId, TotalType.Block1099OidEarlyWithdrawalPenalty));
                totals.Add(new EFPTotal("Box 4: Federal Income Tax Withheld", dataProvider.Total1099OidColumn(companyId, null, "FederalIncomeTaxWithheld"), companyId, TotalType.BlockTotalFederalIncomeTaxWithheld));
                // The foreign tax, federal withholding, investment expense and state tax rows use
                // shared BlockTotal types rather than 1099-OID-specific ones.
                totals.Add(new EFPTotal("Box 5: Foreign Tax Paid", dataProvider.Total1099OidColumn(companyId, null, "ForeignTaxPaid"), companyId, TotalType.BlockTotalForeignTaxPaid));
                // Box 8 sums the "DiscountUSTreasury" column and is tagged with the matching
                // Block1099OidDiscountUSTreasury type.
                totals.Add(new EFPTotal("Box 8: Original Issue Discount", dataProvider.Total1099OidColumn(companyId, null, "DiscountUSTreasury"), companyId, TotalType.Block1099OidDiscountUSTreasury));
                totals.Add(new EFPTotal("Box 9: Investment Expenses", dataProvider.Total1099OidColumn(companyId, null, "InvestmentExpenses"), companyId, TotalType.BlockTotalInvestmentExpenses));
                totals.Add(new EFPTotal("Box 12: State Tax Withheld", dataProvider.Total1099OidColumn(companyId, null, "StateTaxWithheld"), companyId, TotalType.BlockTotalStateTax));
            }
            // Nine rows per company, so four companies produce 36.
            return totals;
        }
	}
}
