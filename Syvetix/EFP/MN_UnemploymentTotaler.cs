/*
 * Builds the Minnesota unemployment report figures for each company the data provider lists under
 * MN, as labelled EFPTotal entries tagged with the company ID. The Supports members and Priority
 * let a caller pick this totaler for US-MN filings. For each company, GetTotals reads the
 * company's own tax rate and three EFP parameters shared by all companies. It removes the
 * workforce enhancement rate from the UI rate when a flag says it is included. It then adds seven
 * liability kinds, treating the Credit liability as an amount to subtract. The result is reported
 * and passed, with the payment history, to the shared validation helper, which writes to
 * additionalErrors.
 */
using Syvetix.EFP.EFPCommon.EFPWebServiceSpace;
using System;
using System.Collections.Generic;

namespace Syvetix.EFP
{
	internal class MN_UnemploymentTotaler : IEFPTotaler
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
			return jurisdiction == "US-MN";
		}

		public int Priority
		{
			get { return 1; }
		}

		/// <summary>
		/// Returns a new list with 18 entries per company, in the order CompaniesForState yields
		/// the companies.
		/// </summary>
		public List<EFPTotal> GetTotals(IDataProvider dataProvider, FilingInfo eFiling, DateTime reportingPeriodStart, DateTime reportingPeriodEnd, List<EFPTotal> totalsFromCreator, List<EFPError> additionalErrors, SourceWorkspaceType sourceWorkspaceType)
		{
			string jurisdiction = "US-MN";
			string state = "MN";

			var totals = new List<EFPTotal>();

			foreach (var row in dataProvider.CompaniesForState(state))
			{
				string companyID = (string)row["CompanyID"];
				string companyName = (string)row["CompanyName"];

				decimal unemploymentTaxRate = row.GetDecimal("SutaTaxRate");
				// These rates come from EFP parameters, not from the company row, so they are the
				// same for every MN company.
				decimal workforceEnhancementRate = dataProvider.GetEParameterDecimal("WorkforceEnhancementRate");
				decimal additionalAssessmentRate = dataProvider.GetEParameterDecimal("AdditionalAssessmentRate");
				bool isWFRateIncludedInSutaRate = dataProvider.GetEParameterBoolean("IsWFRateIncludedInSutaRate");
				// A flagged rate has the workforce enhancement share removed. For example, 0.0300
				// with a 0.0010 enhancement rate is reported as 0.0290. The additional assessment
				// rate is never subtracted.
				if (isWFRateIncludedInSutaRate)
				{
					unemploymentTaxRate = unemploymentTaxRate - workforceEnhancementRate;
				}

				decimal employerDue = dataProvider.TotalLiability(companyID, jurisdiction, "Unemployment", "Employer");
				decimal workforceEnhancementDue = dataProvider.TotalLiability(companyID, jurisdiction, "Unemployment", "Workforce Enhancement Fee");
				decimal additionalAssessmentDue = dataProvider.TotalLiability(companyID, jurisdiction, "Unemployment", "Additional Assessment");
				decimal penaltyDue = dataProvider.TotalLiability(companyID, jurisdiction, "Unemployment", "Penalty");
				decimal interestDue = dataProvider.TotalLiability(companyID, jurisdiction, "Unemployment", "Interest");
				decimal amountDueForPriorQuarters = dataProvider.TotalLiability(companyID, jurisdiction, "Unemployment", "Previous Underpayment");
				// Credit is read as a liability and negated, so a credit stored as -50 becomes an
				// available credit of 50, a positive figure.
				decimal availableCreditFromPriorQuarters = -dataProvider.TotalLiability(companyID, jurisdiction, "Unemployment", "Credit");
				// The available credit is subtracted from the sum of the other six liabilities.
				// For example, employer 400 + enhancement 4 + penalty 10 + interest 2 + additional
				// 6 + prior 30 - credit 50 gives 402.
				decimal totalDue = employerDue + workforceEnhancementDue + penaltyDue + interestDue + additionalAssessmentDue + amountDueForPriorQuarters - availableCreditFromPriorQuarters;

				decimal paymentsTotal = dataProvider.TotalPaymentHistory(companyID, jurisdiction, "Unemployment");

				totals.Add(new EFPTotal("Total Employees", dataProvider.CountEmployeesForStateColumn(companyID, state, "QuarterlySutaWages"), companyID, TotalType.StateOnlyEmployees));
				totals.Add(new EFPTotal("Worked On 12th of Month 1", dataProvider.CountEmployeesForStateColumn(companyID, state, "WorkedOn12th1"), companyID, TotalType.WorkedOn12thMonth1));
				totals.Add(new EFPTotal("Worked On 12th of Month 2", dataProvider.CountEmployeesForStateColumn(companyID, state, "WorkedOn12th2"), companyID, TotalType.WorkedOn12thMonth2));
				totals.Add(new EFPTotal("Worked On 12th of Month 3", dataProvider.CountEmployeesForStateColumn(companyID, state, "WorkedOn12th3"), companyID, TotalType.WorkedOn12thMonth3));
				totals.Add(new EFPTotal("Total Gross Wages Paid", dataProvider.TotalEmployeesForStateColumn(companyID, state, "QuarterlySutaWages"), companyID, TotalType.GrossWages));
				// The excess-wages column is the figure reported here as non-taxable wages.
				totals.Add(new EFPTotal("Non-Taxable Wages", dataProvider.TotalEmployeesForStateColumn(companyID, state, "QuarterlySutaExcessWages"), companyID, TotalType.ExcessWages));
				totals.Add(new EFPTotal("Taxable Wages", dataProvider.TotalEmployeesForStateColumn(companyID, state, "QuarterlyTaxableWages"), companyID, TotalType.TaxableWages));
				totals.Add(new EFPTotal("Unemployment Tax Rate", unemploymentTaxRate, companyID, TotalType.TotalContributionTaxRate));
				totals.Add(new EFPTotal("Unemployment Tax Due", employerDue, companyID, TotalType.UtilitCityInfo));
				totals.Add(new EFPTotal("Workforce Enhancement Assessment Rate", workforceEnhancementRate, companyID, TotalType.CustomAmountDue));
				totals.Add(new EFPTotal("Workforce Enhancement Fee Due", workforceEnhancementDue, companyID, TotalType.CustomAmountDue));
				totals.Add(new EFPTotal("Additional Assessment Rate", additionalAssessmentRate, companyID, TotalType.CustomAmountDue));
				totals.Add(new EFPTotal("Additional Assessment Due", additionalAssessmentDue, companyID, TotalType.CustomAmountDue));
				totals.Add(new EFPTotal("Interest", interestDue, companyID, TotalType.LatePaymentInterest));
				totals.Add(new EFPTotal("Penalty", penaltyDue, companyID, TotalType.LateReportPenalty));
				totals.Add(new EFPTotal("Amount Due On Prior Quarters", amountDueForPriorQuarters, companyID, TotalType.BalanceBeforePmt));
				// The credit is reported as the positive value computed above, not as the stored
				// liability.
				totals.Add(new EFPTotal("Available Credit On Account", availableCreditFromPriorQuarters, companyID, TotalType.AvailableCreditOnAccount));
				totals.Add(new EFPTotal("Total Amount Due", totalDue, companyID, TotalType.TotalContributionDue));

				// The payment history is compared with the net amount due, after credit.
				ValidationHelper.ValidatePaymentsEqualLiabilities(totalDue, paymentsTotal, additionalErrors, companyName);
			}

			return totals;
		}

		#endregion
	}
}
