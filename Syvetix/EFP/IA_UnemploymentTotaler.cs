/*
 * Works out the review totals of an Iowa unemployment filing, one set per Iowa company.
 * EFPCore.GetTotaler can pick it when the submission type is None or FilingAndPayment, the Atlas
 * type is "Unemployment" and the jurisdiction is "US-IA". For each company, it sums that company's
 * liability categories from the data provider into an amount owed and an amount due after credit.
 * It then adds counts, wage totals and money totals to one list, and compares the amount due with
 * the recorded payments.
 */
using System;
using System.Collections.Generic;

namespace Syvetix.EFP
{
    /// <summary>
    /// Builds Iowa quarterly unemployment totals per company; the reserve fund and surcharge are
    /// added into the amount owed alongside tax, penalty and interest.
    /// </summary>
    class IA_UnemploymentTotaler : IEFPTotaler
    {
        /// <summary>
        /// Only None and FilingAndPayment are accepted, so for any other submission type
        /// EFPCore.GetTotaler never offers this totaler.
        /// </summary>
        public bool SupportsSubmissionType(SubmissionType submissionType)
        {

            if (submissionType == SubmissionType.None || submissionType == SubmissionType.FilingAndPayment)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// The match is exact and case-sensitive, so "unemployment" or a value with padding does
        /// not select this totaler.
        /// </summary>
        public bool SupportsAtlasType(string atlasType)
        {
            if (atlasType == "Unemployment")
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Only the full code "US-IA" is accepted here, not the bare "IA" that the state lookups
        /// below use.
        /// </summary>
        public bool SupportsJurisdiction(string jurisdiction)
        {
            if (jurisdiction == "US-IA")
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// EFPCore.GetTotaler takes the lowest Priority among the totalers that accept a filing. A
        /// 4 here beats any accepting totaler with a higher number; a tie is settled by class name
        /// order.
        /// </summary>
        public int Priority
        {
            get { return 4; }
        }

        public List<EFPTotal> GetTotals(IDataProvider dataProvider, EFPCommon.EFPWebServiceSpace.FilingInfo eFiling, DateTime reportingPeriodStart, DateTime reportingPeriodEnd, List<EFPTotal> totalsFromCreator, List<EFPError> additionalErrors, SourceWorkspaceType sourceWorkspaceType)
        {
            // Both forms of the state are needed: liability and payment lookups are keyed by
            // "US-IA", while company and employee lookups are keyed by "IA".
            var jurisdiction = "US-IA";
            var state = "IA";

            var totals = new List<EFPTotal>();
            // If there are no Iowa companies, the loop never runs and an empty list is returned.
            var companies = dataProvider.CompaniesForState(state);
            foreach (var company in companies)
            {
                var companyId = (string)company["CompanyID"];
                var companyName = (string)company["CompanyName"];
                // The rate is reported as the company record holds it; nothing below derives or
                // checks it.
                var sutaTaxRate = company.GetDecimal("SutaTaxRate");
                var employerSutaTax = dataProvider.TotalLiability(companyId, jurisdiction, "Unemployment", "Employer");
                var penaltyAmount = dataProvider.TotalLiability(companyId, jurisdiction, "Unemployment", "Penalty");
                var interestAmount = dataProvider.TotalLiability(companyId, jurisdiction, "Unemployment", "Interest");
                // Credit liability is negated so the credit total reads as a positive number, then
                // subtracted from the amount due; a credit stored as -50 becomes 50 here.
                var credit = -dataProvider.TotalLiability(companyId, jurisdiction, "Unemployment", "Credit");
                var reserve = dataProvider.TotalLiability(companyId, jurisdiction, "Unemployment", "Reserve Fund");
                var surcharge = dataProvider.TotalLiability(companyId, jurisdiction, "Unemployment", "Surcharge");
                var underpayment = dataProvider.TotalLiability(companyId, jurisdiction, "Unemployment", "Previous Underpayment");
                // With tax 300, penalty 10, interest 5, surcharge 20, reserve 15 and no previous
                // underpayment, this gives 350; a credit of 50 then leaves 300 due.
                var totalDue = employerSutaTax + penaltyAmount + interestAmount + surcharge + reserve + underpayment;
                var amountDue = totalDue - credit;
                // This payment total is only used at the end, where it is compared with amountDue.
                var totalPaymentHistory = dataProvider.TotalPaymentHistory(companyId, jurisdiction, "Unemployment");

                // This count is taken over the same column that "Total Wages Paid" sums, so both
                // totals describe the same set of wage data.
                totals.Add(new EFPTotal("Total Employees", dataProvider.CountEmployeesForStateColumn(companyId, state, "QuarterlySutaWages"), companyId, TotalType.Count));
                // Each of the three monthly employment counts reads its own WorkedOn12th column,
                // one for each month of the period.
                totals.Add(new EFPTotal("Worked On 12th of Month 1", dataProvider.CountEmployeesForStateColumn(companyId, state, "WorkedOn12th1"), companyId, TotalType.Month1Employment));
                totals.Add(new EFPTotal("Worked On 12th of Month 2", dataProvider.CountEmployeesForStateColumn(companyId, state, "WorkedOn12th2"), companyId, TotalType.Month2Employment));
                totals.Add(new EFPTotal("Worked On 12th of Month 3", dataProvider.CountEmployeesForStateColumn(companyId, state, "WorkedOn12th3"), companyId, TotalType.Month3Employment));
                totals.Add(new EFPTotal("Total Wages Paid", dataProvider.TotalEmployeesForStateColumn(companyId, state, "QuarterlySutaWages"), companyId, TotalType.TotalWages));
                totals.Add(new EFPTotal("Quarterly Taxable Wages", dataProvider.TotalEmployeesForStateColumn(companyId,state,"QuarterlyTaxableWages"),companyId,TotalType.TotalAmountOrTaxableWages));
                totals.Add(new EFPTotal("Excess Wages", dataProvider.TotalEmployeesForStateColumn(companyId, state, "QuarterlySutaExcessWages"), companyId, TotalType.TotalExcessWages));
                // The reserve fund is reported with the credit total type even though it is added
                // into the owed amount rather than subtracted.
                totals.Add(new EFPTotal("Reserve Fund", reserve, companyId, TotalType.Credit));
                totals.Add(new EFPTotal("Surcharge", surcharge, companyId, TotalType.DecimalDefaultTotaling));
                totals.Add(new EFPTotal("Interest", interestAmount, companyId, TotalType.DecimalDefaultTotaling));
                totals.Add(new EFPTotal("Penalty", penaltyAmount, companyId, TotalType.DecimalDefaultTotaling));
                // "Total Owed" is the figure before the credit and "Total Amount Due" is the
                // figure after it; with the example above, these are 350 and 300.
                totals.Add(new EFPTotal("Total Owed", totalDue, companyId, TotalType.DecimalDefaultTotaling));
                totals.Add(new EFPTotal("Credit", credit, companyId, TotalType.Credit));
                totals.Add(new EFPTotal("Unemployment Tax Rate", sutaTaxRate, companyId, TotalType.TaxRateReported));
                totals.Add(new EFPTotal("Quarterly Suta Tax Liability", employerSutaTax, companyId, TotalType.TaxDue));
                totals.Add(new EFPTotal("Total Amount Due", amountDue, companyId, TotalType.DecimalDefaultTotaling));
                // Any difference between the computed amount due and recorded payments is added to
                // additionalErrors under the company name, not thrown.
                ValidationHelper.ValidatePaymentsEqualLiabilities(amountDue, totalPaymentHistory, additionalErrors, companyName);
            }

            // The list holds 16 totals per company, in this fixed order, with companies in the
            // order that CompaniesForState returns them.
            return totals;
        }
    }
}
