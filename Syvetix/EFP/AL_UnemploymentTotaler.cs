/*
 * Builds the per-company totals for Alabama unemployment filings. The three Supports methods limit
 * it to reporting or payment submissions, the Unemployment type and only the US-AL jurisdiction.
 * For each company the data provider returns for state code AL, GetTotals reads rates and
 * liability amounts and derives the net tax due and the total amount due. It then appends a fixed
 * sequence of nineteen EFPTotal entries tagged with the company ID. Last, it passes the company's
 * total amount due and payment history, together with additionalErrors, to the
 * payments-versus-liabilities validation.
 */
using Syvetix.EFP.EFPCommon;
using System;
using System.Collections.Generic;
namespace Syvetix.EFP
{
	internal class AL_UnemploymentTotaler : IEFPTotaler
	{
		public bool SupportsSubmissionType(SubmissionType submissionType)
		{
			if (submissionType == SubmissionType.FilingAndReporting || submissionType == SubmissionType.FilingAndPayment)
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
			if (jurisdiction == "US-AL")
			{
				return true;
			}
			return false;
		}
		public int Priority => 1;
		public List<EFPTotal> GetTotals(IDataProvider dataProvider, EFPCommon.EFPWebServiceSpace.FilingInfo eFiling, DateTime reportingPeriodStart, DateTime reportingPeriodEnd, List<EFPTotal> totalsFromCreator, List<EFPError> additionalErrors, SourceWorkspaceType sourceWorkspaceType)
		{
			// Liability and payment lookups use this fixed full jurisdiction code, and company and
			// employee queries use the two-letter state code on the next line; neither value comes
			// from eFiling.
			string jurisdiction = "US-AL";
			string state = "AL";
			List<EFPTotal> totals = new List<EFPTotal>();
			// If no company is returned for AL, the loop never runs, an empty list comes back and
			// no validation call is made.
			foreach (Dictionary<string, object> company in dataProvider.CompaniesForState(state))
			{
				// The indexer throws KeyNotFoundException when the key is absent, and the cast
				// throws if the value is not a string.
				string companyId = (string)company["CompanyID"];
				string companyName = (string)company["CompanyName"];
				decimal sutaTaxRate = company.GetDecimal("SutaTaxRate");
				// The employee rate, the assessment rate and the inclusion flag come from provider
				// parameters rather than from the company row, and they are fetched again on every
				// pass of the loop.
				decimal employeeTaxRate = dataProvider.GetEParameterDecimal("EmployeeTaxRate");
				decimal employmentSecurityAssessmentRate = dataProvider.GetEParameterDecimal("EmploymentsecurityAssessmentRate");
				bool isEsaRateIncludedInSutaTaxRate = dataProvider.GetEParameterBoolean("IsESARateIncludedInSutaTaxRate");
				// When the stored SUTA rate already contains the assessment rate, that rate is
				// taken out so the reported employer rate excludes it; for example, 2.70 with an
				// assessment rate of 0.06 becomes 2.64.
				if (isEsaRateIncludedInSutaTaxRate)
				{
					sutaTaxRate -= employmentSecurityAssessmentRate;
				}
				decimal employerTax = dataProvider.TotalLiability(companyId, jurisdiction, "Unemployment", "Employer");
				decimal employeeTax = dataProvider.TotalLiability(companyId, jurisdiction, "Unemployment", "Employee");
				decimal employmentSecurityAssessment = dataProvider.TotalLiability(companyId, jurisdiction, "Unemployment", "Employment Security Assessment");
				decimal penalty = dataProvider.TotalLiability(companyId, jurisdiction, "Unemployment", "Penalty");
				decimal interest = dataProvider.TotalLiability(companyId, jurisdiction, "Unemployment", "Interest");
				// The credit liability is negated, and the sums below subtract this negated value.
				// A stored credit of -50 gives credit 50 and lowers both totals by 50, while a
				// stored +50 raises them by 50.
				decimal credit = -dataProvider.TotalLiability(companyId, jurisdiction, "Unemployment", "Credit");
				decimal previousUnderpayment = dataProvider.TotalLiability(companyId, jurisdiction, "Unemployment", "Previous Underpayment");
				// Net tax due leaves out penalty, interest and previous underpayment, and total
				// amount due adds them. Example: employer 300, employee 0, assessment 20 and
				// credit 50 give a net of 270; with penalty 10, interest 5 and no underpayment,
				// the total is 285.
				decimal netTaxDue = employerTax + employeeTax + employmentSecurityAssessment - credit;
				decimal totalAmountDue = employerTax + employeeTax + employmentSecurityAssessment + penalty + previousUnderpayment + interest - credit;
				decimal totalPaymentHistory = dataProvider.TotalPaymentHistory(companyId, jurisdiction, "Unemployment");
				totals.Add(new EFPTotal("Total Employees", dataProvider.CountEmployeesForStateColumn(companyId, state, "QuarterlySutaWages"), companyId, TotalType.TotalEmployees));
				totals.Add(new EFPTotal("Worked On 12th of Month 1", dataProvider.CountEmployeesForStateColumn(companyId, state, "WorkedOn12th1"), companyId, TotalType.WorkedOn12th1));
				totals.Add(new EFPTotal("Worked On 12th of Month 2", dataProvider.CountEmployeesForStateColumn(companyId, state, "WorkedOn12th2"), companyId, TotalType.WorkedOn12th2));
				totals.Add(new EFPTotal("Worked On 12th of Month 3", dataProvider.CountEmployeesForStateColumn(companyId, state, "WorkedOn12th3"), companyId, TotalType.WorkedOn12th3));
				totals.Add(new EFPTotal("Total Wages Paid", dataProvider.TotalEmployeesForStateColumn(companyId, state, "QuarterlySutaWages"), companyId, TotalType.Wages));
				totals.Add(new EFPTotal("Excess Wages", dataProvider.TotalEmployeesForStateColumn(companyId, state, "QuarterlySutaExcessWages"), companyId, TotalType.ExcessWages));
				totals.Add(new EFPTotal("Net Taxable Wages", dataProvider.TotalEmployeesForStateColumn(companyId, state, "QuarterlyTaxableWages"), companyId, TotalType.TaxableWages));
				totals.Add(new EFPTotal("Employer Tax Rate", sutaTaxRate, companyId, TotalType.Rate));
				totals.Add(new EFPTotal("Employer Tax", employerTax, companyId, TotalType.TaxLiability));
				totals.Add(new EFPTotal("Employee Tax Rate", employeeTaxRate, companyId, TotalType.Payloadfield));
				totals.Add(new EFPTotal("Employee Tax", employeeTax, companyId, TotalType.EmployeeTaxLiability));
				totals.Add(new EFPTotal("Employment Security Assessment Rate", employmentSecurityAssessmentRate, companyId, TotalType.Payloadfield));
				totals.Add(new EFPTotal("Employment Security Assessment", employmentSecurityAssessment, companyId, TotalType.Payloadfield));
				totals.Add(new EFPTotal("Credit", credit, companyId, TotalType.Credit));
				totals.Add(new EFPTotal("Net Tax Due", netTaxDue, companyId, TotalType.Payloadfield));
				totals.Add(new EFPTotal("Previous Underpayment", previousUnderpayment, companyId, TotalType.Payloadfield));
				totals.Add(new EFPTotal("Interest", interest, companyId, TotalType.Payloadfield));
				totals.Add(new EFPTotal("Penalty", penalty, companyId, TotalType.Payloadfield));
				totals.Add(new EFPTotal("Total Amount Due", totalAmountDue, companyId, TotalType.Payloadfield));
				ValidationHelper.ValidatePaymentsEqualLiabilities(totalAmountDue, totalPaymentHistory, additionalErrors, companyName);
			}
			return totals;
		}
	}
}
