/*
 * Builds the Ohio unemployment report figures for each company the data provider lists under OH,
 * as labelled EFPTotal entries keyed by company ID. The Supports members and Priority let a caller
 * select it for US-OH filings. For each company, GetTotals adds up the contribution, penalty and
 * interest liabilities and subtracts a credit that is stored as a liability. It reports weeks
 * worked as a whole number. It then passes the net amount and the payment history to the shared
 * validation helper, which records issues in additionalErrors.
 */
using System;
using System.Collections.Generic;
using Syvetix.EFP.EFPCommon.EFPWebServiceSpace;

namespace Syvetix.EFP
{
	internal class OH_UnemploymentTotaler : IEFPTotaler
	{
		#region IEFPTotaler Members

		public bool SupportsSubmissionType(SubmissionType submissionType)
		{
			return submissionType == SubmissionType.Filing || submissionType == SubmissionType.FilingAndPayment;
		}

		public bool SupportsAtlasType(string atlasType)
		{
			return atlasType == "Unemployment";
		}

		public bool SupportsJurisdiction(string jurisdiction)
		{
			return jurisdiction == "US-OH";
		}

		public int Priority
		{
			get { return 1; }
		}

		/// <summary>
		/// Returns a new list with 10 entries per company, in company order.
		/// </summary>
		public List<EFPTotal> GetTotals(IDataProvider dataProvider, FilingInfo eFiling, DateTime reportingPeriodStart, DateTime reportingPeriodEnd, List<EFPTotal> totalsFromCreator, List<EFPError> additionalErrors, SourceWorkspaceType sourceWorkspaceType)
		{
			string jurisdiction = "US-OH";
			string state = "OH";

			var totals = new List<EFPTotal>();

			foreach (var row in dataProvider.CompaniesForState(state))
			{
				string companyID = (string)row["CompanyID"];
				string companyName = (string)row["CompanyName"];

				decimal contributionDue = dataProvider.TotalLiability(companyID, jurisdiction, "Unemployment", "Employer");
				decimal penaltyDue = dataProvider.TotalLiability(companyID, jurisdiction, "Unemployment", "Penalty");
				decimal interestDue = dataProvider.TotalLiability(companyID, jurisdiction, "Unemployment", "Interest");
				// The stored Credit liability is negated, so -75 becomes a credit of 75.
				decimal creditDue = -dataProvider.TotalLiability(companyID, jurisdiction, "Unemployment", "Credit");
				// Net due subtracts the credit. For example, 600 + 20 + 5 - 75 gives 550.
				decimal totalDue = contributionDue + penaltyDue + interestDue - creditDue;

				decimal paymentsTotal = dataProvider.TotalPaymentHistory(companyID, jurisdiction, "Unemployment");

				totals.Add(new EFPTotal("Total Employees", dataProvider.CountEmployeesForStateColumn(companyID, state, "QuarterlySutaWages"), companyID, TotalType.StateOnlyEmployees));
				// The decimal weeks total is cast to int, which truncates toward zero (for
				// example, 12.9 becomes 12). A total beyond int range throws an OverflowException.
				totals.Add(new EFPTotal("Weeks Worked", (int)dataProvider.TotalEmployeesForStateColumn(companyID, state, "WeeksWorked"), companyID, TotalType.WeeksWorked));
				totals.Add(new EFPTotal("Wages Paid", dataProvider.TotalEmployeesForStateColumn(companyID, state, "QuarterlySutaWages"), companyID, TotalType.GrossWages));
				totals.Add(new EFPTotal("Taxable Wages", dataProvider.TotalEmployeesForStateColumn(companyID, state, "QuarterlyTaxableWages"), companyID, TotalType.TaxableWages));
				totals.Add(new EFPTotal("Contribution Rate", row.GetDecimal("SutaTaxRate"), companyID, TotalType.TotalContributionTaxRate));
				totals.Add(new EFPTotal("Contribution Due", contributionDue, companyID, TotalType.UtilitCityInfo));
				totals.Add(new EFPTotal("Forfeiture Due", penaltyDue, companyID, TotalType.LateReportPenalty));
				totals.Add(new EFPTotal("Interest Due", interestDue, companyID, TotalType.LatePaymentInterest));
				// The credit is reported as the positive figure computed above.
				totals.Add(new EFPTotal("Credits", creditDue, companyID, TotalType.AvailableCreditOnAccount));
				totals.Add(new EFPTotal("Total Amount Due", totalDue, companyID, TotalType.TotalContributionDue));

				ValidationHelper.ValidatePaymentsEqualLiabilities(totalDue, paymentsTotal, additionalErrors, companyName);
			}

			return totals;
		}

		#endregion
	}
}
