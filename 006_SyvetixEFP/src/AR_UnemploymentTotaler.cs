using Syvetix.EFP.EFPCommon;
using System;
using System.Collections.Generic;
namespace Syvetix.EFP
{
	/// <summary>
	/// Arkansas unemployment totals. They also report out-of-state wages.
	/// </summary>
	internal class AR_UnemploymentTotaler : IEFPTotaler
	{
		public bool SupportsSubmissionType(SubmissionType submissionType)
		{
			if (submissionType == SubmissionType.FilingAndReporting || submissionType == SubmissionType.FilingAndPayment)
			{
				return true;
			}
			return false;
		}
		public bool SupportsAtlasType(string atlasType)
		{
			if (atlasType == "Unemployment")
			{
				return true;
			}
			return false;
		}
		public bool SupportsJurisdiction(string jurisdiction)
		{
			if (jurisdiction == "US-AR")
			{
				return true;
			}
			return false;
		}
		public int Priority => 4;
		public List<EFPTotal> GetTotals(IDataProvider dataProvider, EFPCommon.EFPWebServiceSpace.FilingInfo eFiling, DateTime reportingPeriodStart, DateTime reportingPeriodEnd, List<EFPTotal> totalsFromCreator, List<EFPError> additionalErrors, SourceWorkspaceType sourceWorkspaceType)
		{
			string text = "US-AR";
			string text2 = "AR";
			List<EFPTotal> list = new List<EFPTotal>();
			foreach (Dictionary<string, object> item in dataProvider.CompaniesForState(text2))
			{
				string text3 = (string)item["CompanyID"];
				string text4 = (string)item["CompanyName"];
				decimal num = item.GetDecimal("SutaTaxRate");
				decimal num2 = dataProvider.TotalLiability(text3, text, "Unemployment", "Employer");
				decimal num3 = dataProvider.TotalLiability(text3, text, "Unemployment", "Penalty");
				decimal num4 = dataProvider.TotalLiability(text3, text, "Unemployment", "Interest");
				// The sign flip makes the credit lower the net and total due figures only when it
				// is stored as a positive liability.
				decimal num5 = -dataProvider.TotalLiability(text3, text, "Unemployment", "Credit");
				// Net tax due is the employer tax less the credit. For example, 800 - 30 = 770.
				decimal num6 = num2 - num5;
				// The total due adds penalty and interest, and it is the figure checked against
				// the unemployment payments.
				decimal num7 = num2 + num3 + num4 - num5;
				decimal num8 = dataProvider.TotalPaymentHistory(text3, text, "Unemployment");
				list.Add(new EFPTotal("Total Employees", dataProvider.CountEmployeesForStateColumn(text3, text2, "QuarterlySutaWages"), text3, TotalType.TotalEmployees));
				list.Add(new EFPTotal("Worked On 12th of Month 1", dataProvider.CountEmployeesForStateColumn(text3, text2, "WorkedOn12th1"), text3, TotalType.WorkedOn12th1));
				list.Add(new EFPTotal("Worked On 12th of Month 2", dataProvider.CountEmployeesForStateColumn(text3, text2, "WorkedOn12th2"), text3, TotalType.WorkedOn12th2));
				list.Add(new EFPTotal("Worked On 12th of Month 3", dataProvider.CountEmployeesForStateColumn(text3, text2, "WorkedOn12th3"), text3, TotalType.WorkedOn12th3));
				list.Add(new EFPTotal("Total Wages Paid", dataProvider.TotalEmployeesForStateColumn(text3, text2, "QuarterlySutaWages"), text3, TotalType.Wages));
				list.Add(new EFPTotal("Excess Wages", dataProvider.TotalEmployeesForStateColumn(text3, text2, "QuarterlySutaExcessWages"), text3, TotalType.ExcessWages));
				list.Add(new EFPTotal("Out of State Wages", dataProvider.TotalEmployeesForStateColumn(text3, text2, "OutOfStateWages"), text3, TotalType.OutOfStateWages));
				list.Add(new EFPTotal("Quarterly Taxable Wages", dataProvider.TotalEmployeesForStateColumn(text3, text2, "QuarterlyTaxableWages"), text3, TotalType.TaxableWages));
				list.Add(new EFPTotal("Unemployment Tax Rate", num, text3, TotalType.Rate));
				list.Add(new EFPTotal("Quarterly Suta Tax Liability", num2, text3, TotalType.TaxLiability));
				list.Add(new EFPTotal("Credit", num5, text3, TotalType.Credit));
				list.Add(new EFPTotal("Interest", num4, text3, TotalType.Payloadfield));
				list.Add(new EFPTotal("Penalty", num3, text3, TotalType.Payloadfield));
				list.Add(new EFPTotal("Net Tax Due", num6, text3, TotalType.Payloadfield));
				list.Add(new EFPTotal("Total Amount Due", num7, text3, TotalType.Payloadfield));
				ValidationHelper.ValidatePaymentsEqualLiabilities(num7, num8, additionalErrors, text4);
			}
			return list;
		}
	}
}
