/*
 * Builds the North Dakota unemployment return totals for each company listed under "ND". For every
 * employer it reads the rate and takes the employer contribution, penalty, interest and credit
 * liabilities plus payment history from the provider under "US-ND". It then appends counts, wage
 * sums, the rate and the amounts to one shared list. The amount due uses no adjustment or extra
 * contribution category: it is contribution plus penalty and interest, less the credit. The amount
 * due and payment history go to the payment check together with the caller's error list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Syvetix.EFP.EFPCommon.EFPWebServiceSpace;

namespace Syvetix.EFP
{
    class ND_UnemploymentTotaler : IEFPTotaler
    {
        #region IEFPTotaler Members
        /// <summary>
        /// Filing and FilingAndPayment return true; any other type returns false.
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
        /// Only the exact "US-ND" jurisdiction code matches.
        /// </summary>
        public bool SupportsJurisdiction(string jurisdiction)
        {
            if (jurisdiction == "US-ND")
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
        /// No companies means an empty list; otherwise the loop adds thirteen rows per company.
        /// Company and employee queries use "ND", while liability and payment lookups use "US-ND".
        /// </summary>
        public List<EFPTotal> GetTotals(IDataProvider dataProvider, FilingInfo eFiling, DateTime reportingPeriodStart, DateTime reportingPeriodEnd, List<EFPTotal> totalsFromCreator, List<EFPError> additionalErrors, SourceWorkspaceType sourceWorkspaceType)
        {
            string jurisdiction = "US-ND";
            string state = "ND";
            List<EFPTotal> totals = new List<EFPTotal>();
            foreach (Dictionary<string, object> employer in dataProvider.CompaniesForState(state))
            {
                // Missing keys or non-string values make these lines throw.
                string companyId = (string)employer["CompanyID"];
                string companyName = (string)employer["CompanyName"];
                decimal unemploymentRate = employer.GetDecimal("SutaTaxRate");
                
                //(2) Unemployment tax rate: Taxpayer must apply the applicable rate for the reporting quarter.
                //(3) Contribution due: The contribution to be collected must be calculated by multiplying the employee taxable wages in column (3) by the rate in column (2). Please see sample form.
                decimal totalUnemploymentLiability = dataProvider.TotalLiability(companyId, jurisdiction, "Unemployment", "Employer");
                //(6a) Penalty: The figure should reflect the total amount of penalties that are charged to the employer
                decimal penalty = dataProvider.TotalLiability(companyId, jurisdiction, "Unemployment", "Penalty");

                //(6b) Interest: The figure should reflect the total amount of interest that is be charged on delinquent balance or delinquent reports, from the date that the payment was due
                decimal interest = dataProvider.TotalLiability(companyId, jurisdiction, "Unemployment", "Interest");

                // Negated so that a credit held as a negative liability, e.g. -25, becomes 25 and
                // is subtracted from the total.
                decimal credit = -dataProvider.TotalLiability(companyId, jurisdiction, "Unemployment", "Credit");

                // Example: contribution 300, penalty 0, interest 4 and credit 25 give 279 due.
                decimal total = totalUnemploymentLiability + penalty + interest - credit;

                decimal totalPayments = dataProvider.TotalPaymentHistory(companyId, jurisdiction, "Unemployment", null);

                totals.Add(new EFPTotal("Total Employees", dataProvider.CountEmployeesForStateColumn(companyId, state, "QuarterlySutaWages", null), companyId, TotalType.EmployeeCount));
                totals.Add(new EFPTotal("Worked On 12th of Month 1", dataProvider.CountEmployeesForStateColumn(companyId, state, "WorkedOn12th1", null), companyId, TotalType.Box5));
                totals.Add(new EFPTotal("Worked On 12th of Month 2", dataProvider.CountEmployeesForStateColumn(companyId, state, "WorkedOn12th2", null), companyId, TotalType.Box7));
                totals.Add(new EFPTotal("Worked On 12th of Month 3", dataProvider.CountEmployeesForStateColumn(companyId, state, "WorkedOn12th3", null), companyId, TotalType.Box9));
                totals.Add(new EFPTotal("Total Wages Paid", dataProvider.TotalEmployeesForStateColumn(companyId, state, "QuarterlySutaWages"), companyId, TotalType.Box1));
                totals.Add(new EFPTotal("Excess Wages", dataProvider.TotalEmployeesForStateColumn(companyId, state, "QuarterlySutaExcessWages"), companyId, TotalType.Box2));
                totals.Add(new EFPTotal("Taxable Wages", dataProvider.TotalEmployeesForStateColumn(companyId, state, "QuarterlyTaxableWages"), companyId, TotalType.Box3));
                // The rate goes out exactly as stored on the company record.
                totals.Add(new EFPTotal("Unemployment Tax Rate", unemploymentRate, companyId, TotalType.TaxableRate));//(2)
                totals.Add(new EFPTotal("Contribution Due", totalUnemploymentLiability, companyId, TotalType.Box6A));//(3)
                // The positive credit is always emitted under the Adjustments for Prior Balance
                // label, even when zero.
                totals.Add(new EFPTotal("Adjustments for Prior Balance", credit, companyId, TotalType.GSEpr_Overpayment));//(7)
                totals.Add(new EFPTotal("Penalty", penalty, companyId, TotalType.LastBox));//(6a)
                totals.Add(new EFPTotal("Interest", interest, companyId, TotalType.Box8));//(6b)

                // This amount is both the reported total and the value checked against payments
                // below.
                totals.Add(new EFPTotal("Total Amount Due", total, companyId, TotalType.CustomTotal));//(9)

                //add payment history validation
                ValidationHelper.ValidatePaymentsEqualLiabilities(total, totalPayments, additionalErrors, companyName);
            }
            // Rows are grouped per company in the order the provider yields companies.
            return totals;
        }
        #endregion
    }
}
