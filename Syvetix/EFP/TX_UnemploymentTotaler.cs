/*
 * Builds the Texas unemployment report figures for each company the data provider lists under TX,
 * as labelled EFPTotal entries keyed by company ID. The Supports members and Priority let a caller
 * select it for US-TX unemployment filings. For each company, GetTotals reports employee counts,
 * wage totals, the company's own tax rate, and the employer tax, penalty and interest liabilities.
 * It then hands the employer liability and the payment history to the shared validation helper,
 * which records issues in additionalErrors.
 */
using Syvetix.EFP.EFPCommon.EFPWebServiceSpace;
using System;
using System.Collections.Generic;
using System.Text;

namespace Syvetix.EFP
{
	internal class TX_UnemploymentTotaler : IEFPTotaler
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
			return jurisdiction == "US-TX";
		}

		public int Priority
		{
			get { return 1; }
		}

		/// <summary>
		/// Returns a new list with 10 entries per company, in the order CompaniesForState yields
		/// the companies.
		/// </summary>
		public List<EFPTotal> GetTotals(IDataProvider dataProvider, FilingInfo eFiling, DateTime reportingPeriodStart, DateTime reportingPeriodEnd, List<EFPTotal> totalsFromCreator, List<EFPError> additionalErrors, SourceWorkspaceType sourceWorkspaceType)
		{
			string jurisdiction = "US-TX";
			string state = "TX";

			var totals = new List<EFPTotal>();

			foreach (var row in dataProvider.CompaniesForState(state))
			{
				var companyID = row.GetString("CompanyID");
				var companyName = row.GetString("CompanyName");

				// Only the Employer liability kind is used for the figure compared with payments.
				// Penalty and interest are read separately below and reported on their own lines.
				var liabilityTotal = dataProvider.TotalLiability(companyID, jurisdiction, "Unemployment", "Employer");
				var paymentsTotal = dataProvider.TotalPaymentHistory(companyID, jurisdiction, "Unemployment");

				totals.Add(new EFPTotal("Total Employees", dataProvider.CountEmployeesForStateColumn(companyID, state, "QuarterlySutaWages"), companyID, TotalType.StateOnlyEmployees));
				totals.Add(new EFPTotal("Worked On 12th of Month 1", dataProvider.CountEmployeesForStateColumn(companyID, state, "WorkedOn12th1"), companyID, TotalType.WorkedOn12thMonth1));
				totals.Add(new EFPTotal("Worked On 12th of Month 2", dataProvider.CountEmployeesForStateColumn(companyID, state, "WorkedOn12th2"), companyID, TotalType.WorkedOn12thMonth2));
				totals.Add(new EFPTotal("Worked On 12th of Month 3", dataProvider.CountEmployeesForStateColumn(companyID, state, "WorkedOn12th3"), companyID, TotalType.WorkedOn12thMonth3));
				totals.Add(new EFPTotal("Total Texas Wages", dataProvider.TotalEmployeesForStateColumn(companyID, state, "QuarterlySutaWages"), companyID, TotalType.GrossWages));
				totals.Add(new EFPTotal("Texas Taxable Wages", dataProvider.TotalEmployeesForStateColumn(companyID, state, "QuarterlyTaxableWages"), companyID, TotalType.TaxableWages));
				totals.Add(new EFPTotal("Tax Rate", row.GetDecimal("SutaTaxRate"), companyID, TotalType.TotalContributionTaxRate));
				// The provider is called again with the same arguments that produced
				// liabilityTotal, so the reported tax and the checked total come from identical
				// queries.
				totals.Add(new EFPTotal("Tax", dataProvider.TotalLiability(companyID, jurisdiction, "Unemployment", "Employer"), companyID, TotalType.TotalContributionDue));
				totals.Add(new EFPTotal("Late Reporting Penalty", dataProvider.TotalLiability(companyID, jurisdiction, "Unemployment", "Penalty"), companyID, TotalType.LateReportPenalty));
				totals.Add(new EFPTotal("Late Payment Interest", dataProvider.TotalLiability(companyID, jurisdiction, "Unemployment", "Interest"), companyID, TotalType.LatePaymentInterest));

				// The employer liability alone is compared with the total payment history.
				ValidationHelper.ValidatePaymentsEqualLiabilities(liabilityTotal, paymentsTotal, additionalErrors, companyName);
			}

			return totals;
		}

		#endregion
	}
}
