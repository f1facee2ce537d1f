/*
 * Produces the federal 1099-DIV totals for each company the data provider knows about. It applies
 * only to a plain filing of atlas type "1099-DIV" in jurisdiction "US", at priority 1. Every
 * figure comes from the provider: a vendor count, then one column total per box, each looked up by
 * column name through Total1099DivColumn with null as the second argument.
 */
using Syvetix.EFP.EFPCommon.EFPWebServiceSpace;
using System;
using System.Collections.Generic;

namespace Syvetix.EFP
{
    /// <summary>
    /// Has no fields; one instance can be reused.
    /// </summary>
    public class Ten99DivTotaler : IEFPTotaler
    {
        /// <summary>
        /// Only SubmissionType.Filing is accepted. FilingAndPayment, which the Ohio local totalers
        /// accept, returns false here.
        /// </summary>
        public bool SupportsSubmissionType(SubmissionType submissionType)
        {
            if (submissionType == SubmissionType.Filing) return true;
            return false;
        }

        /// <summary>
        /// Exact, case-sensitive comparison with "1099-DIV".
        /// </summary>
        public bool SupportsAtlasType(string atlasType)
        {
            if (atlasType == "1099-DIV") return true;
            return false;
        }

        /// <summary>
        /// Only the exact string "US" matches; state or local codes such as "US-OH-CCA" do not.
        /// </summary>
        public bool SupportsJurisdiction(string jurisdiction)
        {
            if (jurisdiction == "US") return true;
            return false;
        }

        /// <summary>
        /// Constant 1, lower than the 2 used by the Ohio local totalers.
        /// </summary>
        public int Priority
        {
            get { return 1; }
        }
        /// <summary>
        /// Emits 16 totals per company in a fixed order: vendor count, then the 15 box totals from
        /// 1a to 14. Companies are taken in provider order, with no check for repeated IDs, so a
        /// company listed twice yields two identical blocks.
        /// </summary>
        public List<EFPTotal> GetTotals(IDataProvider dataProvider, EFPCommon.EFPWebServiceSpace.FilingInfo eFiling, DateTime reportingPeriodStart, DateTime reportingPeriodEnd, List<EFPTotal> totalsFromCreator, List<EFPError> additionalErrors, SourceWorkspaceType sourceWorkspaceType)
        {
            List<EFPTotal> totals = new List<EFPTotal>();
            // Uses the provider's full Companies list, not a state-filtered one.
            foreach (IDictionary<string, object> CompanyInfo in dataProvider.Companies)
            {
                // The indexer and cast mean a missing "CompanyID" key raises KeyNotFoundException
                // and a non-string value raises InvalidCastException.
                string companyID = (string)CompanyInfo["CompanyID"];

                // Built with the three-argument constructor, so unlike the box lines no TotalType
                // is given.
                totals.Add(new EFPTotal("Total Vendors", dataProvider.TotalVendors(companyID), companyID));

                // Each box line pairs a label, a provider column name and a TotalType; the column
                // string must match what Total1099DivColumn recognises.
                totals.Add(new EFPTotal("Box 1a: Ordinary Dividends", dataProvider.Total1099DivColumn(companyID, null, "OrdinaryDividends"), companyID, TotalType.TOTAL_ORDINARY_DIVIDENDS));

                totals.Add(new EFPTotal("Box 1b: Qualified Dividends", dataProvider.Total1099DivColumn(companyID, null, "QualifiedDividends"), companyID, TotalType.TOTAL_QUALIFIED_DIVIDENDS));

                totals.Add(new EFPTotal("Box 2a: Capital Gain Distribution", dataProvider.Total1099DivColumn(companyID, null, "CapitalGainDistribution"), companyID, TotalType.TOTAL_CAPITAL_GAIN_DISTRIBUTION));

                totals.Add(new EFPTotal("Box 2b: Unrecaptured Section 1250 Gain", dataProvider.Total1099DivColumn(companyID, null, "UnrecapturedSection1250Gain"), companyID, TotalType.TOTAL_UNRECAPTURED_SECTION_1250_GAIN));

                totals.Add(new EFPTotal("Box 2c: Section 1202 Gain", dataProvider.Total1099DivColumn(companyID, null, "Section1202Gain"), companyID, TotalType.TOTAL_SECTION_1202_GAIN));

                totals.Add(new EFPTotal("Box 2d: Collectibles Gain", dataProvider.Total1099DivColumn(companyID, null, "CollectiblesGain"), companyID, TotalType.TOTAL_COLLECTIBLES_GAIN));

                totals.Add(new EFPTotal("Box 3: Nondividend Distributions", dataProvider.Total1099DivColumn(companyID, null, "NondividendDistributions"), companyID, TotalType.TOTAL_NONDIVIDEND_DISTRIBUTIONS));

                // Label, column and TotalType for boxes 4, 5 and 6 have the same wording as in the
                // 1099-INT totaler, but the values here come from Total1099DivColumn.
                totals.Add(new EFPTotal("Box 4: Federal Income Tax Withheld", dataProvider.Total1099DivColumn(companyID, null, "FederalIncomeTaxWithheld"), companyID, TotalType.TOTAL_FEDERAL_INCOME_TAX_WITHHELD));

                totals.Add(new EFPTotal("Box 5: Investment Expenses", dataProvider.Total1099DivColumn(companyID, null, "InvestmentExpenses"), companyID, TotalType.TOTAL_INVESTMENT_EXPENSES));

                totals.Add(new EFPTotal("Box 6: Foreign Tax Paid", dataProvider.Total1099DivColumn(companyID, null, "ForeignTaxPaid"), companyID, TotalType.TOTAL_FOREIGN_TAX_PAID));

                totals.Add(new EFPTotal("Box 8: Cash Liquidation Distributions", dataProvider.Total1099DivColumn(companyID, null, "CashLiquidationDistributions"), companyID, TotalType.TOTAL_CASH_LIQUIDATION_DISTRIBUTIONS));

                totals.Add(new EFPTotal("Box 9: Non Cash Liquidation Distributions", dataProvider.Total1099DivColumn(companyID, null, "NonCashLiquidationDistributions"), companyID, TotalType.TOTAL_NONCASH_LIQUIDATION_DISTRIBUTIONS));

                totals.Add(new EFPTotal("Box 10: Exempt Interest Dividends", dataProvider.Total1099DivColumn(companyID, null, "ExemptInterestDividends"), companyID, TotalType.TOTAL_EXEMPT_INTEREST_DIVIDENDS));

                totals.Add(new EFPTotal("Box 11: Specified Private Activity Bond Interest Dividends", dataProvider.Total1099DivColumn(companyID, null, "SpecifiedPrivateActivityBondInterestDividends"), companyID, TotalType.TOTAL_SPECIFIED_PRIVATE_ACTIVITY_BOND_INTEREST_DIVIDENDS));

                // Boxes 7, 12 and 13 have no line here; the list skips from 11 to 14.
                totals.Add(new EFPTotal("Box 14: State Tax Withheld", dataProvider.Total1099DivColumn(companyID, null, "StateTaxWithheld"), companyID, TotalType.TOTAL_STATE_TAX_WITHHELD));


            }


            // Empty when the provider lists no companies.
            return totals;
        }

    }
}
