/*
 * Produces the Florida reemployment-tax report figures for every company the data provider lists
 * under FL. The three Supports members and Priority let a caller match this totaler by submission
 * type, filing kind and jurisdiction. GetTotals then walks the companies one at a time, turning
 * employee counts, wage sums, liabilities and the company's tax rate into labelled EFPTotal
 * entries tagged with the company ID. Educational wages are added only when an EFP parameter turns
 * them on. Problems are appended to the caller's additionalErrors list instead of being thrown: a
 * warning when those wages are zero, and whatever the shared payment-versus-liability check
 * reports.
 */
using Syvetix.EFP.EFPCommon.EFPWebServiceSpace;
using System;
using System.Collections.Generic;

namespace Syvetix.EFP
{
	internal class FL_UnemploymentTotaler : IEFPTotaler
	{
		#region IEFPTotaler Members

		/// <summary>
		/// Plain filings and filings with payment are accepted; every other submission type returns
		/// false.
		/// </summary>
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
			return jurisdiction == "US-FL";
		}

		/// <summary>
		/// Returns the constant 1, the same value each totaler in these files returns.
		/// </summary>
		public int Priority
		{
			get { return 1; }
		}

		/// <summary>
		/// Returns a new list that is 13 entries per company, or 14 when educational wages apply,
		/// appended in the order CompaniesForState yields the companies. additionalErrors is added
		/// to in place and is never replaced.
		/// </summary>
		public List<EFPTotal> GetTotals(IDataProvider dataProvider, FilingInfo eFiling, DateTime reportingPeriodStart, DateTime reportingPeriodEnd, List<EFPTotal> totalsFromCreator, List<EFPError> additionalErrors, SourceWorkspaceType sourceWorkspaceType)
		{
			string jurisdiction = "US-FL";
			string state = "FL";

			var totals = new List<EFPTotal>();

			foreach (var row in dataProvider.CompaniesForState(state))
			{
				string companyID = (string)row["CompanyID"];
				string companyName = (string)row["CompanyName"];

				decimal contributionDue = dataProvider.TotalLiability(companyID, jurisdiction, "Unemployment", "Employer");
				decimal penaltyDue = dataProvider.TotalLiability(companyID, jurisdiction, "Unemployment", "Penalty");
				decimal interestDue = dataProvider.TotalLiability(companyID, jurisdiction, "Unemployment", "Interest");
				decimal installmentFee = dataProvider.TotalLiability(companyID, jurisdiction, "Unemployment", "Installment Fee");
				// The amount due is the sum of the four liability kinds. For example, 500
				// contribution + 25 penalty + 5 interest + 10 installment fee gives 540. That
				// figure is reported as Total Amount Due and is also the value compared with
				// payments below.
				decimal totalDue = contributionDue + penaltyDue + interestDue + installmentFee;

				decimal paymentsTotal = dataProvider.TotalPaymentHistory(companyID, jurisdiction, "Unemployment");

				totals.Add(new EFPTotal("Total Employees", dataProvider.CountEmployeesForStateColumn(companyID, state, "QuarterlySutaWages"), companyID, TotalType.StateOnlyEmployees));
				totals.Add(new EFPTotal("Worked On 12th of Month 1", dataProvider.CountEmployeesForStateColumn(companyID, state, "WorkedOn12th1"), companyID, TotalType.WorkedOn12thMonth1));
				totals.Add(new EFPTotal("Worked On 12th of Month 2", dataProvider.CountEmployeesForStateColumn(companyID, state, "WorkedOn12th2"), companyID, TotalType.WorkedOn12thMonth2));
				totals.Add(new EFPTotal("Worked On 12th of Month 3", dataProvider.CountEmployeesForStateColumn(companyID, state, "WorkedOn12th3"), companyID, TotalType.WorkedOn12thMonth3));
				totals.Add(new EFPTotal("Gross Wages Paid", dataProvider.TotalEmployeesForStateColumn(companyID, state, "QuarterlySutaWages"), companyID, TotalType.GrossWages));
				totals.Add(new EFPTotal("Excess Wages Paid", dataProvider.TotalEmployeesForStateColumn(companyID, state, "QuarterlySutaExcessWages"), companyID, TotalType.ExcessWages));
				totals.Add(new EFPTotal("Taxable Wages Paid", dataProvider.TotalEmployeesForStateColumn(companyID, state, "QuarterlyTaxableWages"), companyID, TotalType.TaxableWages));
				// The rate comes from the company's own row, not from an EFP parameter.
				totals.Add(new EFPTotal("Reemployment Tax Rate", row.GetDecimal("SutaTaxRate"), companyID, TotalType.TotalContributionTaxRate));
				totals.Add(new EFPTotal("Reemployment Tax Due", contributionDue, companyID, TotalType.UtilitCityInfo));
				totals.Add(new EFPTotal("Penalty", penaltyDue, companyID, TotalType.LateReportPenalty));
				totals.Add(new EFPTotal("Interest", interestDue, companyID, TotalType.LatePaymentInterest));
				totals.Add(new EFPTotal("Installment Fee", installmentFee, companyID, TotalType.CustomAmountDue));
				totals.Add(new EFPTotal("Total Amount Due", totalDue, companyID, TotalType.CustomAmountDue));

				// Both values are reset for each company. After the scan, isForProfit is true if
				// any parameter named EducationalWagesIndicator parses as true; nothing in the
				// loop sets it back to false.
				bool isForProfit = false;
				decimal educationalWages = 0.00M;
				foreach (var eParam in dataProvider.EParameters)
				{
					// Entries missing either key are skipped before they are indexed, so those
					// entries are never cast.
					if (eParam.ContainsKey("Name") && eParam.ContainsKey("Value"))
					{
						if ((string)eParam["Name"] == "EducationalWagesIndicator")
						{
							bool isForProfitParameterTrue;
							// Boolean.TryParse accepts "true" or "false" in any letter case. A
							// value that fails to parse, or parses as false, leaves the flag and
							// the wage total unchanged.
							if (Boolean.TryParse((string)eParam["Value"], out isForProfitParameterTrue))
							{
								if (isForProfitParameterTrue)
								{
									isForProfit = true;
									educationalWages = dataProvider.TotalEmployeesForStateColumn(companyID, state, "QuarterlyEducationalWages");
								}
							}
						}
					}
				}
				if (isForProfit)
				{
					// A zero or negative educational wage total only raises a warning with code
					// 3025. The total is still added as an entry on the next line.
					if (educationalWages <= 0.00M)
					{
						additionalErrors.Add(new EFPError("You have indicated that your organization is a for-profit company that has employees currently contracting with educational not-for-profit organizations.  Accordingly, it is likely that some of your employees should have educational wages to report.  Currently no employees are being reported with educational wages.",
							EFPErrorType.DataProcessing, EFPErrorSeverity.Warning, companyID, null, companyName, "QuarterlyEducationalWages", null, 3025, null));
					}
					totals.Add(new EFPTotal("Quarterly Educational Wages",educationalWages, companyID, TotalType.CustomAmountDue));
				}


				// The amount due and the payment history go to the shared check, which is given
				// additionalErrors to add to.
				ValidationHelper.ValidatePaymentsEqualLiabilities(totalDue, paymentsTotal, additionalErrors, companyName);
			}

			return totals;
		}

		#endregion
	}
}
