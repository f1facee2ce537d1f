/*
 * Produces the federal 1099-INT totals for every company the data provider lists. It applies only
 * to plain filings of atlas type "1099-INT" in jurisdiction "US", at priority 1. For each company
 * it adds a vendor count and one provider-computed total per supported box, looked up by column
 * name via Total1099IntColumn.
 */
using Syvetix.EFP.EFPCommon.EFPWebServiceSpace;
using System;
using System.Collections.Generic;

namespace Syvetix.EFP
{
    public class Ten99IntTotaler : IEFPTotaler
    {
        /// <summary>
        /// Accepts SubmissionType.Filing alone; FilingAndPayment returns false.
        /// </summary>
        public bool SupportsSubmissionType(SubmissionType submissionType)
        {
            if (submissionType == SubmissionType.Filing) return true;
            return false;
        }

        /// <summary>
        /// Exact, case-sensitive match with "1099-INT".
        /// </summary>
        public bool SupportsAtlasType(string atlasType)
        {
            if (atlasType == "1099-INT") return true;
            return false;
        }

        /// <summary>
        /// Matches only "US", never a state or local code.
        /// </summary>
        public bool SupportsJurisdiction(string jurisdiction)
        {
            if (jurisdiction == "US") return true;
            return false;
        }

        /// <summary>
        /// Constant 1, as in the other 1099 totalers.
        /// </summary>
        public int Priority
        {
            get
            {
                return 1;
            }
        }

        /// <summary>
        /// Each company yields ten totals: vendor count, then boxes 1 to 6, 8, 9 and 13. Repeated
        /// company IDs are not filtered, so each listing adds its own block.
        /// </summary>
        public List<EFPTotal> GetTotals(IDataProvider dataProvider, EFPCommon.EFPWebServiceSpace.FilingInfo eFiling, DateTime reportingPeriodStart, DateTime reportingPeriodEnd, List<EFPTotal> totalsFromCreator, List<EFPError> additionalErrors, SourceWorkspaceType sourceWorkspaceType)
        {
            List<EFPTotal> totals = new List<EFPTotal>();
            foreach (IDictionary<string, object> CompanyInfo in dataProvider.Companies)
            {
                // Raises KeyNotFoundException if "CompanyID" is missing and InvalidCastException
                // if it is not a string.
                string companyID = (string)CompanyInfo["CompanyID"];

                // The vendor line is built without a TotalType.
                totals.Add(new EFPTotal("Total Vendors", dataProvider.TotalVendors(companyID), companyID));

                totals.Add(new EFPTotal("Box 1: Interest Income", dataProvider.Total1099IntColumn(companyID, null, "InterestIncome"), companyID, TotalType.TOTAL_INTEREST_INCOME));

                totals.Add(new EFPTotal("Box 2: Early Withdrawal Penalty", dataProvider.Total1099IntColumn(companyID, null, "EarlyWithdrawalPenalty"), companyID, TotalType.TOTAL_EARLY_WITHDRAWAL_PENALTY));

                totals.Add(new EFPTotal("Box 3: Interest On Bonds", dataProvider.Total1099IntColumn(companyID, null, "InterestOnBonds"), companyID, TotalType.TOTAL_INTEREST_ON_BONDS));

                totals.Add(new EFPTotal("Box 4: Federal Income Tax Withheld", dataProvider.Total1099IntColumn(companyID, null, "FederalIncomeTaxWithheld"), companyID, TotalType.TOTAL_FEDERAL_INCOME_TAX_WITHHELD));

                totals.Add(new EFPTotal("Box 5: Investment Expenses", dataProvider.Total1099IntColumn(companyID, null, "InvestmentExpenses"), companyID, TotalType.TOTAL_INVESTMENT_EXPENSES));

                totals.Add(new EFPTotal("Box 6: Foreign Tax Paid", dataProvider.Total1099IntColumn(companyID, null, "ForeignTaxPaid"), companyID, TotalType.TOTAL_FOREIGN_TAX_PAID));

                totals.Add(new EFPTotal("Box 8: Tax Exempt Interest", dataProvider.Total1099IntColumn(companyID, null, "TaxExemptInterest"), companyID, TotalType.TOTAL_TAX_EXEMPT_INTEREST));

                // The label shortens the wording, but the column name requested is
                // "SpecifiedPrivateActivityBondInterest".
                totals.Add(new EFPTotal("Box 9: Specified Private Bond Interest", dataProvider.Total1099IntColumn(companyID, null, "SpecifiedPrivateActivityBondInterest"), companyID, TotalType.TOTAL_SPECIFIED_PRIVATE_ACTIVITY_BOND_INTEREST));

                totals.Add(new EFPTotal("Box 13: State Tax Withheld", dataProvider.Total1099IntColumn(companyID, null, "StateTaxWithheld"), companyID, TotalType.TOTAL_STATE_TAX_WITHHELD));

            }


            // Empty if the provider lists no companies.
            return totals;
        }

    }

}
