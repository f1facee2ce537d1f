/*
 * Builds the Michigan unemployment report figures for each company the data provider lists under
 * MI, as labelled EFPTotal entries keyed by company ID. The Supports members and Priority let a
 * caller select it for filings in US-MI. For each company, GetTotals reads the company's own tax
 * rate and two EFP parameters shared by all companies. It strips the obligation assessment rate
 * out of the UI rate when a flag says the two are combined, then adds up three liability kinds.
 * The payment history is checked against that sum through the shared validation helper, which
 * records problems in additionalErrors.
 */
using Syvetix.EFP.EFPCommon.EFPWebServiceSpace;
using System;
using System.Collections.Generic;

namespace Syvetix.EFP
{
	internal class MI_UnemploymentTotaler : IEFPTotaler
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
			return jurisdiction == "US-MI";
		}

		public int Priority
		{
			get { return 1; }
		}

		/// <summary>
		/// Returns a new list with 14 entries per company, in the order CompaniesForState yields
		/// the companies.
		/// </summary>
		public List<EFPTotal> GetTotals(IDataProvider dataProvider, FilingInfo eFiling, DateTime reportingPeriodStart, DateTime reportingPeriodEnd, List<EFPTotal> totalsFromCreator, List<EFPError> additionalErrors, SourceWorkspaceType sourceWorkspaceType)
		{
			string jurisdiction = "US-MI";
			string state = "MI";

			var totals = new List<EFPTotal>();

			foreach (var row in dataProvider.CompaniesForState(state))
			{
				string companyID = (string)row["CompanyID"];
				string companyName = (string)row["CompanyName"];

				decimal unemploymentTaxRate = row.GetDecimal("SutaTaxRate");
				// These parameters are read again for each company, but they do not depend on the
				// company, so every MI company gets the same obligation rate.
				decimal obligationRate = dataProvider.GetEParameterDecimal("ObligationAssessmentRate");
				bool isOARateIncludedInUIRate = dataProvider.GetEParameterBoolean("IsObligationRateIncludedInSutaTaxRate");
				// When the stored rate already includes the obligation assessment, that share is
				// subtracted so the two rates are reported separately. For example, 0.032 stored
				// with 0.005 obligation gives a UI rate of 0.027. When the flag is false, the
				// stored rate is used unchanged.
				if (isOARateIncludedInUIRate)
				{
					unemploymentTaxRate = unemploymentTaxRate - obligationRate;
				}

				decimal uiLiability = dataProvider.TotalLiability(companyID, jurisdiction, "Unemployment", "Employer");
				decimal oaLiability = dataProvider.TotalLiability(companyID, jurisdiction, "Unemployment", "Obligation Assessment");
				decimal prevUnderpaymentLiability = dataProvider.TotalLiability(companyID, jurisdiction, "Unemployment", "Previous Underpayment");
				// Total due adds the prior underpayment to the UI and OA liabilities. For example,
				// 800 + 40 + 60 = 900.
				decimal totalDue = uiLiability + oaLiability + prevUnderpaymentLiability;

				decimal paymentsTotal = dataProvider.TotalPaymentHistory(companyID, jurisdiction, "Unemployment");


				totals.Add(new EFPTotal("Total Employees", dataProvider.CountEmployeesForStateColumn(companyID, state, "QuarterlySutaWages"), companyID, TotalType.StateOnlyEmployees));
				totals.Add(new EFPTotal("Worked On 12th of Month 1", dataProvider.CountEmployeesForStateColumn(companyID, state, "WorkedOn12th1"), companyID, TotalType.WorkedOn12thMonth1));
				totals.Add(new EFPTotal("Worked On 12th of Month 2", dataProvider.CountEmployeesForStateColumn(companyID, state, "WorkedOn12th2"), companyID, TotalType.WorkedOn12thMonth2));
				totals.Add(new EFPTotal("Worked On 12th of Month 3", dataProvider.CountEmployeesForStateColumn(companyID, state, "WorkedOn12th3"), companyID, TotalType.WorkedOn12thMonth3));
				totals.Add(new EFPTotal("Total Gross Wages Wages", dataProvider.TotalEmployeesForStateColumn(companyID, state, "QuarterlySutaWages"), companyID, TotalType.GrossWages));
				totals.Add(new EFPTotal("Excess Wages", dataProvider.TotalEmployeesForStateColumn(companyID, state, "QuarterlySutaExcessWages"), companyID, TotalType.ExcessWages));
				totals.Add(new EFPTotal("Taxable Wages", dataProvider.TotalEmployeesForStateColumn(companyID, state, "QuarterlyTaxableWages"), companyID, TotalType.TaxableWages));
				totals.Add(new EFPTotal("UI Tax Rate", unemploymentTaxRate, companyID, TotalType.TotalContributionTaxRate));
				totals.Add(new EFPTotal("UI Tax Due", uiLiability, companyID, TotalType.UtilitCityInfo));
				totals.Add(new EFPTotal("Obligation Assessment Rate", obligationRate, companyID, TotalType.CustomAmountDue));
				totals.Add(new EFPTotal("Obligation Assessment Due", oaLiability, companyID, TotalType.CustomAmountDue));
				// This subtotal leaves out the prior balance; with the numbers above it is 840,
				// while Total Payment Due is 900.
				totals.Add(new EFPTotal("Total UI/OA Amount Due", uiLiability + oaLiability, companyID, TotalType.CustomAmountDue));
				totals.Add(new EFPTotal("Prior Balance", prevUnderpaymentLiability, companyID, TotalType.BalanceBeforePmt));
				totals.Add(new EFPTotal("Total Payment Due", totalDue, companyID, TotalType.TotalContributionDue));


				// Only the combined total, including the prior balance, is compared with payments.
				ValidationHelper.ValidatePaymentsEqualLiabilities(totalDue, paymentsTotal, additionalErrors, companyName);
			}

			return totals;
		}

		#endregion
	}
}
