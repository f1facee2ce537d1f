/*
 * Produces Missouri withholding totals for each company registered for MO and checks each
 * company's payments against its liabilities. It reads tax due, a compensation deduction, a prior
 * credit, payments in the reporting period, penalty and interest, then derives a balance and a
 * total due. An expected-payment figure and the actual payments are passed to ValidationHelper
 * along with additionalErrors and the company name. It does not set a frequency on eFiling.
 */
using System.Collections.Generic;
using Syvetix.EFP.EFPCommon.EFPWebServiceSpace;

namespace Syvetix.EFP
{
	public class MO_WithholdingTotaler : IEFPTotaler
	{
		#region IEFPTotaler Members

		public bool SupportsSubmissionType(SubmissionType submissionType)
		{
			return submissionType == SubmissionType.Filing || submissionType == SubmissionType.FilingAndPayment;
		}

		public bool SupportsAtlasType(string atlasType)
		{
			return atlasType == "Withholding";
		}

		public bool SupportsJurisdiction(string jurisdiction)
		{
			return jurisdiction == "US-MO";
		}

		public int Priority
		{
			get { return 1; }
		}

		public List<EFPTotal> GetTotals(IDataProvider dataProvider, FilingInfo eFiling, System.DateTime reportingPeriodStart,
			System.DateTime reportingPeriodEnd, List<EFPTotal> totalsFromCreator, List<EFPError> additionalErrors, SourceWorkspaceType sourceWorkspaceType)
		{
			var totals = new List<EFPTotal>();
			var state = "MO";
			var jurisd = "US-" + state;

			foreach (var company in dataProvider.CompaniesForState(state))
			{
				var coID = company.GetString("CompanyID");
				var coName = company.GetString("CompanyName");

				int stateCount = dataProvider.CountEmployeesForStateColumn(coID, state, "QuarterlyStateWages", null);
				decimal stateTaxDue = dataProvider.TotalLiability(coID, jurisd, "Withholding", "State Income Tax");
				decimal unpaidCompDeduction = -dataProvider.TotalLiability(coID, "US-MO", "Withholding", "Timely Compensation Deduction");
				decimal priorCredit = -dataProvider.TotalLiability(coID, jurisd, "Withholding", "Credit");
				decimal historyPayments = dataProvider.TotalPaymentHistoryBetweenDates(coID, jurisd, "Withholding", null, reportingPeriodStart, reportingPeriodEnd);
				// Example: tax due 1000, compensation deduction 20, prior credit 30 and payments
				// 900 give a balance of 50. Penalty 5 and interest 5 then make totalDue 60.
				decimal totalAmountDue = stateTaxDue - unpaidCompDeduction - priorCredit - historyPayments;

				decimal penalty = dataProvider.TotalLiability(coID, jurisd, "Withholding", "Penalty");
				decimal intrest = dataProvider.TotalLiability(coID, jurisd, "Withholding", "Interest");
				decimal totalDue = totalAmountDue + penalty + intrest;

				// This equals totalDue plus historyPayments, i.e. what payments would have to
				// total for nothing to remain due. With the numbers above it is 960, against 900
				// actually paid.
				decimal earlyTaxPayments = stateTaxDue - unpaidCompDeduction - priorCredit + penalty + intrest;

				totals.Add(new EFPTotal("Total Employees", stateCount, coID, TotalType.None));
				totals.Add(new EFPTotal("Withholding This Period", stateTaxDue, coID, TotalType.QuarterlyTotal));
				totals.Add(new EFPTotal("Compensation Deduction", unpaidCompDeduction, coID, TotalType.StandardTotal));
				totals.Add(new EFPTotal("Previous Overpayment Credit", priorCredit, coID, TotalType.MonthlyTotalPlusOne));
				totals.Add(new EFPTotal("Previous Payments Made", historyPayments, coID, TotalType.AnnualTotal));
				totals.Add(new EFPTotal("Balance Due", totalAmountDue, coID, TotalType.StandardTotal));
				totals.Add(new EFPTotal("Penalty", penalty, coID, TotalType.MonthlyTotalMinusOne));
				totals.Add(new EFPTotal("Interest", intrest, coID, TotalType.MonthlyTotalMinusTwo));
				totals.Add(new EFPTotal("Total Amount Due", totalDue, coID, TotalType.CalendarTotal));

				ValidationHelper.ValidatePaymentsEqualLiabilities(earlyTaxPayments, historyPayments, additionalErrors, coName);
			}

			return totals;
		}

		#endregion
	}
}
