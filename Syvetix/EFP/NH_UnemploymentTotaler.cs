using System;
using System.Collections.Generic;
using System.Linq;
using Syvetix.EFP.EFPCommon.EFPWebServiceSpace;

namespace Syvetix.EFP
{
    /// <summary>
    /// Totaler for New Hampshire quarterly unemployment filings, covering both Filing and
    /// FilingAndPayment submissions.
    /// </summary>
    class NH_UnemploymentTotaler : IEFPTotaler
    {
        #region IEFPTotaler Members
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

        public bool SupportsJurisdiction(string jurisdiction)
        {
            if (jurisdiction == "US-NH")
            {
                return true;
            }
            return false;
        }

        public int Priority
        {
            get
            {
                return 4;
            }
        }

        /// <summary>
        /// Returns one fixed set of totals per New Hampshire employer. Payment mismatches are
        /// reported through additionalErrors.
        /// </summary>
        public List<EFPTotal> GetTotals(IDataProvider dataProvider, FilingInfo eFiling, DateTime reportingPeriodStart, DateTime reportingPeriodEnd, List<EFPTotal> totalsFromCreator, List<EFPError> additionalErrors, SourceWorkspaceType sourceWorkspaceType)
        {
            string jurisdiction = "US-NH";
            string state = "NH";

            List<EFPTotal> totals = new List<EFPTotal>();

            //(2) Unemployment tax rate: Taxpayer must apply the applicable rate for the reporting quarter.
            //(3) Contribution due: The contribution to be collected must be calculated at the rate of {7b x 1)} + {(7b x 2) x (7b x tax rate)}. For calculation purposes the tax rate must be the rate that the taxpayer is entitled to as determined by the Department for the applicable calendar quarter.

            //(3A) Administrative contribution: The value should reflect {7b x 1)} + {7b x 2)} x administrative contribution rate where the administrative contribution rate is defined by the Department on an annual basis.
            //(3B) Administrative contribution rate: this script ensures that the administrative contribution is backed out of the rate at line 6 (shown at line 3A).

            //(8) Credit: If an overpayment has been reported to the Department, and no credit has been requested, then the amount should appear hatched into the like section.

            //(4) Total tax due: This box should only be used to track the EFP calculated sum of boxes 3,3a and 3b.
            //(5) Penal: The figure should reflect the total amount of penalties that are charged to the employer.
            //(7) Interest: The figure should reflect the total amount of interest that is be charged on delinquent balance or delinquent reports, from the date that the payment was due.
            foreach (Dictionary<string, object> employer in dataProvider.CompaniesForState(state))
            {
                string companyId = (string)employer["CompanyID"];
                string companyName = (string)employer["CompanyName"];

                decimal rateFromCompanyStateData = employer.GetDecimal("SutaTaxRate");
                decimal unemploymentRate = rateFromCompanyStateData;//(6) Unemployment Tax Rate: should reflect the tax rate that the employer was liable for during the reported calendar quarter.

                decimal totalUnemploymentLiability = dataProvider.TotalLiability(companyId, jurisdiction, "Unemployment", "Employer");

                decimal penalty = dataProvider.TotalLiability(companyId, jurisdiction, "Unemployment", "Penalty");

                decimal interest = dataProvider.TotalLiability(companyId, jurisdiction, "Unemployment", "Interest");

                // Negated so that a stored negative credit becomes a positive amount that reduces
                // the total.
                decimal credit = -dataProvider.TotalLiability(companyId, jurisdiction, "Unemployment", "Credit");

                decimal administrativeContributions = dataProvider.TotalLiability(companyId, jurisdiction, "Unemployment", "Administrative Contribution"); //box 3A

                decimal previousUnderpayment = dataProvider.TotalLiability(companyId, jurisdiction, "Unemployment", "Previous Underpayment");

                // The total tax due is the contribution plus the administrative contribution only;
                // penalty, interest and credit are left out.
                decimal totalContributionLiability = totalUnemploymentLiability + administrativeContributions;

                // Example: contribution 500, administrative 20, penalty 10, interest 5, no previous
                // underpayment and a credit of 50 give a total of 485. This total is the figure
                // checked against payments.
                decimal total = totalUnemploymentLiability + penalty + interest + administrativeContributions + previousUnderpayment - credit; //box 9

                decimal totalPayments = dataProvider.TotalPaymentHistory(companyId, jurisdiction, "Unemployment", null);

                decimal administrativeContributionRate = dataProvider.GetEParameterDecimal("AdministrativeContributionRate");//(3B)

                // (This script ensures that the administrative contribution is backed out of the rate at line 6.)
                bool IsAdministrativeContributionRateIncludedInSutaTaxRate = dataProvider.GetEParameterBoolean("IsACRateIncludedInSutaTaxRate");

                // Only the reported rate is reduced; the administrative amount is still read
                // separately from liabilities. Example: 1.7 - 0.2 reports 1.5.
                if (IsAdministrativeContributionRateIncludedInSutaTaxRate)
                    unemploymentRate -= administrativeContributionRate;

                totals.Add(new EFPTotal("Total Employees", dataProvider.CountEmployeesForStateColumn(companyId, state, "QuarterlySutaWages", null), companyId, TotalType.EmployeeCount));
                totals.Add(new EFPTotal("Worked On 12th of Month 1", dataProvider.CountEmployeesForStateColumn(companyId, state, "WorkedOn12th1", null), companyId, TotalType.Box5));
                totals.Add(new EFPTotal("Worked On 12th of Month 2", dataProvider.CountEmployeesForStateColumn(companyId, state, "WorkedOn12th2", null), companyId, TotalType.Box7));
                totals.Add(new EFPTotal("Worked On 12th of Month 3", dataProvider.CountEmployeesForStateColumn(companyId, state, "WorkedOn12th3", null), companyId, TotalType.Box9));
                totals.Add(new EFPTotal("Total Wages Paid", dataProvider.TotalEmployeesForStateColumn(companyId, state, "QuarterlySutaWages"), companyId, TotalType.Box1));
                totals.Add(new EFPTotal("Excess Wages", dataProvider.TotalEmployeesForStateColumn(companyId, state, "QuarterlySutaExcessWages"), companyId, TotalType.Box2));
                totals.Add(new EFPTotal("Taxable Wages", dataProvider.TotalEmployeesForStateColumn(companyId, state, "QuarterlyTaxableWages"), companyId, TotalType.Box3));
                totals.Add(new EFPTotal("Unemployment Tax Rate", unemploymentRate, companyId, TotalType.TaxableRate));//(2)
                totals.Add(new EFPTotal("Contribution Due", totalUnemploymentLiability, companyId, TotalType.Box6A));//(3)
                totals.Add(new EFPTotal("Administrative Contribution Rate", administrativeContributionRate, companyId, TotalType.CustomTotal));//(3B)
                totals.Add(new EFPTotal("Administrative Contribution Due", administrativeContributions, companyId, TotalType.CustomTotal));//(3A)
                totals.Add(new EFPTotal("Total Tax Due", totalContributionLiability, companyId, TotalType.GSEpr_Overpayment));//(4)
                totals.Add(new EFPTotal("Penalty", penalty, companyId, TotalType.LastBox));//(5)
                totals.Add(new EFPTotal("Interest", interest, companyId, TotalType.Box8));//(7)
                totals.Add(new EFPTotal("Total Amount Due", total, companyId, TotalType.CustomTotal));//(9)

                //add payment history validation
                ValidationHelper.ValidatePaymentsEqualLiabilities(total, totalPayments, additionalErrors, companyName);
            }

            return totals;
        }
        #endregion
    }
}
