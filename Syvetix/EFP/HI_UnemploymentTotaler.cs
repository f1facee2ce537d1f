/*
 * Builds Hawaii unemployment totals for each company the data provider returns for state "HI". It
 * matches submission type None or FilingAndPayment, type "Unemployment" and jurisdiction "US-HI".
 * GetTotals adds an Employment Training liability and two provider parameters to the usual
 * liability reads. The parameters are a training rate and a flag saying whether that rate is
 * inside the company's SUTA rate; when the flag is set, the rate is reported net of the training
 * rate. It derives a net tax due and a total amount due, reports both with their parts, and passes
 * the total, the payment history and additionalErrors to ValidationHelper.
 */
using System;
using System.Collections.Generic;

namespace Syvetix.EFP
{
    class HI_UnemploymentTotaler : IEFPTotaler
    {
        public bool SupportsSubmissionType(SubmissionType submissionType)
        {

            // Only None and FilingAndPayment return true.
            if (submissionType == SubmissionType.None || submissionType == SubmissionType.FilingAndPayment)
            {
                return true;
            }
            return false;
        }

        public bool SupportsAtlasType(string atlasType)
        {
            // An exact, case-sensitive comparison.
            if (atlasType == "Unemployment")
            {
                return true;
            }
            return false;
        }

        public bool SupportsJurisdiction(string jurisdiction)
        {
            // Only the exact jurisdiction string "US-HI" matches.
            if (jurisdiction == "US-HI")
            {
                return true;
            }
            return false;
        }

        public int Priority
        {
            // Constant 4, shared with the CT, DC and DE totalers.
            get { return 4; }
        }

        public List<EFPTotal> GetTotals(IDataProvider dataProvider, EFPCommon.EFPWebServiceSpace.FilingInfo eFiling, DateTime reportingPeriodStart, DateTime reportingPeriodEnd, List<EFPTotal> totalsFromCreator, List<EFPError> additionalErrors, SourceWorkspaceType sourceWorkspaceType)
        {
            // Both codes are hard-coded rather than taken from eFiling.
            var jurisdiction = "US-HI";
            var state = "HI";

            var totals = new List<EFPTotal>();
            var companies = dataProvider.CompaniesForState(state);
            foreach (var company in companies)
            {
                var companyId = (string)company["CompanyID"];
                var companyName = (string)company["CompanyName"];
                // This rate may be reduced further down before it is reported.
                var sutaTaxRate = company.GetDecimal("SutaTaxRate");
                var employerSutaTax = dataProvider.TotalLiability(companyId, jurisdiction, "Unemployment", "Employer");
                var penaltyAmount = dataProvider.TotalLiability(companyId, jurisdiction, "Unemployment", "Penalty");
                var interestAmount = dataProvider.TotalLiability(companyId, jurisdiction, "Unemployment", "Interest");
                // The negation turns a stored credit of -40 into 40.
                var credit = -dataProvider.TotalLiability(companyId, jurisdiction, "Unemployment", "Credit");
                // The Employment Training liability is added into amountDue but not into
                // netTaxDue.
                var employeeTraningAmount = dataProvider.TotalLiability(companyId, jurisdiction, "Unemployment", "Employment Training");
                // Both parameters are read without a company id and inside the loop, so they are
                // fetched again for every company.
                var employmentAndTrainingRate = dataProvider.GetEParameterDecimal("EmploymentAndTrainingRate");
                var isEmploymentAndTrainingRateIncludedInSutaTaxRate = dataProvider.GetEParameterBoolean("IsEmploymentAndTrainingRateIncludedInSutaTaxRate");
                // With tax 500 and a credit of 40, the net tax due is 460.
                var netTaxDue = employerSutaTax - credit; //suta tax rate liability - credit
                // Adding penalty 10, interest 5 and training 8 to that example gives 500 + 10 + 5
                // + 8 - 40 = 483.
                var amountDue = employerSutaTax + penaltyAmount + interestAmount + employeeTraningAmount - credit;
                var totalPaymentHistory = dataProvider.TotalPaymentHistory(companyId, jurisdiction, "Unemployment");

                // This runs after amountDue and changes only the reported rate. For example, a
                // rate of 2.4 with a training rate of 0.01 is reported as 2.39. When the flag is
                // false, the company rate is reported unchanged.
                if (isEmploymentAndTrainingRateIncludedInSutaTaxRate)
                {
                    sutaTaxRate = sutaTaxRate - employmentAndTrainingRate;
                }
                totals.Add(new EFPTotal("Total Employees", dataProvider.CountEmployeesForStateColumn(companyId, state, "QuarterlySutaWages"), companyId, TotalType.Count));
                totals.Add(new EFPTotal("Worked On 12th of Month 1", dataProvider.CountEmployeesForStateColumn(companyId, state, "WorkedOn12th1"), companyId, TotalType.Month1Employment));
                totals.Add(new EFPTotal("Worked On 12th of Month 2", dataProvider.CountEmployeesForStateColumn(companyId, state, "WorkedOn12th2"), companyId, TotalType.Month2Employment));
                totals.Add(new EFPTotal("Worked On 12th of Month 3", dataProvider.CountEmployeesForStateColumn(companyId, state, "WorkedOn12th3"), companyId, TotalType.Month3Employment));
                totals.Add(new EFPTotal("Total Wages Paid", dataProvider.TotalEmployeesForStateColumn(companyId, state, "QuarterlySutaWages"), companyId, TotalType.TotalWages));
                totals.Add(new EFPTotal("Excess Wages", dataProvider.TotalEmployeesForStateColumn(companyId, state, "QuarterlySutaExcessWages"), companyId, TotalType.TotalExcessWages));
                totals.Add(new EFPTotal("Quarterly Taxable Wages", dataProvider.TotalEmployeesForStateColumn(companyId, state, "QuarterlyTaxableWages"), companyId, TotalType.TotalAmountOrTaxableWages));
                totals.Add(new EFPTotal("Unemployment Tax Rate", sutaTaxRate, companyId, TotalType.TaxRateReported));
                totals.Add(new EFPTotal("Quarterly Suta Tax Liability", employerSutaTax, companyId, TotalType.TaxDue));
                // Two entries share the label "Employment Traning Rate": this one carries the
                // parameter rate, and the next one carries the training liability amount.
                totals.Add(new EFPTotal("Employment Traning Rate", employmentAndTrainingRate, companyId, TotalType.DecimalDefaultTotaling));
                totals.Add(new EFPTotal("Employment Traning Rate", employeeTraningAmount, companyId, TotalType.DecimalDefaultTotaling));
                totals.Add(new EFPTotal("Credit", credit, companyId, TotalType.Credit));
                // The net tax due excludes penalty, interest and training, which appear only in
                // the total below.
                totals.Add(new EFPTotal("Net Tax Due", netTaxDue, companyId, TotalType.DecimalDefaultTotaling));
                totals.Add(new EFPTotal("Interest", interestAmount, companyId, TotalType.DecimalDefaultTotaling));
                totals.Add(new EFPTotal("Penalty", penaltyAmount, companyId, TotalType.DecimalDefaultTotaling));
                totals.Add(new EFPTotal("Total Amount Due", amountDue, companyId, TotalType.DecimalDefaultTotaling));
                // The check receives the full amountDue, which includes the training amount and is
                // reduced by the credit.
                ValidationHelper.ValidatePaymentsEqualLiabilities(amountDue, totalPaymentHistory, additionalErrors, companyName);
            }

            // Each company's entries are kept apart in this list by companyId.
            return totals;
        }


    }
}
