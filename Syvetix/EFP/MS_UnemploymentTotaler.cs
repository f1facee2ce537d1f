/*
 * Produces the Mississippi unemployment return figures for every company the data provider lists
 * under "MS", with one block of labelled totals per company. For each employer it reads the rate
 * from the company record and pulls each liability category and the payment history from the
 * provider. It then derives the contribution and amount-due sums and appends employee counts, wage
 * sums, rates and amounts to one list. The three Supports methods and Priority let a caller decide
 * whether to use this totaler. GetTotals does the work and also passes the caller's error list to
 * the payment check.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Syvetix.EFP.EFPCommon.EFPWebServiceSpace;

namespace Syvetix.EFP
{
    class MS_UnemploymentTotaler : IEFPTotaler
    {
        #region IEFPTotaler Members
        /// <summary>
        /// Returns true only for Filing and FilingAndPayment and rejects any other submission type.
        /// </summary>
        public bool SupportsSubmissionType(SubmissionType submissionType)
        {
            if (submissionType == SubmissionType.Filing || submissionType == SubmissionType.FilingAndPayment)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// String equality here is exact and case-sensitive, so "unemployment" or a null value
        /// returns false.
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
        /// Matches only the full "US-MS" code; the bare "MS" code used for company and employee
        /// queries in GetTotals would not match.
        /// </summary>
        public bool SupportsJurisdiction(string jurisdiction)
        {
            if (jurisdiction == "US-MS")
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Constant 4; nothing in this class varies it.
        /// </summary>
        public int Priority
        {
            get
            {
                return 4;
            }
        }

        /// <summary>
        /// Returns an empty list when the provider yields no MS companies. Two codes are used:
        /// "US-MS" for liability and payment lookups and "MS" for company, employee and wage
        /// queries. Each company's rows are appended in a fixed order, so anything that reads them
        /// by position depends on that order.
        /// </summary>
        public List<EFPTotal> GetTotals(IDataProvider dataProvider, FilingInfo eFiling, DateTime reportingPeriodStart, DateTime reportingPeriodEnd, List<EFPTotal> totalsFromCreator, List<EFPError> additionalErrors, SourceWorkspaceType sourceWorkspaceType)
        {
            string jurisdiction = "US-MS";
            string state = "MS";
            List<EFPTotal> totals = new List<EFPTotal>();

            //(2) Unemployment tax rate: Taxpayer must apply the applicable rate for the reporting quarter.
            //(3) Contribution due: The contribution to be collected must be calculated by multiplying the employee taxable wages in column (3) by the rate in column (2).

            //(5) Total taxes paid
            //(7) Total amount due
            //(8) Late filing penalty
            //(9) The figure should reflect the total amount of interest that is be charged on delinquent balance or delinquent reports, from the date that the payment was due.

            foreach (Dictionary<string, object> employer in dataProvider.CompaniesForState(state))
            {
                // The indexer throws if the key is missing, and the cast throws if the stored
                // value is not a string.
                string companyId = (string)employer["CompanyID"];
                string companyName = (string)employer["CompanyName"];

                decimal rateFromCompanyStateData = employer.GetDecimal("SutaTaxRate");

                decimal totalUnemploymentLiability = dataProvider.TotalLiability(companyId, jurisdiction, "Unemployment", "Employer");//box 3

                decimal penalty = dataProvider.TotalLiability(companyId, jurisdiction, "Unemployment", "Penalty");//box 8

                decimal interest = dataProvider.TotalLiability(companyId, jurisdiction, "Unemployment", "Interest"); //box 9

                // The provider's Credit total is negated, so a credit stored as a negative
                // liability such as -35 becomes 35 here and is subtracted from the amount due
                // below.
                decimal credit = -dataProvider.TotalLiability(companyId, jurisdiction, "Unemployment", "Credit");//box 5a

                decimal processCost = dataProvider.TotalLiability(companyId, jurisdiction, "Unemployment", "Process Cost"); //box 11

                decimal trainingLiability = dataProvider.TotalLiability(companyId, jurisdiction, "Unemployment", "Training Contribution");

                // Box 7 sums every charge except the credit. For example, contribution 400,
                // penalty 10, process cost 0, training 20 and interest 5 give 435.
                decimal totalContributionLiability = totalUnemploymentLiability + penalty + processCost + trainingLiability + interest; //box 7

                // The same sum as box 7 less the credit: with the figures above and a credit of
                // 35, the amount due is 400. This is the figure compared with payments.
                decimal total = totalUnemploymentLiability + penalty + processCost + trainingLiability + interest - credit;  //box 12

                decimal totalPayments = dataProvider.TotalPaymentHistory(companyId, jurisdiction, "Unemployment", null);

                decimal trainingTaxRate = dataProvider.GetEParameterDecimal("TrainingTaxRate");

                // Both parameters are read without a company argument, once per employer inside
                // the loop.
                bool IsTTRateIncludedInSutaTaxRate = dataProvider.GetEParameterBoolean("IsTTRateIncludedInSutaTaxRate");

                // When the flag is set, the training rate is taken out of the reported rate. For
                // example, 2.7 with a training rate of 0.2 gives 2.5. The liability amounts come
                // from the provider and are not changed by this.
                if (IsTTRateIncludedInSutaTaxRate)
                    rateFromCompanyStateData -= trainingTaxRate;

                totals.Add(new EFPTotal("Total Employees", dataProvider.CountEmployeesForStateColumn(companyId, state, "QuarterlySutaWages", null), companyId, TotalType.EmployeeCount));
                totals.Add(new EFPTotal("Worked On 12th of Month 1", dataProvider.CountEmployeesForStateColumn(companyId, state, "WorkedOn12th1", null), companyId, TotalType.Box5));
                totals.Add(new EFPTotal("Worked On 12th of Month 2", dataProvider.CountEmployeesForStateColumn(companyId, state, "WorkedOn12th2", null), companyId, TotalType.Box7));
                totals.Add(new EFPTotal("Worked On 12th of Month 3", dataProvider.CountEmployeesForStateColumn(companyId, state, "WorkedOn12th3", null), companyId, TotalType.Box9));
                totals.Add(new EFPTotal("Total Wages Paid", dataProvider.TotalEmployeesForStateColumn(companyId, state, "QuarterlySutaWages"), companyId, TotalType.Box1));
                totals.Add(new EFPTotal("Excess Wages", dataProvider.TotalEmployeesForStateColumn(companyId, state, "QuarterlySutaExcessWages"), companyId, TotalType.Box2));
                totals.Add(new EFPTotal("Taxable Wages", dataProvider.TotalEmployeesForStateColumn(companyId, state, "QuarterlyTaxableWages"), companyId, TotalType.Box3));
                totals.Add(new EFPTotal("Unemployment Tax Rate", rateFromCompanyStateData, companyId, TotalType.TaxableRate));//(2)
                totals.Add(new EFPTotal("Unemployment Contributions Due", totalUnemploymentLiability, companyId, TotalType.Box6A));//(3) 
                totals.Add(new EFPTotal("Training Tax Rate", trainingTaxRate, companyId, TotalType.CustomTotal));
                totals.Add(new EFPTotal("Training Contributions Due", trainingLiability, companyId, TotalType.CustomTotal));
                totals.Add(new EFPTotal("Total Contributions Due", totalContributionLiability, companyId, TotalType.CustomTotal));//(7)

                // The process cost and credit rows appear only when positive; every other row is
                // always emitted, even at zero.
                if (processCost > 0)
                {
                    totals.Add(new EFPTotal("Process Cost", processCost, companyId, TotalType.Box8));//(11)
                }

                totals.Add(new EFPTotal("Interest", interest, companyId, TotalType.Box8));//(9)
                totals.Add(new EFPTotal("Penalty", penalty, companyId, TotalType.LastBox));//(8)

                // A zero or negative credit adds no row but has already entered the total above.
                if (credit > 0)
                {
                    totals.Add(new EFPTotal("Credit", credit, companyId, TotalType.GSEpr_Overpayment));//(5a)
                }

                totals.Add(new EFPTotal("Total Amount Due", total, companyId, TotalType.CustomTotal));//(12)

                //add payment history validation
                ValidationHelper.ValidatePaymentsEqualLiabilities(total, totalPayments, additionalErrors, companyName);
            }
            // The list holds one run of rows per company, in the order the provider returned the
            // companies.
            return totals;
        }
        #endregion
    }
}
