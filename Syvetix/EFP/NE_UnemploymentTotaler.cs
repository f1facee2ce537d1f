/*
 * Builds Nebraska unemployment return totals for each company the provider lists under "NE". Per
 * employer it reads the rate and collects the employer, penalty, interest, credit and adjustment
 * liabilities plus payment history under "US-NE". It computes an amount due that adds the
 * adjustment and subtracts the credit, then appends one fixed block of rows to a shared list. That
 * amount and the payment history are handed, with the caller's error list, to the shared payment
 * check.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Syvetix.EFP.EFPCommon.EFPWebServiceSpace;

namespace Syvetix.EFP
{
    class NE_UnemploymentTotaler : IEFPTotaler
    {
        #region IEFPTotaler Members
        /// <summary>
        /// Only Filing and FilingAndPayment are supported.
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
        /// Case-sensitive match against "US-NE" alone.
        /// </summary>
        public bool SupportsJurisdiction(string jurisdiction)
        {
            if (jurisdiction == "US-NE")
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
        /// Returns an empty list when no NE companies exist; otherwise it adds fourteen rows per
        /// company. Company and employee queries use "NE", while liability and payment lookups use
        /// "US-NE".
        /// </summary>
        public List<EFPTotal> GetTotals(IDataProvider dataProvider, FilingInfo eFiling, DateTime reportingPeriodStart, DateTime reportingPeriodEnd, List<EFPTotal> totalsFromCreator, List<EFPError> additionalErrors, SourceWorkspaceType sourceWorkspaceType)
        {
            string jurisdiction = "US-NE";
            string state = "NE";
            List<EFPTotal> totals = new List<EFPTotal>();
            foreach (Dictionary<string, object> employer in dataProvider.CompaniesForState(state))
            {
                // Both lines throw when the key is missing or the value is not a string.
                string companyId = (string)employer["CompanyID"];
                string companyName = (string)employer["CompanyName"];

                decimal unemploymentRate = employer.GetDecimal("SutaTaxRate");
                
                //(2) Unemployment tax rate: Taxpayer must apply the applicable rate for the reporting quarter.
                //(4) Total amount due: this is the sum of the total of boxes 3, 3a, 3b and box 1 self assessment cannot exceed this total
                decimal totalUnemploymentLiability = dataProvider.TotalLiability(companyId, jurisdiction, "Unemployment", "Employer");

                //(3) Contribution due: The contribution to be collected must be calculated at the rate of.
                
                
                //(3a) Penalty: The figure should reflect the total amount of penalties that are charged to the employer
                decimal penalty = dataProvider.TotalLiability(companyId, jurisdiction, "Unemployment", "Penalty");
                //(3b) Interest: The figure should reflect the total amount of interest that is be charged on delinquent balance or delinquent reports, from the date that the payment was due
                decimal interest = dataProvider.TotalLiability(companyId, jurisdiction, "Unemployment", "Interest");

                // The provider total is negated, so a credit stored as -40 becomes 40 here and is
                // subtracted from the total.
                decimal credit = -dataProvider.TotalLiability(companyId, jurisdiction, "Unemployment", "Credit");

                // Used with its sign, so a negative adjustment reduces the amount due.
                decimal adjustment = dataProvider.TotalLiability(companyId, jurisdiction, "Unemployment", "Adjustment"); //(17)


                // Example: contribution 600, penalty 15, interest 5, adjustment -20 and credit 40
                // give 560 due.
                decimal total = totalUnemploymentLiability + penalty + interest + adjustment - credit;

                decimal totalPayments = dataProvider.TotalPaymentHistory(companyId, jurisdiction, "Unemployment", null);


                totals.Add(new EFPTotal("Total Employees", dataProvider.CountEmployeesForStateColumn(companyId, state, "QuarterlySutaWages", null), companyId, TotalType.EmployeeCount));
                totals.Add(new EFPTotal("Worked On 12th of Month 1", dataProvider.CountEmployeesForStateColumn(companyId, state, "WorkedOn12th1", null), companyId, TotalType.Box5));
                totals.Add(new EFPTotal("Worked On 12th of Month 2", dataProvider.CountEmployeesForStateColumn(companyId, state, "WorkedOn12th2", null), companyId, TotalType.Box7));
                totals.Add(new EFPTotal("Worked On 12th of Month 3", dataProvider.CountEmployeesForStateColumn(companyId, state, "WorkedOn12th3", null), companyId, TotalType.Box9));
                totals.Add(new EFPTotal("Total Wages Paid", dataProvider.TotalEmployeesForStateColumn(companyId, state, "QuarterlySutaWages"), companyId, TotalType.Box1));
                totals.Add(new EFPTotal("Excess Wages", dataProvider.TotalEmployeesForStateColumn(companyId, state, "QuarterlySutaExcessWages"), companyId, TotalType.Box2));
                totals.Add(new EFPTotal("Taxable Wages", dataProvider.TotalEmployeesForStateColumn(companyId, state, "QuarterlyTaxableWages"), companyId, TotalType.Box3));

                // The stored rate is reported as is; no part of it is backed out.
                totals.Add(new EFPTotal("Unemployment Tax Rate", unemploymentRate, companyId, TotalType.TaxableRate));//(2)
                totals.Add(new EFPTotal("Contribution Due", totalUnemploymentLiability, companyId, TotalType.Box6A));//(3)


                // The credit row is emitted every time, as a positive figure, even when zero.
                totals.Add(new EFPTotal("Previous Overpayment", credit, companyId, TotalType.GSEpr_Overpayment));//(15)
                totals.Add(new EFPTotal("Adjustment", adjustment, companyId, TotalType.CustomTotal)); //(17)

                totals.Add(new EFPTotal("Penalty", penalty, companyId, TotalType.LastBox));//(3a)
                totals.Add(new EFPTotal("Interest", interest, companyId, TotalType.Box8));//(3b)

                // This is the same value that the payment check below compares with payment
                // history.
                totals.Add(new EFPTotal("Total Amount Due", total, companyId, TotalType.CustomTotal));//(5)

                //add payment history validation
                ValidationHelper.ValidatePaymentsEqualLiabilities(total, totalPayments, additionalErrors, companyName);
            }
            // Rows are grouped per company in provider order.
            return totals;
        }
        #endregion
    }
}
