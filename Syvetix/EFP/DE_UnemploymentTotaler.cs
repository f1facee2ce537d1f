/*
 * Builds Delaware unemployment totals for each company the data provider returns for state "DE".
 * It matches submission type None or FilingAndPayment, type "Unemployment" and jurisdiction
 * "US-DE". GetTotals reads the Employer, Penalty, Interest and Credit liabilities for each
 * company, subtracts the negated credit to get the amount due, and reports wages, excess wages,
 * taxable wages, rate and amounts as labeled EFPTotal entries. The amount due, the payment history
 * and the caller's additionalErrors list then go to ValidationHelper.
 */
using System;
using System.Collections.Generic;

namespace Syvetix.EFP
{
    class DE_UnemploymentTotaler : IEFPTotaler
    {
        public bool SupportsSubmissionType(SubmissionType submissionType)
        {

            // Accepts None or FilingAndPayment; all other values return false.
            if (submissionType == SubmissionType.None || submissionType == SubmissionType.FilingAndPayment)
            {
                return true;
            }
            return false;
        }

        public bool SupportsAtlasType(string atlasType)
        {
            // An exact, case-sensitive string comparison.
            if (atlasType == "Unemployment")
            {
                return true;
            }
            return false;
        }

        public bool SupportsJurisdiction(string jurisdiction)
        {
            // Only the exact string "US-DE" matches.
            if (jurisdiction == "US-DE")
            {
                return true;
            }
            return false;
        }

        public int Priority
        {
            // Constant 4, the same value as the CT, DC and HI totalers.
            get { return 4; }
        }

        public List<EFPTotal> GetTotals(IDataProvider dataProvider, EFPCommon.EFPWebServiceSpace.FilingInfo eFiling, DateTime reportingPeriodStart, DateTime reportingPeriodEnd, List<EFPTotal> totalsFromCreator, List<EFPError> additionalErrors, SourceWorkspaceType sourceWorkspaceType)
        {
            // Both codes are fixed here and are not taken from eFiling.
            var jurisdiction = "US-DE";
            var state = "DE";

            var totals = new List<EFPTotal>();
            var companies = dataProvider.CompaniesForState(state);
            foreach (var company in companies)
            {
                // A null field casts to null, and a non-string field throws InvalidCastException.
                var companyId = (string)company["CompanyID"];
                var companyName = (string)company["CompanyName"];
                var sutaTaxRate = company.GetDecimal("SutaTaxRate");
                var employerSutaTax = dataProvider.TotalLiability(companyId, jurisdiction, "Unemployment", "Employer");
                var penaltyAmount = dataProvider.TotalLiability(companyId, jurisdiction, "Unemployment", "Penalty");
                var interestAmount = dataProvider.TotalLiability(companyId, jurisdiction, "Unemployment", "Interest");
                // The negation turns a stored credit of -20 into 20 here.
                var credit = -dataProvider.TotalLiability(companyId, jurisdiction, "Unemployment", "Credit");
                // Tax 300, penalty 0, interest 6 and that credit of 20 give 300 + 0 + 6 - 20 =
                // 286.
                var amountDue = employerSutaTax + penaltyAmount + interestAmount- credit;
                var totalPaymentHistory = dataProvider.TotalPaymentHistory(companyId, jurisdiction, "Unemployment");

                // Employee counts and wage sums take the company id and the two-letter state code,
                // not the jurisdiction.
                totals.Add(new EFPTotal("Total Employees", dataProvider.CountEmployeesForStateColumn(companyId, state, "QuarterlySutaWages"), companyId, TotalType.Count));
                totals.Add(new EFPTotal("Worked On 12th of Month 1", dataProvider.CountEmployeesForStateColumn(companyId, state, "WorkedOn12th1"), companyId, TotalType.Month1Employment));
                totals.Add(new EFPTotal("Worked On 12th of Month 2", dataProvider.CountEmployeesForStateColumn(companyId, state, "WorkedOn12th2"), companyId, TotalType.Month2Employment));
                totals.Add(new EFPTotal("Worked On 12th of Month 3", dataProvider.CountEmployeesForStateColumn(companyId, state, "WorkedOn12th3"), companyId, TotalType.Month3Employment));
                totals.Add(new EFPTotal("Total Wages Paid", dataProvider.TotalEmployeesForStateColumn(companyId, state, "QuarterlySutaWages"), companyId, TotalType.TotalWages));
                // Excess wages come from the QuarterlySutaExcessWages column and are reported next
                // to the separately summed taxable wages; they are not subtracted from them.
                totals.Add(new EFPTotal("Excess Wages", dataProvider.TotalEmployeesForStateColumn(companyId, state, "QuarterlySutaExcessWages"), companyId, TotalType.TotalExcessWages));
                totals.Add(new EFPTotal("Quarterly Taxable Wages", dataProvider.TotalEmployeesForStateColumn(companyId, state, "QuarterlyTaxableWages"), companyId, TotalType.TotalAmountOrTaxableWages));
                totals.Add(new EFPTotal("Unemployment Tax Rate", sutaTaxRate, companyId, TotalType.TaxRateReported));
                totals.Add(new EFPTotal("Quarterly Suta Tax Liability", employerSutaTax, companyId, TotalType.TaxDue));
                // The credit is reported as the positive, negated value under TotalType.Credit.
                totals.Add(new EFPTotal("Credit", credit, companyId, TotalType.Credit));
                totals.Add(new EFPTotal("Interest", interestAmount, companyId, TotalType.DecimalDefaultTotaling));
                totals.Add(new EFPTotal("Penalty", penaltyAmount, companyId, TotalType.DecimalDefaultTotaling));
                totals.Add(new EFPTotal("Total Amount Due", amountDue, companyId, TotalType.DecimalDefaultTotaling));
                // The check receives the credit-reduced amountDue.
                ValidationHelper.ValidatePaymentsEqualLiabilities(amountDue, totalPaymentHistory, additionalErrors, companyName);
            }

            // All companies' entries share this list and are told apart by companyId.
            return totals;
        }
    }
}
