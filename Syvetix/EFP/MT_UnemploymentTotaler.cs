/*
 * Produces the Montana unemployment return figures for every company the provider lists under
 * "MT", with one block of rows per company. Each pass reads the company's rate and fetches the
 * employer, penalty, interest, credit and adjustment liabilities plus payment history under
 * "US-MT". From these it derives a balance and an amount due, then appends a fixed set of rows to
 * one list. The rate is reported unchanged, and every row, including a zero credit, is always
 * emitted. The amount due is passed, with payments and the caller's error list, to the shared
 * payment check.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Syvetix.EFP.EFPCommon.EFPWebServiceSpace;

namespace Syvetix.EFP
{
    class MT_UnemploymentTotaler : IEFPTotaler
    {
        #region IEFPTotaler Members
        /// <summary>
        /// Accepts Filing and FilingAndPayment only.
        /// </summary>
        public bool SupportsSubmissionType(SubmissionType submissionType)
        {
            if (submissionType == SubmissionType.Filing || submissionType == SubmissionType.FilingAndPayment)
            {
                return true;
            }
            return false;
        }

        public bool SupportsAtlasType(string atlasType)
        {
            if (atlasType == "Unemployment")
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Exact, case-sensitive match on "US-MT"; other cases or null give false.
        /// </summary>
        public bool SupportsJurisdiction(string jurisdiction)
        {
            if (jurisdiction == "US-MT")
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Constant 4.
        /// </summary>
        public int Priority
        {
            get
            {
                return 4;
            }
        }

        /// <summary>
        /// An empty company list from the provider yields an empty result. Liability and payment
        /// calls use "US-MT", while company, employee and wage calls use "MT".
        /// </summary>
        public List<EFPTotal> GetTotals(IDataProvider dataProvider, FilingInfo eFiling, DateTime reportingPeriodStart, DateTime reportingPeriodEnd, List<EFPTotal> totalsFromCreator, List<EFPError> additionalErrors, SourceWorkspaceType sourceWorkspaceType)
        {
            string jurisdiction = "US-MT";
            string state = "MT";
            List<EFPTotal> totals = new List<EFPTotal>();

            //(2) Unemployment Tax Rate: Taxpayer must apply the applicable rate for the reporting quarter.
            //(3) Contribution Amount: The contribution to be collected must be calculated by multiplying the employee taxable wages in column (3) by the rate in column (2). Please see sample form.

            //(7,8,9) Total of employees in each month
            //(10) Unemployment Amount Due: Contribution Amount      
            foreach (Dictionary<string, object> employer in dataProvider.CompaniesForState(state))
            {
                // These lines throw if either key is missing or its value is not a string.
                string companyId = (string)employer["CompanyID"];
                string companyName = (string)employer["CompanyName"];

                decimal unemploymentRate = employer.GetDecimal("SutaTaxRate"); //(2) 
                decimal totalUnemploymentLiability = dataProvider.TotalLiability(companyId, jurisdiction, "Unemployment", "Employer");
                
                //(6A) Penalty: The figure should reflect the total amount of penalties that are charged to the employer
                decimal penalty = dataProvider.TotalLiability(companyId, jurisdiction, "Unemployment", "Penalty");

                //(6B) Interest: The figure should reflect the total amount of interest that is be charged on delinquent balance or delinquent reports, from the date that the payment was due
                decimal interest = dataProvider.TotalLiability(companyId, jurisdiction, "Unemployment", "Interest");

                // Negating the provider total turns a credit stored as a negative liability, say
                // -30, into a positive 30 that is subtracted below.
                decimal credit = -dataProvider.TotalLiability(companyId, jurisdiction, "Unemployment", "Credit");

                decimal adjustment = dataProvider.TotalLiability(companyId, jurisdiction, "Unemployment", "Adjustment"); //(12)

                // Example: tax 400, penalty 10, interest 5, adjustment -15 and credit 30 give 400
                // - 30 = 370 due, so a negative adjustment lowers the total.
                decimal total = totalUnemploymentLiability + penalty + interest + adjustment - credit; //(13)

                // The same sum without the credit, 400 in that example, reported as Balance Due.
                decimal totalPenaltyLiab = totalUnemploymentLiability + penalty + interest + adjustment; //(11)

                decimal totalPayments = dataProvider.TotalPaymentHistory(companyId, jurisdiction, "Unemployment", null);

                totals.Add(new EFPTotal("Total Employees", dataProvider.CountEmployeesForStateColumn(companyId, state, "QuarterlySutaWages", null), companyId, TotalType.EmployeeCount));
                totals.Add(new EFPTotal("Worked On 12th of Month 1", dataProvider.CountEmployeesForStateColumn(companyId, state, "WorkedOn12th1", null), companyId, TotalType.Box5));
                totals.Add(new EFPTotal("Worked On 12th of Month 2", dataProvider.CountEmployeesForStateColumn(companyId, state, "WorkedOn12th2", null), companyId, TotalType.Box7));
                totals.Add(new EFPTotal("Worked On 12th of Month 3", dataProvider.CountEmployeesForStateColumn(companyId, state, "WorkedOn12th3", null), companyId, TotalType.Box9));
                totals.Add(new EFPTotal("Total Wages Paid", dataProvider.TotalEmployeesForStateColumn(companyId, state, "QuarterlySutaWages"), companyId, TotalType.Box1));
                totals.Add(new EFPTotal("Excess Wages", dataProvider.TotalEmployeesForStateColumn(companyId, state, "QuarterlySutaExcessWages"), companyId, TotalType.Box2));
                totals.Add(new EFPTotal("Taxable Wages", dataProvider.TotalEmployeesForStateColumn(companyId, state, "QuarterlyTaxableWages"), companyId, TotalType.Box3));
                // The company rate is reported as read, with no other rate backed out of it.
                totals.Add(new EFPTotal("Unemployment Tax Rate", unemploymentRate, companyId, TotalType.TaxableRate));//(2)
                totals.Add(new EFPTotal("Total Tax Due", totalUnemploymentLiability, companyId, TotalType.Box6A));//(7)
                // This row and the next both carry the GSEpr_Overpayment type and differ only by
                // label.
                totals.Add(new EFPTotal("Credit", credit, companyId, TotalType.GSEpr_Overpayment));//(8)                
                totals.Add(new EFPTotal("Adjustments to prior Quarters", adjustment, companyId, TotalType.GSEpr_Overpayment));
                totals.Add(new EFPTotal("Balance Due", totalPenaltyLiab, companyId, TotalType.CustomTotal)); //(11)
                totals.Add(new EFPTotal("Penalty", penalty, companyId, TotalType.LastBox));//(6a)
                totals.Add(new EFPTotal("Interest", interest, companyId, TotalType.Box8));//(6b)
                // Total Amount Due is the figure that includes the credit; Balance Due does not.
                totals.Add(new EFPTotal("Total Amount Due", total, companyId, TotalType.CustomTotal));//(13)

                //add payment history validation
                ValidationHelper.ValidatePaymentsEqualLiabilities(total, totalPayments, additionalErrors, companyName);
            }
            // Returns rows for all companies, grouped per company in provider order.
            return totals;
        }
        #endregion
    }
}
