using Syvetix.EFP.EFPCommon.EFPWebServiceSpace;
using System;
using System.Collections.Generic;

namespace Syvetix.EFP
{
    // Summary:
    //     A class that has the ability to calculate totals from a data set and a filing
    //     account.
    public class W2Totaler : IEFPTotaler
    {
        // Summary:
        //     Determines this IEFPTotaler supports the given IEFPCreator
        //
        // Parameters:
        //   submissionType:
        //     The IEFPCreator.SubmissionType to check for support.
        //
        // Returns:
        //     True if this IEFPTotaler supports the given SubmissionType; false otherwise.
        public bool SupportsSubmissionType(SubmissionType submissionType)
        {
            // Only electronic submissions are supported.
            if (submissionType == SubmissionType.ELECTRONIC)
            {
                return true;
            }
            return false;
        }
        //
        // Summary:
        //     Determines this IEFPTotaler supports the given IEFPCreator
        //
        // Parameters:
        //   atlasType:
        //     The IEFPCreator atlas type to check for support.
        //
        // Returns:
        //     True if this IEFPTotaler supports the atlas type, false otherwise.
        public bool SupportsAtlasType(string atlasType)
        {
            // The atlas type is the exact string "Annual Withholding", not a form number.
            if (atlasType == "Annual Withholding")
            {
                return true;
            }
            return false;
        }
        //
        // Summary:
        //     Determines if this IEFPTotaler supports the given jurisdiction.
        //
        // Parameters:
        //   jurisdiction:
        //     The jurisdiction to check for support.
        //
        // Returns:
        //     True if this IEFPTotaler supports the given jurisdiction; false otherwise.
        public bool SupportsJurisdiction(string jurisdiction)
        {
            // Only the exact jurisdiction code "US" is accepted.
            if (jurisdiction == "US")
            {
                return true;
            }
            return false;
        }
        //
        // Summary:
        //     The priority of the totaler.
        public int Priority
        {
            get
            {
                return 1;
            }
        }

        //
        // Summary:
        //     Retrieves a list of totals that represent the current dataset
        //
        // Parameters:
        //   dataProvider:
        //     An IDataProvider that the data to calculate is to be retrieved from.
        //
        //   eFiling:
        //     The FilingInfo this IEFPTotaler's totals will represent.
        //
        //   reportingPeriodStart:
        //     The starting date of the reporting period.
        //
        //   reportingPeriodEnd:
        //     The ending date of the reporting period.
        //
        //   totalsFromCreator:
        //     The list of totals calculated by an IEFPCreator.
        //
        //   additionalErrors:
        //     If necessary, any additional errors encountered prior to totaling are to be
        //     stored here.
        //
        //   sourceWorkspaceType:
        //     To inform the totaler whether the workspace in question is DMF (process and submit).
        //
        // Returns:
        //     A list of totals that represent the current dataset for this IEFPTotalers eFiling.
        public List<EFPTotal> GetTotals(IDataProvider dataProvider, FilingInfo eFiling, DateTime reportingPeriodStart, DateTime reportingPeriodEnd,
            List<EFPTotal> totalsFromCreator, List<EFPError> additionalErrors, SourceWorkspaceType sourceWorkspaceType)
        {
            List<EFPTotal> totals = new List<EFPTotal>();
            // Every company in Companies is totaled. An empty set yields an empty list.
            foreach (var company in dataProvider.Companies)
            {
                // The cast throws when CompanyID is not a string.
                string companyId = (string)company["CompanyID"];
                // These three amounts are read once and reused, both as separate totals and in the
                // sums below.
                decimal federalTax = dataProvider.TotalFederalEmployeeColumn(companyId, "FederalTaxWithheld");
                decimal medicareTax = dataProvider.TotalFederalEmployeeColumn(companyId, "MedicareTaxWithheld");
                decimal socialSecurityTax = dataProvider.TotalFederalEmployeeColumn(companyId, "SocialSecurityTaxWithheld");
                // Liabilities are looked up by jurisdiction, category and name strings, which must
                // match the provider's data exactly.
                decimal medicareLiability = dataProvider.TotalLiability(companyId, "US", "Withholding", "Employer Medicare");
                decimal socialSecurityLiability = dataProvider.TotalLiability(companyId, "US", "Withholding", "Employer Social Security");
                decimal totalLiability = medicareLiability + socialSecurityLiability;
                // For example, federal 1000, Medicare 145 and Social Security 620 give a total
                // withheld of 1765.
                decimal totalAnnualTaxWithheld = federalTax + medicareTax + socialSecurityTax;
                totals.Add(new EFPTotal("Total Employees", dataProvider.TotalFederalEmployees(companyId), companyId, TotalType.T5_TOTAL_EFW_SUMMARY_EMPLOYEES));
                totals.Add(new EFPTotal("Federal Wages", dataProvider.TotalFederalEmployeeColumn(companyId, "FederalWages"), companyId, TotalType.T5_FEDERAL_WAGES));
                totals.Add(new EFPTotal("Allocated Tips", dataProvider.TotalFederalEmployeeColumn(companyId, "AllocatedTips"), companyId, TotalType.T5_ALLOCATED_TIPS));
                totals.Add(new EFPTotal("Federal Tax Withheld", federalTax, companyId, TotalType.T08_FEDERAL_TAX_WITHHELD));
                totals.Add(new EFPTotal("Social Security Wages", dataProvider.TotalFederalEmployeeColumn(companyId, "SocialSecurityWages"), companyId, TotalType.T5_SOCIAL_SECURITY_WAGES));
                totals.Add(new EFPTotal("Social Security Tips", dataProvider.TotalFederalEmployeeColumn(companyId, "SocialSecurityTips"), companyId, TotalType.T5_SOCIAL_SECURITY_TIPS));
                totals.Add(new EFPTotal("Social Security Tax Withheld", socialSecurityTax, companyId, TotalType.T5_SOCIAL_SECURITY_TAX_WITHHELD));
                totals.Add(new EFPTotal("Medicare Wages", dataProvider.TotalFederalEmployeeColumn(companyId, "MedicareWages"), companyId, TotalType.T5_MEDICARE_WAGES));
                totals.Add(new EFPTotal("Medicare Tax Withheld", medicareTax, companyId, TotalType.T5_MEDICARE_TAX_WITHHELD));
                // The total withheld is always emitted, whatever the workspace type.
                totals.Add(new EFPTotal("Total Annual Tax Withheld", totalAnnualTaxWithheld, companyId, TotalType.TOTAL_CALCULATED_EFP_LIABILITY));

                // DMF workspaces receive only the withholding totals. The employer liabilities,
                // the combined liability and the payments total are omitted for them.
                if (sourceWorkspaceType != SourceWorkspaceType.DMF)
                {
                    totals.Add(new EFPTotal("Employer Social Security Tax Liability", socialSecurityLiability, companyId, TotalType.TOTAL_CALCULATED_EFP_LIABILITY));
                    totals.Add(new EFPTotal("Employer Medicare Tax Liability", medicareLiability, companyId, TotalType.TOTAL_CALCULATED_EFP_LIABILITY));
                    // Continuing the example, with employer liabilities of Medicare 145 and Social
                    // Security 620, the total liability is 1765 + 765 = 2530.
                    totals.Add(new EFPTotal("Total Annual Tax Liability", totalAnnualTaxWithheld + totalLiability, companyId, TotalType.TOTAL_CALCULATED_EFP_LIABILITY));
                    // Payments are read separately from the provider, so this total can be
                    // compared against the total liability above it.
                    totals.Add(new EFPTotal("Annual Withholding Payments Made", dataProvider.TotalPaymentHistory(companyId, "US", "Withholding"), companyId, TotalType.TOTAL_CALCULATED_EFP_LIABILITY));
                }
            }
            return totals;
        }
    }
}
