/*
 * Builds District of Columbia unemployment totals for each company the data provider returns for
 * state "DC". It matches submission type None or FilingAndPayment, type "Unemployment" and
 * jurisdiction "US-DC". GetTotals reads the Employer, Penalty, Interest, Admin Assesment and
 * Credit liabilities for each company and derives a credit-reduced amount due. It adds a fixed
 * sequence of labeled EFPTotal entries, then hands the amount due, the payment history and the
 * caller's additionalErrors list to ValidationHelper.
 */
using System;
using System.Collections.Generic;

namespace Syvetix.EFP
{
    class DC_UnemploymentTotaler : IEFPTotaler
    {
        public bool SupportsSubmissionType(SubmissionType submissionType)
        {

            // Only None and FilingAndPayment are accepted; any other value returns false.
            if (submissionType == SubmissionType.None || submissionType == SubmissionType.FilingAndPayment)
            {
                return true;
            }
            return false;
        }

        public bool SupportsAtlasType(string atlasType)
        {
            // An exact, case-sensitive match on the type string.
            if (atlasType == "Unemployment")
            {
                return true;
            }
            return false;
        }

        public bool SupportsJurisdiction(string jurisdiction)
        {
            // An exact match on the hyphenated form; "DC" alone does not match.
            if (jurisdiction == "US-DC")
            {
                return true;
            }
            return false;
        }

        public int Priority
        {
            // Constant 4, the same as the CT, DE and HI totalers.
            get { return 4; }
        }

        public List<EFPTotal> GetTotals(IDataProvider dataProvider, EFPCommon.EFPWebServiceSpace.FilingInfo eFiling, DateTime reportingPeriodStart, DateTime reportingPeriodEnd, List<EFPTotal> totalsFromCreator, List<EFPError> additionalErrors, SourceWorkspaceType sourceWorkspaceType)
        {
            // Hard-coded rather than taken from eFiling. The jurisdiction form keys liability and
            // payment lookups, and the state code keys company and employee queries.
            var jurisdiction = "US-DC";
            var state = "DC";

            var totals = new List<EFPTotal>();
            var companies = dataProvider.CompaniesForState(state);
            foreach (var company in companies)
            {
                // A null value casts to null, and a non-string value throws InvalidCastException.
                var companyId = (string)company["CompanyID"];
                var companyName = (string)company["CompanyName"];
                var sutaTaxRate = company.GetDecimal("SutaTaxRate");
                var employerSutaTax = dataProvider.TotalLiability(companyId, jurisdiction, "Unemployment", "Employer");
                var penaltyAmount = dataProvider.TotalLiability(companyId, jurisdiction, "Unemployment", "Penalty");
                var interestAmount = dataProvider.TotalLiability(companyId, jurisdiction, "Unemployment", "Interest");
                // The category string "Admin Assesment" is passed exactly as spelled here, and the
                // report label below uses the same spelling.
                var adminAssessment = dataProvider.TotalLiability(companyId, jurisdiction, "Unemployment", "Admin Assesment");
                // The Credit liability is negated on read, so a stored -50 becomes 50 here.
                var credit = -dataProvider.TotalLiability(companyId, jurisdiction, "Unemployment", "Credit");
                // Tax 400, penalty 20, admin 10, interest 5 and a stored credit of -50 give 400 +
                // 20 + 10 + 5 - 50 = 385.
                var amountDue = employerSutaTax + penaltyAmount + adminAssessment + interestAmount - credit;
                var totalPaymentHistory = dataProvider.TotalPaymentHistory(companyId, jurisdiction, "Unemployment");

                totals.Add(new EFPTotal("Total Employees", dataProvider.CountEmployeesForStateColumn(companyId, state, "QuarterlySutaWages"), companyId, TotalType.Count));
                totals.Add(new EFPTotal("Worked On 12th of Month 1", dataProvider.CountEmployeesForStateColumn(companyId, state, "WorkedOn12th1"), companyId, TotalType.Month1Employment));
                totals.Add(new EFPTotal("Worked On 12th of Month 2", dataProvider.CountEmployeesForStateColumn(companyId, state, "WorkedOn12th2"), companyId, TotalType.Month2Employment));
                totals.Add(new EFPTotal("Worked On 12th of Month 3", dataProvider.CountEmployeesForStateColumn(companyId, state, "WorkedOn12th3"), companyId, TotalType.Month3Employment));
                totals.Add(new EFPTotal("Total Wages Paid", dataProvider.TotalEmployeesForStateColumn(companyId, state, "QuarterlySutaWages"), companyId, TotalType.TotalWages));
                totals.Add(new EFPTotal("Quarterly Taxable Wages", dataProvider.TotalEmployeesForStateColumn(companyId, state, "QuarterlyTaxableWages"), companyId, TotalType.TotalAmountOrTaxableWages));
                totals.Add(new EFPTotal("Unemployment Tax Rate", sutaTaxRate, companyId, TotalType.TaxRateReported));
                totals.Add(new EFPTotal("Quarterly Suta Tax Liability", employerSutaTax, companyId, TotalType.TaxDue));
                // The admin assessment is reported as its own entry and is also included in
                // amountDue.
                totals.Add(new EFPTotal("Admin Assesment", adminAssessment, companyId, TotalType.DecimalDefaultTotaling));
                totals.Add(new EFPTotal("Interest", interestAmount, companyId, TotalType.DecimalDefaultTotaling));
                totals.Add(new EFPTotal("Penalty", penaltyAmount, companyId, TotalType.DecimalDefaultTotaling));
                // Reported as the negated value from above, under TotalType.Credit rather than
                // DecimalDefaultTotaling.
                totals.Add(new EFPTotal("Credit", credit, companyId, TotalType.Credit));
                totals.Add(new EFPTotal("Total Amount Due", amountDue, companyId, TotalType.DecimalDefaultTotaling));
                // The credit-reduced amountDue is the value passed to the payment check.
                ValidationHelper.ValidatePaymentsEqualLiabilities(amountDue, totalPaymentHistory, additionalErrors, companyName);

            }

            // Each company contributes its entries to this single list, keyed by companyId.
            return totals;
        }


    }
}
