/*
 * Produces the federal 1099-MISC totals for every company the data provider lists. It applies to
 * plain filings of atlas type "1099-MISC" in jurisdiction "US" and reports priority 1. For each
 * company it appends a vendor count and one total per box, each computed by the provider's
 * Total1099MiscColumn from a named column with null as the second argument.
 */
using Syvetix.EFP.EFPCommon.EFPWebServiceSpace;
using System;
using System.Collections.Generic;

namespace Syvetix.EFP
{
    /// <summary>
    /// No fields; the instance keeps no state between calls.
    /// </summary>
    public class Ten99MiscTotaler : IEFPTotaler
    {
        /// <summary>
        /// Only SubmissionType.Filing is supported; filings with payment return false.
        /// </summary>
        public bool SupportsSubmissionType(SubmissionType submissionType)
        {
            if (submissionType == SubmissionType.Filing) return true;
            return false;
        }

        /// <summary>
        /// Exact, case-sensitive comparison with "1099-MISC".
        /// </summary>
        public bool SupportsAtlasType(string atlasType)
        {
            if (atlasType == "1099-MISC") return true;
            return false;
        }

        /// <summary>
        /// Only the literal "US" matches.
        /// </summary>
        public bool SupportsJurisdiction(string jurisdiction)
        {
            if (jurisdiction == "US") return true;
            return false;
        }

        /// <summary>
        /// Constant 1, matching the 1099-DIV and 1099-INT totalers and below the Ohio local
        /// totalers' 2.
        /// </summary>
        public int Priority
        {
            get
            {
                return 1;
            }
        }

        /// <summary>
        /// Adds 16 totals per company in a fixed order: vendor count, then boxes 1 to 8, 10, 11,
        /// 13, 14, 15a, 15b and 16. Companies are not de-duplicated, so an ID listed twice produces
        /// two blocks.
        /// </summary>
        public List<EFPTotal> GetTotals(IDataProvider dataProvider, EFPCommon.EFPWebServiceSpace.FilingInfo eFiling, DateTime reportingPeriodStart, DateTime reportingPeriodEnd, List<EFPTotal> totalsFromCreator, List<EFPError> additionalErrors, SourceWorkspaceType sourceWorkspaceType)
        {
            List<EFPTotal> totals = new List<EFPTotal>();
            // Covers every company from the provider, not just those for one state.
            foreach (IDictionary<string, object> CompanyInfo in dataProvider.Companies)
            {
                // A missing "CompanyID" throws KeyNotFoundException; a non-string value throws
                // InvalidCastException.
                string companyID = (string)CompanyInfo["CompanyID"];

                // The three-argument constructor is used, so this line carries no TotalType.
                totals.Add(new EFPTotal("Total Vendors", dataProvider.TotalVendors(companyID), companyID));

                // Column names passed to Total1099MiscColumn must match the provider's columns;
                // each box pairs one column with one TotalType.
                totals.Add(new EFPTotal("Box 1: Rents", dataProvider.Total1099MiscColumn(companyID, null, "Rents"), companyID, TotalType.TOTAL_RENTS));

                totals.Add(new EFPTotal("Box 2: Royalties", dataProvider.Total1099MiscColumn(companyID, null, "Royalties"), companyID, TotalType.TOTAL_ROYALTIES));

                totals.Add(new EFPTotal("Box 3: Other Income", dataProvider.Total1099MiscColumn(companyID, null, "OtherIncome"), companyID, TotalType.TOTAL_OTHER_INCOME));

                totals.Add(new EFPTotal("Box 4: Federal Income Tax Withheld", dataProvider.Total1099MiscColumn(companyID, null, "FederalIncomeTaxWithheld"), companyID, TotalType.TOTAL_FEDERAL_INCOME_TAX_WITHHELD));

                totals.Add(new EFPTotal("Box 5: Fishing Boat Proceeds", dataProvider.Total1099MiscColumn(companyID, null, "FishingBoatProceeds"), companyID, TotalType.TOTAL_FISHING_BOAT_PROCEEDS));

                totals.Add(new EFPTotal("Box 6: Medical And Health Care Payments", dataProvider.Total1099MiscColumn(companyID, null, "MedicalAndHealthCarePayments"), companyID, TotalType.TOTAL_MEDICAL_AND_HEALTH_CARE_PAYMENTS));

                totals.Add(new EFPTotal("Box 7: Non Employee Compensation", dataProvider.Total1099MiscColumn(companyID, null, "NonEmployeeCompensation"), companyID, TotalType.TOTAL_NONEMPLOYEE_COMPENSATION));

                totals.Add(new EFPTotal("Box 8: Substitute Payments In Lieu Of Dividends", dataProvider.Total1099MiscColumn(companyID, null, "SubstitutePaymentsInLieuOfDividends"), companyID, TotalType.TOTAL_SUBSTITUTE_PAYMENTS_IN_LIEU_OF_DIVIDENDS));

                // Box 9 has no line; the sequence goes from 8 to 10.
                totals.Add(new EFPTotal("Box 10: Crop Insurance Proceeds", dataProvider.Total1099MiscColumn(companyID, null, "CropInsuranceProceeds"), companyID, TotalType.TOTAL_CROP_INSURANCE_PROCEEDS));

                totals.Add(new EFPTotal("Box 11: Foreign Tax Paid", dataProvider.Total1099MiscColumn(companyID, null, "ForeignTaxPaid"), companyID, TotalType.TOTAL_FOREIGN_TAX_PAID));

                // Box 12 is skipped as well, between 11 and 13.
                totals.Add(new EFPTotal("Box 13: Excess Golden Parachute Payments", dataProvider.Total1099MiscColumn(companyID, null, "ExcessGoldenParachutePayments"), companyID, TotalType.TOTAL_EXCESS_GOLDEN_PARACHUTE_PAYMENTS));

                totals.Add(new EFPTotal("Box 14: Gross Proceeds Paid To Attorney", dataProvider.Total1099MiscColumn(companyID, null, "GrossProceedsPaidToAttorney"), companyID, TotalType.TOTAL_GROSS_PROCEEDS_PAID_TO_ATTORNEY));

                totals.Add(new EFPTotal("Box 15a: Section 409A Deferrals", dataProvider.Total1099MiscColumn(companyID, null, "Section409ADeferrals"), companyID, TotalType.TOTAL_SECTION_409A_DEFERRALS));

                totals.Add(new EFPTotal("Box 15b: Section 409A Income", dataProvider.Total1099MiscColumn(companyID, null, "Section409AIncome"), companyID, TotalType.TOTAL_SECTION_409A_INCOME));

                // The last line per company; later companies' blocks follow in provider order.
                totals.Add(new EFPTotal("Box 16: State Tax Withheld", dataProvider.Total1099MiscColumn(companyID, null, "StateTaxWithheld"), companyID, TotalType.TOTAL_STATE_TAX_WITHHELD));

            }


            // Returns an empty list when no companies are listed.
            return totals;
        }

    }
}
