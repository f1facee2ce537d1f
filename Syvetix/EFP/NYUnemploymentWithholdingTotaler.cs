/*
 * Builds the per-company totals for New York combined unemployment and withholding filings. The
 * Supports methods restrict it to reporting or payment submissions, the Unemployment-Withholding
 * type and the US-NY jurisdiction. GetTotals takes the state code from eFiling.Jurisdiction. For
 * each company of that state, it appends eighteen EFPTotal entries covering employee counts, SUTA
 * wages and liability, hours and weeks, state, New York City and Yonkers withholding, and the
 * re-employment service fund. Each company's combined liabilities and combined payments then go,
 * with additionalErrors, to the payments-versus-liabilities validation.
 */
using Syvetix.EFP.EFPCommon;
using System;
using System.Collections.Generic;
namespace Syvetix.EFP
{
	public class NYUnemploymentWithholdingTotaler : IEFPTotaler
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
			if (jurisdiction == "US-NY")
			{
				return true;
			}
			return false;
		}
		/// <summary>
		/// The default totaler in this namespace accepts the same atlas type and also any
		/// five-character US- code, including US-NY. It reports the same priority, so this value
		/// alone does not tell the two apart.
		/// </summary>
		public int Priority => 3;
		public List<EFPTotal> GetTotals(IDataProvider dataProvider, EFPCommon.EFPWebServiceSpace.FilingInfo eFiling, DateTime reportingPeriodStart, DateTime reportingPeriodEnd, List<EFPTotal> totalsFromCreator, List<EFPError> additionalErrors, SourceWorkspaceType sourceWorkspaceType)
		{
			List<EFPTotal> totals = new List<EFPTotal>();
			// Characters 3 and 4 of the jurisdiction give the state code, so US-NY yields NY; a
			// jurisdiction shorter than five characters makes Substring throw
			// ArgumentOutOfRangeException.
			string state = eFiling.Jurisdiction.Substring(3, 2);
			foreach (Dictionary<string, object> company in dataProvider.CompaniesForState(state))
			{
				string companyId = company.GetString("CompanyID");
				string companyName = company.GetString("CompanyName");
				decimal sutaTaxRate = company.GetDecimal("SutaTaxRate");
				decimal quarterlyStateTaxWithheld = dataProvider.TotalEmployeesForStateColumn(companyId, state, "QuarterlyStateTaxWithheld");
				decimal totalPaymentsMadeWithholding = dataProvider.TotalPaymentHistory(companyId, eFiling.Jurisdiction, "Withholding");
				// Only the Employer part of the unemployment liability is taken here; the
				// re-employment service fund portion is fetched separately below and added into
				// the validation sum.
				decimal totalLiabilityUnemployment = dataProvider.TotalLiability(companyId, eFiling.Jurisdiction, "Unemployment", "Employer");
				decimal totalPaymentsMadeUnemployment = dataProvider.TotalPaymentHistory(companyId, eFiling.Jurisdiction, "Unemployment");
				decimal newYorkCityTaxWithheld = dataProvider.TotalLiability(companyId, eFiling.Jurisdiction, "Withholding", "New York City");
				decimal yonkersTaxWithheld = dataProvider.TotalLiability(companyId, eFiling.Jurisdiction, "Withholding", "Yonkers");
				decimal reemploymentServiceFundLiability = dataProvider.TotalLiability(companyId, eFiling.Jurisdiction, "Unemployment", "Re-employment Service Fund");
				totals.Add(new EFPTotal("Total Employees", dataProvider.TotalEmployeesForState(companyId, state), companyId, TotalType.Payloadfield));
				totals.Add(new EFPTotal("Unemployment Tax Rate", sutaTaxRate, companyId, TotalType.Rate));
				totals.Add(new EFPTotal("Quarterly Suta Wages", dataProvider.TotalEmployeesForStateColumn(companyId, state, "QuarterlySutaWages"), companyId, TotalType.Wages));
				totals.Add(new EFPTotal("Quarterly Suta Taxable Wages", dataProvider.TotalEmployeesForStateColumn(companyId, state, "QuarterlyTaxableWages"), companyId, TotalType.TaxableWages));
				totals.Add(new EFPTotal("Quarterly Suta Excess Wages", dataProvider.TotalEmployeesForStateColumn(companyId, state, "QuarterlySutaExcessWages"), companyId, TotalType.ExcessWages));
				totals.Add(new EFPTotal("Quarterly Suta Tax Liability", totalLiabilityUnemployment, companyId, TotalType.TaxLiability));
				totals.Add(new EFPTotal("Quarterly Suta Payments Made", totalPaymentsMadeUnemployment, companyId, TotalType.PaymentMade));
				// The explicit cast truncates decimal hours toward zero, so 37.5 becomes 37, and
				// it throws OverflowException if the sum is outside the int range.
				totals.Add(new EFPTotal("Hours Worked", (int)dataProvider.TotalEmployeesForStateColumn(companyId, state, "HoursWorked"), companyId, TotalType.HoursWorked));
				totals.Add(new EFPTotal("Weeks Worked", (int)dataProvider.TotalEmployeesForStateColumn(companyId, state, "WeeksWorked"), companyId, TotalType.WeeksWorked));
				totals.Add(new EFPTotal("Worked On 12th 1", dataProvider.CountEmployeesForStateColumn(companyId, state, "WorkedOn12th1"), companyId, TotalType.WorkedOn12th1));
				totals.Add(new EFPTotal("Worked On 12th 2", dataProvider.CountEmployeesForStateColumn(companyId, state, "WorkedOn12th2"), companyId, TotalType.WorkedOn12th2));
				totals.Add(new EFPTotal("Worked On 12th 3", dataProvider.CountEmployeesForStateColumn(companyId, state, "WorkedOn12th3"), companyId, TotalType.WorkedOn12th3));
				totals.Add(new EFPTotal("Quarterly State Wages", dataProvider.TotalEmployeesForStateColumn(companyId, state, "QuarterlyStateWages"), companyId, TotalType.StateWages));
				totals.Add(new EFPTotal("Quarterly State Tax Withheld", quarterlyStateTaxWithheld, companyId, TotalType.StateTaxWithheld));
				totals.Add(new EFPTotal("Quarterly State Payments Made", totalPaymentsMadeWithholding, companyId, TotalType.PaymentMade));
				totals.Add(new EFPTotal("Quarterly NY City Tax Withheld", newYorkCityTaxWithheld, companyId, TotalType.Payloadfield));
				totals.Add(new EFPTotal("Quarterly Yonkers Tax Withheld", yonkersTaxWithheld, companyId, TotalType.Payloadfield));
				totals.Add(new EFPTotal("Quarterly Reemployment Service Fund Liability", reemploymentServiceFundLiability, companyId, TotalType.Payloadfield));
				// Liabilities are state withholding plus the New York City, Yonkers, SUTA employer
				// and re-employment fund amounts; payments are withholding plus unemployment
				// payments. Example: liabilities of 1000 + 200 + 0 + 300 + 15 = 1515 are checked
				// against payments of 1000 + 515.
				ValidationHelper.ValidatePaymentsEqualLiabilities(quarterlyStateTaxWithheld + newYorkCityTaxWithheld + yonkersTaxWithheld + totalLiabilityUnemployment + reemploymentServiceFundLiability, totalPaymentsMadeWithholding + totalPaymentsMadeUnemployment, additionalErrors, companyName);
			}
			return totals;
		}
	}
}
