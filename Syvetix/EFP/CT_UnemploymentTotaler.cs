/*
 * Builds Connecticut unemployment return totals for each company the data provider returns for
 * state "CT". The three Supports methods and Priority describe which submissions this totaler
 * matches: submission type None or FilingAndPayment, type "Unemployment", and jurisdiction
 * "US-CT". GetTotals reads each company's rate and its Employer, Penalty, Interest and Late Filing
 * Penalty liabilities, and adds a fixed run of labeled EFPTotal entries for that company. It then
 * passes the amount due, the payment history and the caller's additionalErrors list to
 * ValidationHelper.
 */
using System;
using System.Collections.Generic;

namespace Syvetix.EFP
{
    class CT_UnemploymentTotaler : IEFPTotaler
    {
        public bool SupportsSubmissionType(SubmissionType submissionType)
        {

            // Only None and FilingAndPayment are accepted; every other SubmissionType value
            // returns false.
            if (submissionType == SubmissionType.None || submissionType == SubmissionType.FilingAndPayment)
            {
                return true;
            }
            return false;
        }

        public bool SupportsAtlasType(string atlasType)
        {
            // String == is an exact, case-sensitive comparison, so "unemployment" or a padded
            // value does not match.
            if (atlasType == "Unemployment")
            {
                return true;
            }
            return false;
        }

        public bool SupportsJurisdiction(string jurisdiction)
        {
            // Matches the hyphenated jurisdiction form, not the two-letter state code that
            // GetTotals uses for company and employee queries.
            if (jurisdiction == "US-CT")
            {
                return true;
            }
            return false;
        }

        public int Priority
        {
            // Fixed value 4. The DC, DE and HI totalers return the same value, while the PA
            // totaler returns 1.
            get { return 4; }
        }

        public List<EFPTotal> GetTotals(IDataProvider dataProvider, EFPCommon.EFPWebServiceSpace.FilingInfo eFiling, DateTime reportingPeriodStart, DateTime reportingPeriodEnd, List<EFPTotal> totalsFromCreator, List<EFPError> additionalErrors, SourceWorkspaceType sourceWorkspaceType)
        {
            // Both codes are hard-coded rather than read from eFiling. The "US-CT" form keys
            // liability and payment lookups, and the bare "CT" keys company and employee queries.
            var jurisdiction = "US-CT";
            var state = "CT";

            var totals = new List<EFPTotal>();
            // The loop runs once per company. An empty company list yields an empty result and no
            // validation calls.
            var companies = dataProvider.CompaniesForState(state);
            foreach (var company in companies)
            {
                // This is a direct cast: a null value gives null, and a non-string value throws
                // InvalidCastException.
                var companyId = (string)company["CompanyID"];
                var companyName = (string)company["CompanyName"];
                var sutaTaxRate = company.GetDecimal("SutaTaxRate");
                // Liabilities are fetched per company by category string, so these lookups repeat
                // on every iteration.
                var employerSutaTax = dataProvider.TotalLiability(companyId, jurisdiction, "Unemployment", "Employer");
                var penaltyAmount = dataProvider.TotalLiability(companyId, jurisdiction, "Unemployment", "Penalty");
                var interestAmount = dataProvider.TotalLiability(companyId, jurisdiction, "Unemployment", "Interest");
                // The late filing penalty is read separately from the general penalty and is
                // added to amountDue when positive.
                var lateFilingFee = dataProvider.TotalLiability(companyId, jurisdiction, "Unemployment", "Late Filing Penalty");
                // Tax plus penalty plus interest, plus the late fee when it is positive.
                var amountDue = employerSutaTax + penaltyAmount + interestAmount + (lateFilingFee > 0 ? lateFilingFee : 0);
                // Payment history is used only by the validation call at the end of the iteration.
                var totalPaymentHistory = dataProvider.TotalPaymentHistory(companyId, jurisdiction, "Unemployment");

                // The employee count uses the QuarterlySutaWages column, the same column that is
                // summed for Total Wages Paid below.
                totals.Add(new EFPTotal("Total Employees", dataProvider.CountEmployeesForStateColumn(companyId, state, "QuarterlySutaWages"), companyId, TotalType.Count));
                totals.Add(new EFPTotal("Worked On 12th of Month 1", dataProvider.CountEmployeesForStateColumn(companyId, state, "WorkedOn12th1"), companyId, TotalType.Month1Employment));
                totals.Add(new EFPTotal("Worked On 12th of Month 2", dataProvider.CountEmployeesForStateColumn(companyId, state, "WorkedOn12th2"), companyId, TotalType.Month2Employment));
                totals.Add(new EFPTotal("Worked On 12th of Month 3", dataProvider.CountEmployeesForStateColumn(companyId, state, "WorkedOn12th3"), companyId, TotalType.Month3Employment));
                totals.Add(new EFPTotal("Total Wages Paid", dataProvider.TotalEmployeesForStateColumn(companyId, state, "QuarterlySutaWages"), companyId, TotalType.TotalWages));
                totals.Add(new EFPTotal("Quarterly Taxable Wages", dataProvider.TotalEmployeesForStateColumn(companyId, state, "QuarterlyTaxableWages"), companyId, TotalType.TotalAmountOrTaxableWages));
                totals.Add(new EFPTotal("Unemployment Tax Rate", sutaTaxRate, companyId, TotalType.TaxRateReported));
                totals.Add(new EFPTotal("Quarterly Suta Tax Liability", employerSutaTax, companyId, TotalType.TaxDue));
                // A zero or negative late fee adds no "Late Filing Fee" entry, in line with its
                // exclusion from amountDue. For example, tax 300, penalty 10, interest 5 and fee
                // 25 give an entry and a total of 340. A fee of -5 gives no entry and a total of
                // 315.
                if (lateFilingFee > 0)
                {
                    totals.Add(new EFPTotal("Late Filing Fee", lateFilingFee, companyId, TotalType.DecimalDefaultTotaling));
                }
                totals.Add(new EFPTotal("Interest", interestAmount, companyId, TotalType.DecimalDefaultTotaling));
                totals.Add(new EFPTotal("Penalty", penaltyAmount, companyId, TotalType.DecimalDefaultTotaling));
                // The total is added after its component entries, so each company's entries end
                // with it.
                totals.Add(new EFPTotal("Total Amount Due", amountDue, companyId, TotalType.DecimalDefaultTotaling));
                // Payments are compared with amountDue, which includes a positive late filing fee.
                ValidationHelper.ValidatePaymentsEqualLiabilities(amountDue, totalPaymentHistory, additionalErrors, companyName);
            }

            // Entries for all companies go into one list and are told apart by the companyId on
            // each entry.
            return totals;
        }
    }

}
