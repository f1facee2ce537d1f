/*
 * Produces the 1099-K totals for IRS filings in the US jurisdiction. GetTotals loops over every
 * company and adds the vendor count, gross merchant payments, federal withholding, the twelve
 * monthly gross payment boxes (5a to 5l) and state tax withheld. Each amount is summed by
 * dataProvider.Total1099KColumn from the company id and a column name. Fifteen rows per company
 * are appended in a fixed order, with no filtering or arithmetic in this class.
 */
using System;
using System.Collections.Generic;
using Syvetix.EFP.EFPCommon;
using Syvetix.EFP.EFPCommon.EFPWebServiceSpace;

namespace Syvetix.EFP
{
	public class Ten99KTotaler : IEFPTotaler
	{
		public bool SupportsSubmissionType(SubmissionType submissionType)
		{
			return submissionType == SubmissionType.IRS;
		}

		public bool SupportsAtlasType(string atlasType)
		{
			// Exact, case-sensitive match on "1099-K".
			return atlasType == "1099-K";
		}

		public bool SupportsJurisdiction(string jurisdiction)
		{
			// Only "US" is accepted, so any state code or null returns false.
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

                // TotalVendors takes only the company id, while the column totals below also take
                // null and a column name.
                totals.Add(new EFPTotal("Total Vendors", dataProvider.TotalVendors(companyId), companyId, TotalType.TotalVendors));
                totals.Add(new EFPTotal("Box 1: Gross Merchant Payments", dataProvider.Total1099KColumn(companyId, null, "GrossMerchantPayments"), companyId, TotalType.Block1099KGrossMerchantPayments));
                totals.Add(new EFPTotal("Box 4: Federal Income Tax Withheld", dataProvider.Total1099KColumn(companyId, null, "FederalIncomeTaxWithheld"), companyId, TotalType.BlockTotalFederalIncomeTaxWithheld));
                // The twelve monthly rows are independent provider sums. This method does not
                // check that they add up to the Box 1 gross figure.
                totals.Add(new EFPTotal("Box 5a: January Gross Payments", dataProvider.Total1099KColumn(companyId, null, "JanuaryGrossPayments"), companyId, TotalType.Block1099KJanuaryGrossPayments));
                totals.Add(new EFPTotal("Box 5b: February Gross Payments", dataProvider.Total1099KColumn(companyId, null, "FebruaryGrossPayments"), companyId, TotalType.Block1099KFebruaryGrossPayments));
                totals.Add(new EFPTotal("Box 5c: March Gross Payments", dataProvider.Total1099KColumn(companyId, null, "MarchGrossPayments"), companyId, TotalType.Block1099KMarchGrossPayments));
                totals.Add(new EFPTotal("Box 5d: April Gross Payments", dataProvider.Total1099KColumn(companyId, null, "AprilGrossPayments"), companyId, TotalType.Block1099KAprilGrossPayments));
                totals.Add(new EFPTotal("Box 5e: May Gross Payments", dataProvider.Total1099KColumn(companyId, null, "MayGrossPayments"), companyId, TotalType.Block1099KMayGrossPayments));
                totals.Add(new EFPTotal("Box 5f: June Gross Payments", dataProvider.Total1099KColumn(companyId, null, "JuneGrossPayments"), companyId, TotalType.Block1099KJuneGrossPayments));
                totals.Add(new EFPTotal("Box 5g: July Gross Payments", dataProvider.Total1099KColumn(companyId, null, "JulyGrossPayments"), companyId, TotalType.Block1099KJulyGrossPayments));
                totals.Add(new EFPTotal("Box 5h: August Gross Payments", dataProvider.Total1099KColumn(companyId, null, "AugustGrossPayments"), companyId, TotalType.Block1099KAugustGrossPayments));
                totals.Add(new EFPTotal("Box 5i: September Gross Payments", dataProvider.Total1099KColumn(companyId, null, "SeptemberGrossPayments"), companyId, TotalType.Block1099KSeptemberGrossPayments));
                totals.Add(new EFPTotal("Box 5j: October Gross Payments", dataProvider.Total1099KColumn(companyId, null, "OctoberGrossPayments"), companyId, TotalType.Block1099KOctoberGrossPayments));
                totals.Add(new EFPTotal("Box 5k: November Gross Payments", dataProvider.Total1099KColumn(companyId, null, "NovemberGrossPayments"), companyId, TotalType.Block1099KNovemberGrossPayments));
                totals.Add(new EFPTotal("Box 5l: December Gross Payments", dataProvider.Total1099KColumn(companyId, null, "DecemberGrossPayments"), companyId, TotalType.Block1099KDecemberGrossPayments));
                // Box 8 uses the shared BlockTotalStateTax type, as do the state tax rows of the
                // 1099-B, OID and R totalers.
                totals.Add(new EFPTotal("Box 8: State Tax Withheld", dataProvider.Total1099KColumn(companyId, null, "StateTaxWithheld"), companyId, TotalType.BlockTotalStateTax));
            }
            // Two companies give 30 rows. A company with no 1099-K data still gets all fifteen,
            // holding whatever the provider returns for it.
            return totals;
        }
	}
}
