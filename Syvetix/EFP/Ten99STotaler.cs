/*
 * Produces the 1099-S totals for IRS filings in the US jurisdiction. Every company gets three
 * rows: a vendor count, gross proceeds and the buyer's part of real estate tax, the last two
 * summed by the data provider.
 */
using System;
using System.Collections.Generic;
using Syvetix.EFP.EFPCommon;
using Syvetix.EFP.EFPCommon.EFPWebServiceSpace;

namespace Syvetix.EFP
{
	public class Ten99STotaler : IEFPTotaler
	{
		public bool SupportsSubmissionType(SubmissionType submissionType)
		{
			return submissionType == SubmissionType.IRS;
		}

		public bool SupportsAtlasType(string atlasType)
		{
			return atlasType == "1099-S";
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
                // Unlike the 1099-B, K, OID, PATR and R column calls, Total1099SColumn takes just
                // the company id and column name, with no null middle argument.
                totals.Add(new EFPTotal("Box 2: Gross Proceeds", dataProvider.Total1099SColumn(companyId, "GrossProceeds"), companyId, TotalType.Block1099SGrossProceeds));
                totals.Add(new EFPTotal("Box 5: Buyers Part Of Real Estate Tax", dataProvider.Total1099SColumn(companyId, "BuyersPartOfRealEstateTax"), companyId, TotalType.Block1099SBuyersPartOfRealEstateTax));
            }
            // Two companies give six rows, and no companies give an empty list.
            return totals;
        }
	}
}
