/*
 * Produces Alabama withholding return totals, one set per company that CompaniesForState returns
 * for AL. GetTotals first stores a frequency derived from the reporting dates on eFiling, then
 * reads that value inside the loop to choose between quarterly and monthly line items. For each
 * company it pulls the employee count and liabilities by category, and for quarterly returns only,
 * the payments from the quarter's first two months. It combines these into a total due and appends
 * annual wage and tax figures.
 */
using System.Collections.Generic;
using System;
using Syvetix.EFP.EFPCommon.EFPWebServiceSpace;

namespace Syvetix.EFP
{
	public class AL_WithholdingTotaler : IEFPTotaler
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
			return jurisdiction == "US-AL";
		}

		public int Priority
		{
			get { return 1; }
		}

		public List<EFPTotal> GetTotals(IDataProvider dataProvider, FilingInfo eFiling, DateTime reportingPeriodStart,
			DateTime reportingPeriodEnd, List<EFPTotal> totalsFromCreator, List<EFPError> additionalErrors,
			SourceWorkspaceType sourceWorkspaceType)
		{
			var totals = new List<EFPTotal>();

			// calculate the DefaultFrequency value based on the reporting period start and end dates
			eFiling.DefaultFrequency = EFPCore.GetFilingFrequencyFromReportingDates(reportingPeriodStart, reportingPeriodEnd);

			foreach (var company in dataProvider.CompaniesForState("AL"))
			{
				var companyID = (string)company["CompanyID"];
				var empCount = dataProvider.CountEmployeesForStateColumn(companyID, "AL", "QuarterlyStateWages", null);
				var withheld = dataProvider.TotalLiability(companyID, "US-AL", "Withholding", "State Income Tax");
				var alTotalPayments = 0.0m;
				// The credit liability is negated on read, and that negated amount is later
				// subtracted from the total due.
				var credit = -dataProvider.TotalLiability(companyID, "US-AL", "Withholding", "Credit");
				var penalty = dataProvider.TotalLiability(companyID, "US-AL", "Withholding", "Penalty");
				var interest = dataProvider.TotalLiability(companyID, "US-AL", "Withholding", "Interest");

				totals.Add(new EFPTotal("Number Of Employees", empCount, companyID, TotalType.StandardTotal));

				// This branch depends on DefaultFrequency having been set before the loop. Any
				// value other than Quarterly takes the monthly path and leaves alTotalPayments at
				// zero.
				if (eFiling.DefaultFrequency == "Quarterly")
				{
					totals.Add(new EFPTotal("Alabama Income Tax Withheld This Quarter", withheld, companyID,
						TotalType.StandardTotal));

					// get the last day of the second month of the quarter
					var endOfFirstMonthInQtr = reportingPeriodStart.AddMonths(1);
					// Builds the last calendar day of the month after reportingPeriodStart. For a
					// quarter starting on the first of January, AddMonths(1) lands in February and
					// the day becomes February's last (28 or 29), so the payments cover January
					// and February.
					var lastCalendarDayForMonth = new DateTime(endOfFirstMonthInQtr.Year, endOfFirstMonthInQtr.Month,
						DateTime.DaysInMonth(endOfFirstMonthInQtr.Year, endOfFirstMonthInQtr.Month));
					alTotalPayments = dataProvider.TotalPaymentHistoryBetweenDates(companyID, "US-AL", "Withholding", null,
						reportingPeriodStart, lastCalendarDayForMonth);

					totals.Add(new EFPTotal("Less Alabama Tax Remitted First 2 Months Of Quarter", alTotalPayments,
						companyID, TotalType.StandardTotal));
				}
				else
				{
					totals.Add(new EFPTotal("Alabama Income Tax Withheld This Month", withheld, companyID,
						TotalType.StandardTotal));
				}

				totals.Add(new EFPTotal("Credit for Overpayment of Prior Periods", credit, companyID, TotalType.StandardTotal));
				totals.Add(new EFPTotal("Delinquent Penalty", penalty, companyID, TotalType.StandardTotal));
				totals.Add(new EFPTotal("Interest", interest, companyID, TotalType.StandardTotal));
				// Example: withheld 1000, penalty 10, interest 5, credit 50 and early payments 600
				// give 1000 + 10 + 5 - 50 - 600 = 365. On monthly returns the payment term is
				// zero.
				totals.Add(new EFPTotal("Total Amount Due With This Return", withheld + penalty + interest - credit - alTotalPayments,
					companyID, TotalType.StandardTotal));

				totals.Add(new EFPTotal("Annual State Wages", dataProvider.TotalEmployeesForStateColumn(companyID, "AL", "AnnualStateWages"),
					companyID, TotalType.StandardTotal));
				totals.Add(new EFPTotal("Annual State Tax Withheld", dataProvider.TotalEmployeesForStateColumn(companyID, "AL", "AnnualStateTaxWithheld"),
					companyID, TotalType.StandardTotal));
			}

			return totals;
		}

		#endregion
	}
}
