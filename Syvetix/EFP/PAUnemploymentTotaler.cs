/*
 * Builds Pennsylvania unemployment totals, including both employee and employer contributions, for
 * each company the data provider returns for the state taken from the filing's jurisdiction. It
 * matches submission type None or FilingAndPayment, type "Unemployment" and jurisdiction "US-PA",
 * with priority 1. GetTotals sums the Employee, Employer, Interest and Penalty liabilities into a
 * total remittance and reports each part. It passes that total, the payment history and the
 * caller's additionalErrors list to ValidationHelper.
 */
using System;
using System.Collections.Generic;

namespace Syvetix.EFP
{
    class PAUnemploymentTotaler : IEFPTotaler
    {
        public bool SupportsSubmissionType(SubmissionType submissionType)
        {

            // None and FilingAndPayment are the only accepted values.
            if (submissionType == SubmissionType.None || submissionType == SubmissionType.FilingAndPayment)
            {
                return true;
            }
            return false;
        }

        public bool SupportsAtlasType(string atlasType)
        {
            // An exact, case-sensitive match on "Unemployment".
            if (atlasType == "Unemployment" )
            {
                return true;
            }
            return false;
        }

        public bool SupportsJurisdiction(string jurisdiction)
        {
            // Only "US-PA" matches, although GetTotals itself works from whatever jurisdiction the
            // filing carries.
            if (jurisdiction == "US-PA")
            {
                return true;
            }
            return false;
        }

        public int Priority
        {
            // Returns 1, unlike the value 4 returned by the CT, DC, DE and HI totalers.
            get { return 1; }
        }

        public List<EFPTotal> GetTotals(IDataProvider dataProvider, EFPCommon.EFPWebServiceSpace.FilingInfo eFiling, DateTime reportingPeriodStart, DateTime reportingPeriodEnd, List<EFPTotal> totalsFromCreator, List<EFPError> additionalErrors, SourceWorkspaceType sourceWorkspaceType)
        {
            // The jurisdiction comes from the filing rather than a constant, and it keys the
            // liability and payment lookups.
            var jurisdiction = eFiling.Jurisdiction;
            // Takes two characters starting at index 3, so "US-PA" gives "PA". A string shorter
            // than five characters makes Substring throw ArgumentOutOfRangeException.
            var state = eFiling.Jurisdiction.Substring(3,2);

            var totals = new List<EFPTotal>();
            var companies = dataProvider.CompaniesForState(state);
            foreach (var company in companies)
            {
                // Reads the fields through GetString instead of a direct cast.
                var companyId = company.GetString("CompanyID");
                var companyName = company.GetString("CompanyName");
                // The employee share is fetched separately and is part of both the contribution
                // total and the remittance.
                var employeeSutaTax = dataProvider.TotalLiability(companyId,jurisdiction,"Unemployment","Employee");
                var employerSutaTax = dataProvider.TotalLiability(companyId, jurisdiction, "Unemployment", "Employer");
                var interestAmount = dataProvider.TotalLiability(companyId, jurisdiction, "Unemployment", "Interest");
                var penltyAmount = dataProvider.TotalLiability(companyId, jurisdiction, "Unemployment", "Penalty");
                // Employer 300, employee 20, penalty 10 and interest 5 give 335.
                var totalDue = employerSutaTax + employeeSutaTax + penltyAmount + interestAmount;
                var totalPaymentHistory = dataProvider.TotalPaymentHistory(companyId, jurisdiction, "Unemployment");

                totals.Add(new EFPTotal("Total Employees", dataProvider.CountEmployeesForStateColumn(companyId, state, "QuarterlySutaWages"), companyId, TotalType.Count));
                totals.Add(new EFPTotal("Worked On 12th of Month 1", dataProvider.CountEmployeesForStateColumn(companyId, state, "WorkedOn12th1"), companyId, TotalType.Month1Employment));
                totals.Add(new EFPTotal("Worked On 12th of Month 2", dataProvider.CountEmployeesForStateColumn(companyId, state, "WorkedOn12th2"), companyId, TotalType.Month2Employment));
                totals.Add(new EFPTotal("Worked On 12th of Month 3", dataProvider.CountEmployeesForStateColumn(companyId, state, "WorkedOn12th3"), companyId, TotalType.Month3Employment));
                totals.Add(new EFPTotal("Gross Wages", dataProvider.TotalEmployeesForStateColumn(companyId, state, "QuarterlySutaWages"), companyId, TotalType.TotalWages));
                totals.Add(new EFPTotal("Employee Contributions", employeeSutaTax, companyId, TotalType.EmployeeContributions));
                totals.Add(new EFPTotal("Taxable Wages For Employer Contributions", dataProvider.TotalEmployeesForStateColumn(companyId, state, "QuarterlyTaxableWages"), companyId, TotalType.TotalAmountOrTaxableWages));
                // The rate is read inline from the company row and goes straight into the entry.
                totals.Add(new EFPTotal("Employer's Tax Rate", company.GetDecimal("SutaTaxRate"), companyId, TotalType.TaxRateReported));
                totals.Add(new EFPTotal("Employer Contributions Due", employerSutaTax, companyId, TotalType.EmployerContributions));
                totals.Add(new EFPTotal("Total Contributions Due", employerSutaTax + employeeSutaTax, companyId, TotalType.DecimalDefaultTotaling));//this is always the total contributions due (which is em+ee) regardless of whose portion we are filing for.
                totals.Add(new EFPTotal("Interest Due", interestAmount, companyId, TotalType.TotalInterest));
                totals.Add(new EFPTotal("Penalty Due", penltyAmount, companyId, TotalType.TotalPenalty));
                // The full remittance is reported under TaxDue, whereas the other totalers put
                // only the employer tax under TaxDue.
                totals.Add(new EFPTotal("Total Remittance Due", totalDue, companyId, TotalType.TaxDue));
                // The check uses the full remittance, including the employee share.
                ValidationHelper.ValidatePaymentsEqualLiabilities(totalDue, totalPaymentHistory, additionalErrors, companyName);
            }

            // Entries for all companies are returned together in this list, keyed by companyId.
            return totals;
        }


    }
}
