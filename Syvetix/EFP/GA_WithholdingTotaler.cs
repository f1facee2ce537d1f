/*
 * Produces Georgia withholding e-file totals for each company listed for GA, claiming Filing and
 * FilingAndPayment submissions, the "Withholding" atlas type and "US-GA". For each company,
 * GetTotals reads income-tax liability, six credit categories and payments within the reporting
 * period. It then emits liability lines shaped by the company's payment frequency, any positive
 * credits, payments, the amount due and annual employee totals. Monthly and semi-weekly filers get
 * per-month liability lines measured from the reporting period start. All lines go into one flat
 * list tagged with the company ID.
 */
using System;
using System.Collections.Generic;
using Syvetix.EFP.EFPCommon.EFPWebServiceSpace;

namespace Syvetix.EFP
{
    /// <summary>
    /// This totaler supports Withholdings and AnnualWithholdings files for GA
    /// </summary>
    public class GA_WithholdingTotaler : IEFPTotaler
    {
        #region "IEFPTotaler Members"

        ///
        /// returns whether the selected submission type (FilingAndPayment,FilingOnly,ReturnPaymentOnly) is supported
        ///
        public bool SupportsSubmissionType(SubmissionType submissionType)
        {
            if (submissionType == SubmissionType.FilingAndPayment || submissionType == SubmissionType.Filing) return true;
            else return false;
        }

        ///
        /// returns whether this totaler support the selected atlasType
        ///
        public bool SupportsAtlasType(string atlasType)
        {
            if (atlasType == "Withholding") return true;
            else return false;
        }

        ///
        /// returns whether this totaler supports the selected jurisdiction
        ///
        public bool SupportsJurisdiction(string jurisdiction)
        {
            if (jurisdiction == "US-GA") return true;
            else return false;
        }

        ///
        /// Returns the priority of the Totaler.  Externally supplied totalers receive priority 1.
        ///
        public int Priority
        {
            get { return 1; }
        }

        ///
        /// returns List<EFPTotal>
        ///
        public List<EFPTotal> GetTotals(IDataProvider dataProvider, FilingInfo eFiling, DateTime reportingPeriodStart, DateTime reportingPeriodEnd, List<EFPTotal> totalsFromCreator, List<EFPError> additionalErrors, SourceWorkspaceType sourceWorkspaceType)
        {
            List<EFPTotal> totalList = new List<EFPTotal>();

            List<Dictionary<string, object>> totalCompanies = dataProvider.CompaniesForState("GA");

            foreach (Dictionary<string, object> eCompany in totalCompanies)
            {
                string companyID = (string)eCompany["CompanyID"];
                // Each company dictionary must also hold a string "PaymentFrequency"; a missing
                // key throws.
                string paymentFrequency = (string)eCompany["PaymentFrequency"];

                bool isSemiWeekly = paymentFrequency == "Semi-Weekly";
                decimal incomeTax = dataProvider.TotalLiability(companyID, "US-GA", "Withholding", "State Income Tax");

                // Credits are read as liabilities and negated, so a credit stored as -250 becomes
                // 250 here; the later positivity check and the subtraction from the amount due
                // rely on this sign flip.
                decimal cleanEnergyCredit = -1 * dataProvider.TotalLiability(companyID, "US-GA", "Withholding", "Clean Energy Credit");
                decimal filmCredit = -1 * dataProvider.TotalLiability(companyID, "US-GA", "Withholding", "Film Credit");
                decimal headquartersCredit = -1 * dataProvider.TotalLiability(companyID, "US-GA", "Withholding", "Headquarters Credit");
                decimal jobTaxCredit = -1 * dataProvider.TotalLiability(companyID, "US-GA", "Withholding", "Job Tax Credit");
                decimal qualityJobsTaxCredit = -1 * dataProvider.TotalLiability(companyID, "US-GA", "Withholding", "Quality Jobs Tax Credit");
                decimal researchTaxCredit = -1 * dataProvider.TotalLiability(companyID, "US-GA", "Withholding", "Research Tax Credit");
                // Every credit counts toward the total whatever its sign, including credits that
                // are not emitted below.
                decimal totalCredits = cleanEnergyCredit + filmCredit + headquartersCredit + jobTaxCredit + qualityJobsTaxCredit + researchTaxCredit;
                
                // The keys double as the e-file line names emitted for positive credits.
                Dictionary<string, decimal> credits = new Dictionary<string, decimal>();
                credits.Add("Clean Energy Credit", cleanEnergyCredit);
                credits.Add("Film Credit", filmCredit);
                credits.Add("Headquarters Credit", headquartersCredit);
                credits.Add("Job Tax Credit", jobTaxCredit);
                credits.Add("Quality Jobs Tax Credit", qualityJobsTaxCredit);
                credits.Add("Research Tax Credit", researchTaxCredit);

                decimal totalPaymentHistory = dataProvider.TotalPaymentHistoryBetweenDates(companyID, "US-GA", "Withholding", null, reportingPeriodStart, reportingPeriodEnd);

                // Semi-Weekly filers get this quarterly line and also the three monthly lines
                // below. Monthly filers get only month lines. Any other frequency value gets no
                // liability line at all.
                if(paymentFrequency == "Quarterly" || paymentFrequency == "Semi-Weekly")
                {
                    totalList.Add(new EFPTotal("Georgia Income Tax Withheld This Quarter", incomeTax, companyID, TotalType.EFileLine));
                }
                else if(paymentFrequency == "Monthly")
                {
                    // Month 1 runs from the start to the day before start plus one month, so a Jan
                    // 1 start gives Jan 1 to Jan 31. Month 2 gives Feb 1 to the end of February.
                    // Month 3 runs from Mar 1 to reportingPeriodEnd and absorbs whatever remains
                    // of the period.
                    totalList.Add(new EFPTotal("Month 1 Tax Withheld", dataProvider.TotalLiabilityBetweenDates(companyID, "US-GA", "Withholding", null, reportingPeriodStart, reportingPeriodStart.AddMonths(1).AddDays(-1)), companyID, TotalType.EFileLine));
                    totalList.Add(new EFPTotal("Month 2 Tax Withheld", dataProvider.TotalLiabilityBetweenDates(companyID, "US-GA", "Withholding", null, reportingPeriodStart.AddMonths(1), reportingPeriodStart.AddMonths(2).AddDays(-1)), companyID, TotalType.EFileLine));
                    totalList.Add(new EFPTotal("Month 3 Tax Withheld", dataProvider.TotalLiabilityBetweenDates(companyID, "US-GA", "Withholding", null, reportingPeriodStart.AddMonths(2), reportingPeriodEnd), companyID, TotalType.EFileLine));
                }

                if(isSemiWeekly)
                {
                    // These use the same three windows as the Monthly branch, reported under
                    // different line names.
                    totalList.Add(new EFPTotal("Total Tax Liability for First Month", dataProvider.TotalLiabilityBetweenDates(companyID, "US-GA", "Withholding", null, reportingPeriodStart, reportingPeriodStart.AddMonths(1).AddDays(-1)), companyID, TotalType.EFileLine));
                    totalList.Add(new EFPTotal("Total Tax Liability for Second Month", dataProvider.TotalLiabilityBetweenDates(companyID, "US-GA", "Withholding", null, reportingPeriodStart.AddMonths(1), reportingPeriodStart.AddMonths(2).AddDays(-1)), companyID, TotalType.EFileLine));
                    totalList.Add(new EFPTotal("Total Tax Liability for Third Month", dataProvider.TotalLiabilityBetweenDates(companyID, "US-GA", "Withholding", null, reportingPeriodStart.AddMonths(2), reportingPeriodEnd), companyID, TotalType.EFileLine));
                }

                foreach(var credit in credits)
                {
                    // Zero or negative credits are left out of the output but were still counted
                    // in totalCredits.
                    if(credit.Value > 0)
                    {
                        totalList.Add(new EFPTotal(credit.Key, credit.Value, companyID, TotalType.EFileLine));
                    }
                }

                totalList.Add(new EFPTotal("Withholding Payments Made", totalPaymentHistory, companyID, TotalType.EFileLine));
                // For example, income tax 5000, payments 4000 and credits 300 give 700; the result
                // goes negative when payments plus credits exceed the tax.
                totalList.Add(new EFPTotal("Total Amount Due", (incomeTax - totalPaymentHistory - totalCredits), companyID, TotalType.EFileLine));
                totalList.Add(new EFPTotal("Annual State Wages", dataProvider.TotalEmployeesForStateColumn(companyID, "GA", "AnnualStateWages"), companyID, TotalType.EFileLine));
                totalList.Add(new EFPTotal("Annual State Tax Withheld", dataProvider.TotalEmployeesForStateColumn(companyID, "GA", "AnnualStateTaxWithheld"), companyID, TotalType.EFileLine));
            }

            return totalList;
        }
        #endregion

    }
}
