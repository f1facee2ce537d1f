/*
 * Builds the combined Oregon report figures for each company the data provider lists under OR, as
 * labelled EFPTotal entries keyed by company ID. The report covers unemployment insurance, state
 * income tax withholding, two transit district taxes and the workers benefit fund. The Supports
 * members and Priority select it for Unemployment-Withholding filings in US-OR. For each company,
 * GetTotals gathers rates from the row and from EFP parameters, liabilities and payments for each
 * fund, and the withheld state tax summed from employee data. It reports each fund's liability,
 * its pre-payments and what remains due. The grand totals of all funds are then passed to the
 * shared validation helper, which records issues in additionalErrors.
 */
using System;
using System.Collections.Generic;
using Syvetix.EFP.EFPCommon.EFPWebServiceSpace;

namespace Syvetix.EFP
{
	internal class OR_UnemploymentWithholdingTotaler : IEFPTotaler
	{
		#region IEFPTotaler Members

		public bool SupportsSubmissionType(SubmissionType submissionType)
		{
			return submissionType == SubmissionType.Filing || submissionType == SubmissionType.FilingAndPayment;
		}

		public bool SupportsAtlasType(string atlasType)
		{
			return atlasType == "Unemployment-Withholding";
		}

		public bool SupportsJurisdiction(string jurisdiction)
		{
			return jurisdiction == "US-OR";
		}

		public int Priority
		{
			get { return 1; }
		}

		/// <summary>
		/// Returns a new list with 31 entries per company, in the order CompaniesForState yields
		/// the companies.
		/// </summary>
		public List<EFPTotal> GetTotals(IDataProvider dataProvider, FilingInfo eFiling, DateTime reportingPeriodStart, DateTime reportingPeriodEnd, List<EFPTotal> totalsFromCreator, List<EFPError> additionalErrors, SourceWorkspaceType sourceWorkspaceType)
		{
			string jurisdiction = "US-OR";
			string state = "OR";

			var totals = new List<EFPTotal>();

			foreach (var row in dataProvider.CompaniesForState(state))
			{
				string companyID = (string)row["CompanyID"];
				string companyName = (string)row["CompanyName"];

				decimal unemploymentTaxRate = row.GetDecimal("SutaTaxRate");
				// These three rates are EFP parameters, so every OR company gets the same values;
				// only the UI rate comes from the company row.
				decimal wbfAssessmentRate = dataProvider.GetEParameterDecimal("WBFAssessmentRate");
				decimal triMetTaxRate = dataProvider.GetEParameterDecimal("TriMetTransitTaxRate");
				decimal laneTaxRate = dataProvider.GetEParameterDecimal("LaneTransitTaxRate");

				decimal uiTax = dataProvider.TotalLiability(companyID, jurisdiction, "Unemployment", "Employer");
				decimal unemploymentPenalty = dataProvider.TotalLiability(companyID, jurisdiction, "Unemployment", "Penalty");
				decimal unemploymentInterest = dataProvider.TotalLiability(companyID, jurisdiction, "Unemployment", "Interest");
				decimal wbfTax = dataProvider.TotalLiability(companyID, jurisdiction, "Unemployment", "Workers Benefit Fund");
				decimal triMetTax = dataProvider.TotalLiability(companyID, jurisdiction, "Unemployment", "TriMet Transit District");
				decimal laneTax = dataProvider.TotalLiability(companyID, jurisdiction, "Unemployment", "Lane Transit District");
				// Withholding is the tax summed from employee records, not a liability record, yet
				// it is counted in the combined amount due below.
				decimal stateTax = dataProvider.TotalEmployeesForStateColumn(companyID, state, "QuarterlyStateTaxWithheld");

				// Unemployment payments are read separately for each liability kind so each fund
				// can show its own pre-payments. Withholding payments are read with no kind given.
				decimal unemploymentPayment = dataProvider.TotalPaymentHistory(companyID, jurisdiction, "Unemployment", "Employer");
				decimal triMetPayment = dataProvider.TotalPaymentHistory(companyID, jurisdiction, "Unemployment", "TriMet Transit District");
				decimal lanePayment = dataProvider.TotalPaymentHistory(companyID, jurisdiction, "Unemployment", "Lane Transit District");
				decimal wbfPayment = dataProvider.TotalPaymentHistory(companyID, jurisdiction, "Unemployment", "Workers Benefit Fund");
				decimal ucPenaltyPayment = dataProvider.TotalPaymentHistory(companyID, jurisdiction, "Unemployment", "Penalty");
				decimal ucInterestPayment = dataProvider.TotalPaymentHistory(companyID, jurisdiction, "Unemployment", "Interest");
				decimal wthPayment = dataProvider.TotalPaymentHistory(companyID, jurisdiction, "Withholding");

				// The amount due is all seven charges: UI tax, penalty and interest, state
				// withholding, both transit taxes and the benefit fund.
				decimal unemploymentAmountDue = uiTax + unemploymentPenalty + unemploymentInterest + stateTax + triMetTax + laneTax + wbfTax;
				// The payment total is the seven matching payment amounts, so amount due minus
				// this total is what is left to pay.
				decimal totalPaymentAmount = wbfPayment + lanePayment + triMetPayment + wthPayment + unemploymentPayment + ucPenaltyPayment + ucInterestPayment;

				totals.Add(new EFPTotal("Total Employees", dataProvider.CountEmployeesForStateColumn(companyID, state, "QuarterlySutaWages"), companyID, TotalType.StateOnlyEmployees));
				totals.Add(new EFPTotal("Worked On 12th of Month 1", dataProvider.CountEmployeesForStateColumn(companyID, state, "WorkedOn12th1"), companyID, TotalType.WorkedOn12thMonth1));
				totals.Add(new EFPTotal("Worked On 12th of Month 2", dataProvider.CountEmployeesForStateColumn(companyID, state, "WorkedOn12th2"), companyID, TotalType.WorkedOn12thMonth2));
				totals.Add(new EFPTotal("Worked On 12th of Month 3", dataProvider.CountEmployeesForStateColumn(companyID, state, "WorkedOn12th3"), companyID, TotalType.WorkedOn12thMonth3));
				totals.Add(new EFPTotal("Unemployment Insurance Subject Wages", dataProvider.TotalEmployeesForStateColumn(companyID, state, "QuarterlySutaWages"), companyID, TotalType.GrossWages));
				totals.Add(new EFPTotal("Unemployment Insurance Excess Wages", dataProvider.TotalEmployeesForStateColumn(companyID, state, "QuarterlySutaExcessWages"), companyID, TotalType.ExcessWages));
				totals.Add(new EFPTotal("Unemployment Insurance Taxable Wages", dataProvider.TotalEmployeesForStateColumn(companyID, state, "QuarterlyTaxableWages"), companyID, TotalType.TaxableWages));
				totals.Add(new EFPTotal("Unemployment Insurance Tax Rate", unemploymentTaxRate, companyID, TotalType.TotalContributionTaxRate));
				totals.Add(new EFPTotal("Unemployment Insurance Tax", uiTax, companyID, TotalType.UtilitCityInfo));
				// UI pre-payments include the penalty and interest payments, to match the penalty
				// and interest that are included in the UI total due.
				totals.Add(new EFPTotal("Unemployment Insurance Pre-Payments", unemploymentPayment + ucPenaltyPayment + ucInterestPayment, companyID, TotalType.CustomAmountDue));
				totals.Add(new EFPTotal("Unemployment Insurance Penalty and Interest", unemploymentPenalty + unemploymentInterest, companyID, TotalType.CustomAmountDue));
				// For example, tax 900 + penalty 20 + interest 5 - payments (700 + 20 + 5) gives
				// 200 still due.
				totals.Add(new EFPTotal("Unemployment Insurance Total Tax Due", uiTax + unemploymentPenalty + unemploymentInterest - (unemploymentPayment + ucPenaltyPayment + ucInterestPayment), companyID, TotalType.CustomAmountDue));
				totals.Add(new EFPTotal("State Withholding Subject Wages", dataProvider.TotalEmployeesForStateColumn(companyID, state, "QuarterlyStateWages"), companyID, TotalType.TaxSubjectToWithholding));
				totals.Add(new EFPTotal("State Withholding Tax", stateTax, companyID, TotalType.StateTaxWithheld));
				totals.Add(new EFPTotal("State Withholding Pre-Payments", wthPayment, companyID, TotalType.WitholdingTaxPrePayments));
				// Withholding due is the withheld tax minus withholding payments. For example,
				// 1200 - 1000 gives 200.
				totals.Add(new EFPTotal("State Withholding Total Tax Due", stateTax - wthPayment, companyID, TotalType.CustomAmountDue));
				// Transit wages come from subject wages recorded for that liability kind, not from
				// the employee wage columns.
				totals.Add(new EFPTotal("TriMet Transit District Wages", dataProvider.TotalSubjectWages(companyID, jurisdiction, "Unemployment", "TriMet Transit District"), companyID, TotalType.CustomAmountDue));
				totals.Add(new EFPTotal("TriMet Transit District Tax Rate", triMetTaxRate, companyID, TotalType.CustomAmountDue));
				totals.Add(new EFPTotal("TriMet Transit District Liability", triMetTax, companyID, TotalType.CustomAmountDue));
				totals.Add(new EFPTotal("TriMet Transit District Pre-Payments", triMetPayment, companyID, TotalType.CustomAmountDue));
				totals.Add(new EFPTotal("TriMet Transit District Total Tax Due", triMetTax - triMetPayment, companyID, TotalType.CustomAmountDue));
				totals.Add(new EFPTotal("Lane Transit District Wages", dataProvider.TotalSubjectWages(companyID, jurisdiction, "Unemployment", "Lane Transit District"), companyID, TotalType.CustomAmountDue));
				totals.Add(new EFPTotal("Lane Transit District Tax Rate", laneTaxRate, companyID, TotalType.CustomAmountDue));
				totals.Add(new EFPTotal("Lane Transit District Liability", laneTax, companyID, TotalType.CustomAmountDue));
				totals.Add(new EFPTotal("Lane Transit District Pre-Payments", lanePayment, companyID, TotalType.CustomAmountDue));
				totals.Add(new EFPTotal("Lane Transit District Total Tax Due", laneTax-lanePayment, companyID, TotalType.CustomAmountDue));
				// Hours are truncated to int, so 40.75 becomes 40. A sum beyond int range throws
				// an OverflowException.
				totals.Add(new EFPTotal("Hours Worked", (int)dataProvider.TotalEmployeesForStateColumn(companyID, state, "HoursWorked"), companyID, TotalType.HoursWorked));
				totals.Add(new EFPTotal("Workers Benefit Fund Assessment Tax Rate", wbfAssessmentRate, companyID, TotalType.CustomAmountDue));
				totals.Add(new EFPTotal("Workers Benefit Fund Assessment Liability", wbfTax, companyID, TotalType.CustomAmountDue));
				totals.Add(new EFPTotal("Workers Benefit Fund Pre-Payments", wbfPayment, companyID, TotalType.CustomAmountDue));
				totals.Add(new EFPTotal("Workers Benefit Fund Total Assessment Due", wbfTax - wbfPayment, companyID, TotalType.CustomAmountDue));
				// This is the net balance across all funds. It equals the sum of the five per-fund
				// "due" entries above, because every charge and every payment appears in exactly
				// one of them.
				totals.Add(new EFPTotal("Total Payment Due", unemploymentAmountDue - totalPaymentAmount, companyID, TotalType.CustomAmountDue));

				// The gross amount due and the gross payments are checked, rather than the net
				// balance.
				ValidationHelper.ValidatePaymentsEqualLiabilities(unemploymentAmountDue, totalPaymentAmount, additionalErrors, companyName);
			}

			return totals;
		}
		#endregion
	}
}
