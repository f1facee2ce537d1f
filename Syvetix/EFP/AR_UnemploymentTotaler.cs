/*
 * Builds the Arkansas unemployment totals, one run of EFPTotal lines for each company the data
 * provider lists for "AR". The three Supports methods each answer one yes-or-no filter on the
 * request. GetTotals then reads each company's rate, fetches its liabilities by component, works
 * out net and total due, and appends the lines, each tagged with the company ID. All companies
 * share one result list, and each company's total due is checked against its unemployment payments
 * through the caller's additionalErrors list.
 */
using Syvetix.EFP.EFPCommon;
using System;
using System.Collections.Generic;
namespace Syvetix.EFP
{
	/// <summary>
	/// Arkansas unemployment totals. They also report out-of-state wages.
	/// </summary>
	internal class AR_UnemploymentTotaler : IEFPTotaler
	{
		public bool SupportsSubmissionType(SubmissionType submissionType)
		{
			// Any other SubmissionType value falls through to false.
			if (submissionType == SubmissionType.FilingAndReporting || submissionType == SubmissionType.FilingAndPayment)
			{
				return true;
			}
			return false;
		}
		public bool SupportsAtlasType(string atlasType)
		{
			// String == is an ordinal, case-sensitive comparison, so "unemployment" or a null
			// value returns false.
			if (atlasType == "Unemployment")
			{
				return true;
			}
			return false;
		}
		public bool SupportsJurisdiction(string jurisdiction)
		{
			// Only the full "US-AR" form matches. The bare "AR" used for the company lookups below
			// does not.
			if (jurisdiction == "US-AR")
			{
				return true;
			}
			return false;
		}
		public int Priority => 4;
		public List<EFPTotal> GetTotals(IDataProvider dataProvider, EFPCommon.EFPWebServiceSpace.FilingInfo eFiling, DateTime reportingPeriodStart, DateTime reportingPeriodEnd, List<EFPTotal> totalsFromCreator, List<EFPError> additionalErrors, SourceWorkspaceType sourceWorkspaceType)
		{
			// Two forms of the code are kept. Liability and payment lookups take "US-AR", while
			// company and employee lookups take "AR".
			string jurisdiction = "US-AR";
			string state = "AR";
			List<EFPTotal> totals = new List<EFPTotal>();
			// With no companies for the state, the loop is skipped and an empty list is returned
			// with no errors added.
			foreach (Dictionary<string, object> company in dataProvider.CompaniesForState(state))
			{
				// The indexer throws when the key is absent, and the cast throws when the value is
				// not a string, which ends the whole call.
				string companyId = (string)company["CompanyID"];
				string companyName = (string)company["CompanyName"];
				decimal sutaTaxRate = company.GetDecimal("SutaTaxRate");
				// Each liability is fetched by component name, so the employer, penalty, interest
				// and credit figures stay separate.
				decimal employerTax = dataProvider.TotalLiability(companyId, jurisdiction, "Unemployment", "Employer");
				decimal penalty = dataProvider.TotalLiability(companyId, jurisdiction, "Unemployment", "Penalty");
				decimal interest = dataProvider.TotalLiability(companyId, jurisdiction, "Unemployment", "Interest");
				// The sign flip makes the credit lower the net and total due figures only when it
				// is stored as a positive liability.
				decimal credit = -dataProvider.TotalLiability(companyId, jurisdiction, "Unemployment", "Credit");
				// Net tax due is the employer tax less the credit. For example, 800 - 30 = 770.
				decimal netTaxDue = employerTax - credit;
				// The total due adds penalty and interest, and it is the figure checked against
				// the unemployment payments.
				decimal totalAmountDue = employerTax + penalty + interest - credit;
				decimal totalPaymentHistory = dataProvider.TotalPaymentHistory(companyId, jurisdiction, "Unemployment");
				totals.Add(new EFPTotal("Total Employees", dataProvider.CountEmployeesForStateColumn(companyId, state, "QuarterlySutaWages"), companyId, TotalType.TotalEmployees));
				totals.Add(new EFPTotal("Worked On 12th of Month 1", dataProvider.CountEmployeesForStateColumn(companyId, state, "WorkedOn12th1"), companyId, TotalType.WorkedOn12th1));
				totals.Add(new EFPTotal("Worked On 12th of Month 2", dataProvider.CountEmployeesForStateColumn(companyId, state, "WorkedOn12th2"), companyId, TotalType.WorkedOn12th2));
				totals.Add(new EFPTotal("Worked On 12th of Month 3", dataProvider.CountEmployeesForStateColumn(companyId, state, "WorkedOn12th3"), companyId, TotalType.WorkedOn12th3));
				totals.Add(new EFPTotal("Total Wages Paid", dataProvider.TotalEmployeesForStateColumn(companyId, state, "QuarterlySutaWages"), companyId, TotalType.Wages));
				totals.Add(new EFPTotal("Excess Wages", dataProvider.TotalEmployeesForStateColumn(companyId, state, "QuarterlySutaExcessWages"), companyId, TotalType.ExcessWages));
				// Out-of-state wages get their own line but do not enter any amount computed in
				// this method.
				totals.Add(new EFPTotal("Out of State Wages", dataProvider.TotalEmployeesForStateColumn(companyId, state, "OutOfStateWages"), companyId, TotalType.OutOfStateWages));
				totals.Add(new EFPTotal("Quarterly Taxable Wages", dataProvider.TotalEmployeesForStateColumn(companyId, state, "QuarterlyTaxableWages"), companyId, TotalType.TaxableWages));
				totals.Add(new EFPTotal("Unemployment Tax Rate", sutaTaxRate, companyId, TotalType.Rate));
				totals.Add(new EFPTotal("Quarterly Suta Tax Liability", employerTax, companyId, TotalType.TaxLiability));
				totals.Add(new EFPTotal("Credit", credit, companyId, TotalType.Credit));
				totals.Add(new EFPTotal("Interest", interest, companyId, TotalType.Payloadfield));
				totals.Add(new EFPTotal("Penalty", penalty, companyId, TotalType.Payloadfield));
				totals.Add(new EFPTotal("Net Tax Due", netTaxDue, companyId, TotalType.Payloadfield));
				totals.Add(new EFPTotal("Total Amount Due", totalAmountDue, companyId, TotalType.Payloadfield));
				// This company's lines are already in the list before the check runs, so a
				// mismatch does not remove them.
				ValidationHelper.ValidatePaymentsEqualLiabilities(totalAmountDue, totalPaymentHistory, additionalErrors, companyName);
			}
			return totals;
		}
	}
}
