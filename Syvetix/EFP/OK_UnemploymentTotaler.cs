/*
 * Builds the Oklahoma unemployment totals, one run of EFPTotal lines for each company the data
 * provider lists for "OK". For each company, GetTotals reads the rate from the company record and
 * fetches the employer, interest, credit, previous underpayment and penalty liabilities by
 * component. It sums them into one total due and emits the lines, each tagged with the company ID.
 * Apart from the sign flip on the credit, every line carries the fetched figure unchanged, and
 * only the total due is derived.
 */
using Syvetix.EFP.EFPCommon;
using System;
using System.Collections.Generic;
namespace Syvetix.EFP
{
	/// <summary>
	/// Oklahoma unemployment totals. Interest, penalty and previous underpayment each carry their
	/// own TotalType here, not Payloadfield.
	/// </summary>
	internal class OK_UnemploymentTotaler : IEFPTotaler
	{
		public bool SupportsSubmissionType(SubmissionType submissionType)
		{
			// Any SubmissionType other than the two named returns false.
			if (submissionType == SubmissionType.FilingAndReporting || submissionType == SubmissionType.FilingAndPayment)
			{
				return true;
			}
			return false;
		}
		public bool SupportsAtlasType(string atlasType)
		{
			// The match is ordinal and case-sensitive, and a null atlas type returns false.
			if (atlasType == "Unemployment")
			{
				return true;
			}
			return false;
		}
		public bool SupportsJurisdiction(string jurisdiction)
		{
			if (jurisdiction == "US-OK")
			{
				return true;
			}
			return false;
		}
		public int Priority => 4;
		public List<EFPTotal> GetTotals(IDataProvider dataProvider, EFPCommon.EFPWebServiceSpace.FilingInfo eFiling, DateTime reportingPeriodStart, DateTime reportingPeriodEnd, List<EFPTotal> totalsFromCreator, List<EFPError> additionalErrors, SourceWorkspaceType sourceWorkspaceType)
		{
			// The "US-OK" form keys the liability and payment lookups, and the "OK" form keys the
			// company and employee lookups.
			string jurisdiction = "US-OK";
			string state = "OK";
			List<EFPTotal> totals = new List<EFPTotal>();
			// An empty company list leaves the loop unrun, so an empty list comes back and no
			// errors are added.
			foreach (Dictionary<string, object> company in dataProvider.CompaniesForState(state))
			{
				// A missing key or a non-string value throws here and ends the whole call, not
				// just this company.
				string companyId = (string)company["CompanyID"];
				string companyName = (string)company["CompanyName"];
				decimal sutaTaxRate = company.GetDecimal("SutaTaxRate");
				decimal employerTax = dataProvider.TotalLiability(companyId, jurisdiction, "Unemployment", "Employer");
				decimal interest = dataProvider.TotalLiability(companyId, jurisdiction, "Unemployment", "Interest");
				// The credit is negated on read and subtracted in the total, so its stored sign
				// decides whether it lowers the amount due.
				decimal credit = -dataProvider.TotalLiability(companyId, jurisdiction, "Unemployment", "Credit");
				// Previous underpayment is added to the total due in full, so a nonzero amount
				// must also show in the payment history for the two figures to match.
				decimal previousUnderpayment = dataProvider.TotalLiability(companyId, jurisdiction, "Unemployment", "Previous Underpayment");
				decimal penalty = dataProvider.TotalLiability(companyId, jurisdiction, "Unemployment", "Penalty");
				// There is no separate net tax due figure. The total due is contributions plus
				// penalty, interest and previous underpayment, less the credit. For example, 900 +
				// 20 + 5 + 15 - 40 = 900.
				decimal totalAmountDue = employerTax + penalty + interest + previousUnderpayment - credit;
				decimal totalPaymentHistory = dataProvider.TotalPaymentHistory(companyId, jurisdiction, "Unemployment");
				// The QuarterlySutaWages column feeds both this employee count line and the wages
				// line below.
				totals.Add(new EFPTotal("Total Employees", dataProvider.CountEmployeesForStateColumn(companyId, state, "QuarterlySutaWages"), companyId, TotalType.TotalEmployees));
				totals.Add(new EFPTotal("Worked On 12th of Month 1", dataProvider.CountEmployeesForStateColumn(companyId, state, "WorkedOn12th1"), companyId, TotalType.WorkedOn12th1));
				totals.Add(new EFPTotal("Worked On 12th of Month 2", dataProvider.CountEmployeesForStateColumn(companyId, state, "WorkedOn12th2"), companyId, TotalType.WorkedOn12th2));
				totals.Add(new EFPTotal("Worked On 12th of Month 3", dataProvider.CountEmployeesForStateColumn(companyId, state, "WorkedOn12th3"), companyId, TotalType.WorkedOn12th3));
				totals.Add(new EFPTotal("Total Wages Paid", dataProvider.TotalEmployeesForStateColumn(companyId, state, "QuarterlySutaWages"), companyId, TotalType.Wages));
				totals.Add(new EFPTotal("Excess Wages", dataProvider.TotalEmployeesForStateColumn(companyId, state, "QuarterlySutaExcessWages"), companyId, TotalType.ExcessWages));
				totals.Add(new EFPTotal("Taxable Wages", dataProvider.TotalEmployeesForStateColumn(companyId, state, "QuarterlyTaxableWages"), companyId, TotalType.TaxableWages));
				totals.Add(new EFPTotal("Contribution Tax Rate", sutaTaxRate, companyId, TotalType.Rate));
				// The employer liability is reported under the contributions label with the
				// TaxLiability type.
				totals.Add(new EFPTotal("Contributions Due", employerTax, companyId, TotalType.TaxLiability));
				// Interest, penalty and previous underpayment get their own TotalType values
				// instead of Payloadfield, which the other unemployment totalers use for them.
				totals.Add(new EFPTotal("Interest", interest, companyId, TotalType.Interest));
				totals.Add(new EFPTotal("Penalty", penalty, companyId, TotalType.Penalty));
				totals.Add(new EFPTotal("Credit", credit, companyId, TotalType.Credit));
				totals.Add(new EFPTotal("Previous Underpayment", previousUnderpayment, companyId, TotalType.PreviousUnderpayments));
				totals.Add(new EFPTotal("Total Amount Due", totalAmountDue, companyId, TotalType.Payloadfield));
				// A mismatch between the total due and the unemployment payments is recorded in
				// additionalErrors under the company name.
				ValidationHelper.ValidatePaymentsEqualLiabilities(totalAmountDue, totalPaymentHistory, additionalErrors, companyName);
			}
			// Totals for every company come back in one list, in company order, each tagged with
			// its company ID.
			return totals;
		}
	}
}
