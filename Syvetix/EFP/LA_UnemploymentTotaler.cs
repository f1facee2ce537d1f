/*
 * Derives Louisiana unemployment filing totals for each company returned under "LA", and validates
 * each company's amount due against its recorded payments. The Supports methods and Priority let a
 * caller select it for regular filings or filings with payment, the "Unemployment" type and
 * "US-LA". GetTotals reads the rate, employer tax, interest, penalty and credit along with the
 * employee columns. It computes the amount due and appends labelled totals per company, with a
 * Credit line only when credit is positive. Errors go to the caller's additionalErrors.
 */
using System;
using System.Collections.Generic;

namespace Syvetix.EFP
{
    internal class LA_UnemploymentTotaler : IEFPTotaler
    {
        /// <summary>
        /// True for RegularFiling and FilingAndPayment only.
        /// </summary>
        public bool SupportsSubmissionType(SubmissionType submissionType)
        {
            return submissionType == SubmissionType.RegularFiling || submissionType == SubmissionType.FilingAndPayment;
        }

        public bool SupportsAtlasType(string atlasType)
        {
            return atlasType == "Unemployment";
        }

        /// <summary>
        /// Matches "US-LA" exactly using ordinal string equality.
        /// </summary>
        public bool SupportsJurisdiction(string jurisdiction)
        {
            return jurisdiction == "US-LA";
        }

        /// <summary>
        /// Constant 4, shared by every totaler in this document.
        /// </summary>
        public int Priority
        {
            get { return 4; }
        }

        /// <summary>
        /// "US-LA" keys the liability and payment queries, and "LA" keys the company and employee
        /// queries. An empty company set returns an empty list.
        /// </summary>
        public List<EFPTotal> GetTotals(IDataProvider dataProvider, Syvetix.EFP.EFPCommon.EFPWebServiceSpace.FilingInfo eFiling, DateTime reportingPeriodStart, DateTime reportingPeriodEnd, List<EFPTotal> totalsFromCreator, List<EFPError> additionalErrors, SourceWorkspaceType sourceWorkspaceType)
        {
            var jurisdiction = "US-LA";
            var state = "LA";

            var totals = new List<EFPTotal>();
            foreach (var company in dataProvider.CompaniesForState(state))
            {
                var companyId = (string)company["CompanyID"];
                var companyName = (string)company["CompanyName"];
                decimal sutaTaxRate = company.GetDecimal("SutaTaxRate");
                decimal employerTax = dataProvider.TotalLiability(companyId, jurisdiction, "Unemployment", "Employer");
                decimal interest = dataProvider.TotalLiability(companyId, jurisdiction, "Unemployment", "Interest");
                decimal penalty = dataProvider.TotalLiability(companyId, jurisdiction, "Unemployment", "Penalty");
                // Negated so that a stored Credit total of -25 becomes a positive credit of 25.
                decimal credit = -dataProvider.TotalLiability(companyId, jurisdiction, "Unemployment", "Credit");
                // This totaler has no previous-underpayment term. Example: employer 700 + penalty
                // 20 + interest 4 - credit 25 = 699.
                decimal totalAmountDue = employerTax + penalty + interest - credit;
                decimal totalPaymentHistory = dataProvider.TotalPaymentHistory(companyId, jurisdiction, "Unemployment");

                totals.Add(new EFPTotal("Total Employees", dataProvider.CountEmployeesForStateColumn(companyId, state, "QuarterlySutaWages"), companyId, TotalType.AVSRate));
                totals.Add(new EFPTotal("Worked On 12th of Month 1", dataProvider.CountEmployeesForStateColumn(companyId, state, "WorkedOn12th1"), companyId, TotalType.EmployeeWorked12Thof_Month1));
                totals.Add(new EFPTotal("Worked On 12th of Month 2", dataProvider.CountEmployeesForStateColumn(companyId, state, "WorkedOn12th2"), companyId, TotalType.EmployeeWorked12Thof_Month2));
                totals.Add(new EFPTotal("Worked On 12th of Month 3", dataProvider.CountEmployeesForStateColumn(companyId, state, "WorkedOn12th3"), companyId, TotalType.EmployeeWorked12Thof_Month3));
                totals.Add(new EFPTotal("Total Wages Paid", dataProvider.TotalEmployeesForStateColumn(companyId, state, "QuarterlySutaWages"), companyId, TotalType.WagesPaid));
                totals.Add(new EFPTotal("Quarterly Excess Wages", dataProvider.TotalEmployeesForStateColumn(companyId, state, "QuarterlySutaExcessWages"), companyId, TotalType.WagesExcess));
                totals.Add(new EFPTotal("Quarterly Taxable Wages", dataProvider.TotalEmployeesForStateColumn(companyId, state, "QuarterlyTaxableWages"), companyId, TotalType.WagesTaxable));
                totals.Add(new EFPTotal("Unemployment Tax Rate", sutaTaxRate, companyId, TotalType.SutaTaxRate));
                totals.Add(new EFPTotal("Quarterly Suta Tax Liability", employerTax, companyId, TotalType.TaxDue));
                // The Credit line is omitted when credit is zero or negative, yet a negative
                // credit still increases the amount due computed above. The Credit line comes
                // before Interest and Penalty here, unlike Kentucky's order.
                if (credit > 0)
                    totals.Add(new EFPTotal("Credit", credit, companyId, TotalType.Credit));
                // Interest and Penalty are both tagged TotalType.Total.
                totals.Add(new EFPTotal("Interest", interest, companyId, TotalType.Total));
                totals.Add(new EFPTotal("Penalty", penalty, companyId, TotalType.Total));
                totals.Add(new EFPTotal("Total Amount Due", totalAmountDue, companyId, TotalType.Total));

                // Runs for each company with its after-credit amount due, and any errors are
                // appended to additionalErrors under companyName.
                ValidationHelper.ValidatePaymentsEqualLiabilities(totalAmountDue, totalPaymentHistory, additionalErrors, companyName);
            }

            return totals;
        }
    }
}
