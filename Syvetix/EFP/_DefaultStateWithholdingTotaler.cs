/*
 * Produces withholding totals for any "US-XX" jurisdiction, choosing labels, columns and checks by
 * the filing frequency. GetTotals first turns a "Calculated" frequency into one derived from the
 * reporting dates and writes it back onto eFiling. Every company in the loop therefore takes the
 * same branch, and the caller sees the resolved value afterwards. For each company it gathers
 * quarterly and annual employee sums plus the period's payments, then adds totals. In three of the
 * branches it also checks withheld tax against payments, writing any result into additionalErrors.
 */
using System;
using System.Collections.Generic;
using Syvetix.EFP.EFPCommon.EFPWebServiceSpace;

namespace Syvetix.EFP
{
	/// <summary>
	/// This is a catch-all totaler that will be used by any state withholding filing
	/// </summary>
	public class _DefaultStateWithholdingTotaler : IEFPTotaler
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

		/// <summary>
		/// Matches every two-letter state, so state-specific totalers with priority 1 need to be
		/// chosen ahead of this one.
		/// </summary>
		public bool SupportsJurisdiction(string jurisdiction)
		{
			// "US-CA" passes, and so do "US-UT" and a string such as "US-12", since only the
			// prefix and the length are checked.
			return jurisdiction.StartsWith("US-") && jurisdiction.Length == 5;
		}

		public int Priority
		{
			// A fixed priority of 3, compared with 1 for the Utah totaler.
			get { return 3; }
		}

		public List<EFPTotal> GetTotals(IDataProvider dataProvider, FilingInfo eFiling, System.DateTime reportingPeriodStart,
			System.DateTime reportingPeriodEnd, List<EFPTotal> totalsFromCreator, List<EFPError> additionalErrors, SourceWorkspaceType sourceWorkspaceType)
		{
			var totals = new List<EFPTotal>();

			var jurisd = eFiling.Jurisdiction;
			// For "US-TX" this gives "TX"; a jurisdiction shorter than five characters makes
			// Substring throw.
			var state = eFiling.Jurisdiction.Substring(3, 2);

			// Only the "Calculated" placeholder is replaced. Any other preset frequency is kept as
			// it is.
			if (eFiling.DefaultFrequency == "Calculated")
				eFiling.DefaultFrequency = EFPCore.GetFilingFrequencyFromReportingDates(reportingPeriodStart, reportingPeriodEnd);

			foreach (var company in dataProvider.CompaniesForState(state))
			{
				var coID = company.GetString("CompanyID");
				var coName = company.GetString("CompanyName");

				// All five employee sums are fetched for every company whatever the frequency: the
				// annual pair is used only in the Annual branch, and the quarterly ones only
				// outside it.
				int stateCount = dataProvider.CountEmployeesForStateColumn(coID, state, "QuarterlyStateWages", null);
				decimal stateWages = dataProvider.TotalEmployeesForStateColumn(coID, state, "QuarterlyStateWages");
				decimal stateToSend = dataProvider.TotalEmployeesForStateColumn(coID, state, "QuarterlyStateTaxWithheld");

				decimal employeeAnnualWages = dataProvider.TotalEmployeesForStateColumn(coID, state, "AnnualStateWages");
				decimal annualStateTaxWithheld = dataProvider.TotalEmployeesForStateColumn(coID, state, "AnnualStateTaxWithheld");

				// Despite the name, this is all withholding payments in the reporting period,
				// whatever the frequency.
				decimal monthlyPaymentsMade = dataProvider.TotalPaymentHistoryBetweenDates(coID, jurisd, "Withholding", null,
					reportingPeriodStart, reportingPeriodEnd);

				// The employee count is added first for each company, before any
				// frequency-specific totals.
				totals.Add(new EFPTotal("Number Of Employees", stateCount, coID, TotalType.None));

				// The TotalType tags are the same in every branch except Annual. Only Monthly,
				// Annual and the quarterly fallback record payment totals and validate them.
				if (eFiling.DefaultFrequency == "Semi-Monthly")
				{
					totals.Add(new EFPTotal("Semi-Monthly State Wages", stateWages, coID, TotalType.MonthlyTotal));
					totals.Add(new EFPTotal("Semi-Monthly State Tax Withheld", stateToSend, coID, TotalType.QuarterlyTotal));
				}
				else if (eFiling.DefaultFrequency == "Quarter-Monthly")
				{
					totals.Add(new EFPTotal("Quarter-Monthly State Wages", stateWages, coID, TotalType.MonthlyTotal));
					totals.Add(new EFPTotal("Quarter-Monthly State Tax Withheld", stateToSend, coID, TotalType.QuarterlyTotal));
				}
				else if (eFiling.DefaultFrequency == "Monthly")
				{
					totals.Add(new EFPTotal("Monthly State Wages", stateWages, coID, TotalType.MonthlyTotal));
					totals.Add(new EFPTotal("Monthly State Tax Withheld", stateToSend, coID, TotalType.QuarterlyTotal));
					totals.Add(new EFPTotal("Monthly State Payments Made", monthlyPaymentsMade, coID, TotalType.AnnualTotal));

					ValidationHelper.ValidatePaymentsEqualLiabilities(stateToSend, monthlyPaymentsMade, additionalErrors, coName);
				}
				else if (eFiling.DefaultFrequency == "Annual")
				{
					// Annual filings use the annual columns for both wages and tax, and the check
					// compares annual withheld tax with the period's payments.
					totals.Add(new EFPTotal("Annual State Wages", employeeAnnualWages, coID, TotalType.AnnualWagesTotal));
					totals.Add(new EFPTotal("Annual State Tax Withheld", annualStateTaxWithheld, coID, TotalType.AnnualTaxWithheldTotal));
					totals.Add(new EFPTotal("Annual State Payments Made", monthlyPaymentsMade, coID, TotalType.ThirdMonthTotal));

					ValidationHelper.ValidatePaymentsEqualLiabilities(annualStateTaxWithheld, monthlyPaymentsMade, additionalErrors, coName);
				}
				else
				{
					// Reached for "Quarterly" and for any other unmatched value, including a
					// frequency that differs only in letter case.
					totals.Add(new EFPTotal("Quarterly State Wages", stateWages, coID, TotalType.MonthlyTotal));
					totals.Add(new EFPTotal("Quarterly State Tax Withheld", stateToSend, coID, TotalType.QuarterlyTotal));
					totals.Add(new EFPTotal("Quarterly State Payments Made", monthlyPaymentsMade, coID, TotalType.AnnualTotal));

					ValidationHelper.ValidatePaymentsEqualLiabilities(stateToSend, monthlyPaymentsMade, additionalErrors, coName);
				}
			}

			// Each company contributes four totals under Monthly, Annual or the fallback branch,
			// and three under Semi-Monthly or Quarter-Monthly.
			return totals;
		}

		#endregion
	}
}
