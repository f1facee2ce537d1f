/*
 * Builds per-company totals for combined unemployment and withholding filings in any state whose
 * jurisdiction is US- followed by two characters. GetTotals derives the state code from
 * eFiling.Jurisdiction and queries that state's companies. For each company it appends fifteen
 * EFPTotal entries covering employee counts, the SUTA rate, wages, liability and payments, hours
 * and weeks, and state wages, withholding and payments. It then passes the company's state
 * withholding plus unemployment liability, with the summed payments, to the
 * payments-versus-liabilities validation.
 */
using Syvetix.EFP.EFPCommon;
using System;
using System.Collections.Generic;
namespace Syvetix.EFP
{
	public class _DefaultUnemploymentWithholdingTotaler : IEFPTotaler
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
			if (atlasType == "Unemployment-Withholding")
			{
				return true;
			}
			return false;
		}
		public bool SupportsJurisdiction(string jurisdiction)
		{
			// Only the prefix and the length are checked, so any US- code with two more characters
			// passes, including US-NY and US-AL. The length rule also keeps the Substring call in
			// GetTotals within range.
			if (jurisdiction.StartsWith("US-") && jurisdiction.Length == 5)
			{
				return true;
			}
			return false;
		}
		public int Priority => 3;
		public List<EFPTotal> GetTotals(IDataProvider dataProvider, EFPCommon.EFPWebServiceSpace.FilingInfo eFiling, DateTime reportingPeriodStart, DateTime reportingPeriodEnd, List<EFPTotal> totalsFromCreator, List<EFPError> additionalErrors, SourceWorkspaceType sourceWorkspaceType)
		{
			List<EFPTotal> totals = new List<EFPTotal>();
			// For an accepted jurisdiction such as US-TX, this yields TX.
			string state = eFiling.Jurisdiction.Substring(3, 2);
			// An empty company list yields an empty result without any validation call.
			foreach (Dictionary<string, object> company in dataProvider.CompaniesForState(state))
			{
				string companyId = company.GetString("CompanyID");
				string companyName = company.GetString("CompanyName");
				decimal sutaTaxRate = company.GetDecimal("SutaTaxRate");
				decimal quarterlyStateTaxWithheld = dataProvider.TotalEmployeesForStateColumn(companyId, state, "QuarterlyStateTaxWithheld");
				decimal totalPaymentsMadeWithholding = dataProvider.TotalPaymentHistory(companyId, eFiling.Jurisdiction, "Withholding");
				// Unlike the New York totaler, this requests the unemployment liability without a
				// subtype argument, and it gathers no local or re-employment fund amounts.
				decimal totalLiabilityUnemployment = dataProvider.TotalLiability(companyId, eFiling.Jurisdiction, "Unemployment");
				decimal totalPaymentsMadeUnemployment = dataProvider.TotalPaymentHistory(companyId, eFiling.Jurisdiction, "Unemployment");
				totals.Add(new EFPTotal("Total Employees", dataProvider.TotalEmployeesForState(companyId, state), companyId, TotalType.Payloadfield));
				totals.Add(new EFPTotal("Unemployment Tax Rate", sutaTaxRate, companyId, TotalType.Rate));
				totals.Add(new EFPTotal("Quarterly Suta Wages", dataProvider.TotalEmployeesForStateColumn(companyId, state, "QuarterlySutaWages"), companyId, TotalType.Wages));
				totals.Add(new EFPTotal("Quarterly Suta Taxable Wages", dataProvider.TotalEmployeesForStateColumn(companyId, state, "QuarterlyTaxableWages"), companyId, TotalType.TaxableWages));
				totals.Add(new EFPTotal("Quarterly Suta Excess Wages", dataProvider.TotalEmployeesForStateColumn(companyId, state, "QuarterlySutaExcessWages"), companyId, TotalType.ExcessWages));
				totals.Add(new EFPTotal("Quarterly Suta Tax Liability", totalLiabilityUnemployment, companyId, TotalType.TaxLiability));
				totals.Add(new EFPTotal("Quarterly Suta Payments Made", totalPaymentsMadeUnemployment, companyId, TotalType.PaymentMade));
				// The cast truncates toward zero and throws OverflowException beyond the int
				// range.
				totals.Add(new EFPTotal("Hours Worked", (int)dataProvider.TotalEmployeesForStateColumn(companyId, state, "HoursWorked"), companyId, TotalType.HoursWorked));
				totals.Add(new EFPTotal("Weeks Worked", (int)dataProvider.TotalEmployeesForStateColumn(companyId, state, "WeeksWorked"), companyId, TotalType.WeeksWorked));
				totals.Add(new EFPTotal("Worked On 12th 1", dataProvider.CountEmployeesForStateColumn(companyId, state, "WorkedOn12th1"), companyId, TotalType.WorkedOn12th1));
				totals.Add(new EFPTotal("Worked On 12th 2", dataProvider.CountEmployeesForStateColumn(companyId, state, "WorkedOn12th2"), companyId, TotalType.WorkedOn12th2));
				totals.Add(new EFPTotal("Worked On 12th 3", dataProvider.CountEmployeesForStateColumn(companyId, state, "WorkedOn12th3"), companyId, TotalType.WorkedOn12th3));
				totals.Add(new EFPTotal("Quarterly State Wages", dataProvider.TotalEmployeesForStateColumn(companyId, state, "QuarterlyStateWages"), companyId, TotalType.StateWages));
				totals.Add(new EFPTotal("Quarterly State Tax Withheld", quarterlyStateTaxWithheld, companyId, TotalType.StateTaxWithheld));
				totals.Add(new EFPTotal("Quarterly State Payments Made", totalPaymentsMadeWithholding, companyId, TotalType.PaymentMade));
				// Example: state withholding of 800 and unemployment liability of 120 give 920,
				// which is compared with withholding payments of 800 plus unemployment payments of
				// 120.
				ValidationHelper.ValidatePaymentsEqualLiabilities(quarterlyStateTaxWithheld + totalLiabilityUnemployment, totalPaymentsMadeWithholding + totalPaymentsMadeUnemployment, additionalErrors, companyName);
			}
			return totals;
		}
	}
}
