/*
 * Builds Utah withholding totals for each company that the data provider lists for Utah, and
 * checks withheld tax against payments. For every company it sums employee state columns and adds
 * four labelled totals keyed by the company ID. It then hands the quarter's withheld tax and the
 * period's payments to the validator, which writes into the caller's additionalErrors list, not
 * into the returned totals.
 */
using System.Collections.Generic;
using Syvetix.EFP.EFPCommon.EFPWebServiceSpace;

namespace Syvetix.EFP
{
	/// <summary>
	/// Withholding totaler for US-UT.
	/// </summary>
	public class UT_WithholdingTotaler : IEFPTotaler
	{
		#region IEFPTotaler Members

		public bool SupportsSubmissionType(SubmissionType submissionType)
		{
			// Only plain filings and filings with payment are accepted; every other submission
			// type returns false.
			return submissionType == SubmissionType.Filing || submissionType == SubmissionType.FilingAndPayment;
		}

		public bool SupportsAtlasType(string atlasType)
		{
			// String equality here is exact and case-sensitive, so "withholding" would not match.
			return atlasType == "Withholding";
		}

		public bool SupportsJurisdiction(string jurisdiction)
		{
			return jurisdiction == "US-UT";
		}

		public int Priority
		{
			// A fixed priority of 1, the value the default state totaler's comment asks to be
			// chosen ahead of it.
			get { return 1; }
		}

		public List<EFPTotal> GetTotals(IDataProvider dataProvider, FilingInfo eFiling, System.DateTime reportingPeriodStart,
			System.DateTime reportingPeriodEnd, List<EFPTotal> totalsFromCreator, List<EFPError> additionalErrors, SourceWorkspaceType sourceWorkspaceType)
		{
			var totals = new List<EFPTotal>();
			var state = "UT";
			// The prefixed "US-UT" form is used for the payment-history lookup, while the bare
			// "UT" is used for company and employee queries.
			var jurisd = "US-" + state;

			foreach (var company in dataProvider.CompaniesForState(state))
			{
				var coID = company.GetString("CompanyID");
				var coName = company.GetString("CompanyName");

				// get count and total employee quarterly wages
				int empCount = dataProvider.CountEmployeesForStateColumn(coID, state, "QuarterlyStateWages", null);
				decimal empQuarterlyWages = dataProvider.TotalEmployeesForStateColumn(coID, state, "QuarterlyStateWages");
				decimal empFederalTaxWithheld = dataProvider.TotalEmployeesForStateColumn(coID, state, "FederalTaxWithheld");
				decimal empQuarterlyStateTax = dataProvider.TotalEmployeesForStateColumn(coID, state, "QuarterlyStateTaxWithheld");

				// The payments of the reporting period are compared with this quarter's withheld tax.
				decimal payments = dataProvider.TotalPaymentHistoryBetweenDates(coID, jurisd, "Withholding", null, reportingPeriodStart, reportingPeriodEnd);

				totals.Add(new EFPTotal("Number Of Employees", empCount, coID, TotalType.None));
				totals.Add(new EFPTotal("Utah Wages", empQuarterlyWages, coID, TotalType.MonthlyTotal));
				totals.Add(new EFPTotal("Federal Tax Withheld", empFederalTaxWithheld, coID, TotalType.StandardTotalPlusOne));
				totals.Add(new EFPTotal("Utah Tax Withheld", empQuarterlyStateTax, coID, TotalType.QuarterlyTotal));

				// This runs once per company, so a mismatch for several companies can add several
				// entries to additionalErrors.
				ValidationHelper.ValidatePaymentsEqualLiabilities(
					empQuarterlyStateTax, payments, additionalErrors, coName);
			}

			// If no company is listed for Utah, an empty list is returned and no validation runs.
			return totals;
		}

		#endregion
	}
}
