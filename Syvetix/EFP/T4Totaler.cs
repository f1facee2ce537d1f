using Syvetix.EFP.EFPCommon.EFPWebServiceSpace;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Syvetix.EFP
{
    // Summary:
    //     A class that has the ability to calculate totals from a data set and a filing
    //     account.
    public class T4Totaler : IEFPTotaler
    {
        //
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
            // Only the exact, case-sensitive string "T4" matches.
            if (atlasType == "T4")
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
            // Only the exact jurisdiction code "CA" is accepted.
            if (jurisdiction == "CA")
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
            // Only companies from CompaniesForCanada are totaled. When there are none, the result
            // is an empty list.
            foreach (var company in dataProvider.CompaniesForCanada)
            {
                string companyId = company["CompanyID"].ToString();
                // The fixed column totals come first for each company, followed by the variable
                // set of liability totals.
                totals.Add(new EFPTotal("Total T4s", dataProvider.TotalRecipientT4s(companyId), companyId, TotalType.TOTAL_CALCULATED_FIELD_T4));
                totals.Add(new EFPTotal("Employment Income", dataProvider.TotalRecipientT4Column(companyId, "EmploymentIncome"), companyId, TotalType.TOTAL_CALCULATED_FIELD_T4_1));
                totals.Add(new EFPTotal("Canada Pension Plan Contributions", dataProvider.TotalRecipientT4Column(companyId, "CPPContributions"), companyId, TotalType.TOTAL_CALCULATED_FIELD_T4_2));
                totals.Add(new EFPTotal("Employment Insurance Premiums", dataProvider.TotalRecipientT4Column(companyId, "EIPremiums"), companyId, TotalType.TOTAL_CALCULATED_FIELD_T4_3));
                totals.Add(new EFPTotal("Registered Pension Plan Contributions", dataProvider.TotalRecipientT4Column(companyId, "RPPContributions"), companyId, TotalType.TOTAL_CALCULATED_FIELD_T4_4));
                // This total is added before income tax deducted, even though its TotalType number
                // is higher. List order follows these lines, not the enum values.
                totals.Add(new EFPTotal("Canadian Pension Plan Earnings", dataProvider.TotalRecipientT4Column(companyId, "CPPQPPPensionableEarnings"), companyId, TotalType.TOTAL_CALCULATED_FIELD_T4_48));
                totals.Add(new EFPTotal("Income Tax Deducted", dataProvider.TotalRecipientT4Column(companyId, "CanadaIncomeTax"), companyId, TotalType.TOTAL_CALCULATED_FIELD_T4_5));
                totals.Add(new EFPTotal("Pension Adjustment", dataProvider.TotalRecipientT4Column(companyId, "PensionAdjustment"), companyId, TotalType.TOTAL_CALCULATED_FIELD_T4_6));
                totals.Add(new EFPTotal("Employer Canada Pension Plan Contributions", dataProvider.TotalRecipientT4Column(companyId, "EmployerCPPContributions"), companyId, TotalType.TOTAL_CALCULATED_FIELD_T4_7));
                totals.Add(new EFPTotal("Employer Employment Insurance Premiums", dataProvider.TotalRecipientT4Column(companyId, "EmployerEIPremiums"), companyId, TotalType.TOTAL_CALCULATED_FIELD_T4_8));
                // A new map is created for each company so that amounts never carry over between
                // companies.
                Dictionary<string, decimal> t4LiabilityTotals = new Dictionary<string, decimal>();
                foreach (var t4 in dataProvider.RecipientT4s(companyId))
                {
                    // Every key with the InfoAmountT4 prefix is treated as a coded amount. Any new
                    // column using that prefix will be picked up and totaled automatically.
                    foreach (string key in t4.Keys.Where(k => k.StartsWith("InfoAmountT4")))
                    {
                        decimal amount = t4.GetDecimal(key);
                        // Zero and negative amounts are skipped, so a code appears only if at
                        // least one record has a positive amount for it.
                        if (amount > 0)
                        {
                            // The label is built from the key suffix. For example, key
                            // "InfoAmountT477" with amounts 10 and 15 produces one total "Code 77"
                            // worth 25.
                            string devName = "Code " + key.Substring("InfoAmountT4".Length);
                            // The entry is set to zero on first sight because the += that follows
                            // needs an existing key.
                            if (!t4LiabilityTotals.ContainsKey(devName))
                            {
                                t4LiabilityTotals[devName] = 0;
                            }
                            t4LiabilityTotals[devName] += amount;
                        }
                    }
                }
                // Dictionary enumeration order is not guaranteed, so the order of these code
                // totals within a company should not be relied on.
                foreach (string devName in t4LiabilityTotals.Keys)
                {
                    totals.Add(new EFPTotal(devName, t4LiabilityTotals[devName], companyId, TotalType.TOTAL_CALCULATED_EFP_LIABILITY));
                }
            }
            return totals;
        }
    }
}
