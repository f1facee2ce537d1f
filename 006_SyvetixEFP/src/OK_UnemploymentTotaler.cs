using Syvetix.EFP.EFPCommon;
using System;
using System.Collections.Generic;
namespace Syvetix.EFP
{
	/// <summary>
	/// Oklahoma unemployment totals. Interest, penalty and previous underpayment each carry their
	/// own TotalType here, not Payloadfield.
	/// </summary>
	internal class OK_UnemploymentTotaler : IEFPTotaler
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
			if (jurisdiction == "US-OK")
			{
				return true;
			}
			return false;
		}
		public int Priority => 4;
		public List<EFPTotal> GetTotals(IDataProvider dataProvider, EFPCommon.EFPWebServiceSpace.FilingInfo eFiling, DateTime reportingPeriodStart, DateTime reportingPeriodEnd, List<EFPTotal> totalsFromCreator, List<EFPError> additionalErrors, SourceWorkspaceType sourceWorkspaceType)
		{
			string text = "US-OK";
			string text2 = "OK";
			List<EFPTotal> list = new List<EFPTotal>();
			foreach (Dictionary<string, object> item in dataProvider.CompaniesForState(text2))
			{
				string text3 = (string)item["CompanyID"];
				string text4 = (string)item["CompanyName"];
				decimal num = item.GetDecimal("SutaTaxRate");
				decimal num2 = dataProvider.TotalLiability(text3, text, "Unemployment", "Employer");
				decimal num3 = dataProvider.TotalLiability(text3, text, "Unemployment", "Interest");
				// The credit is negated on read and subtracted in the total, so its stored sign
				// decides whether it lowers the amount due.
				decimal num4 = -dataProvider.TotalLiability(text3, text, "Unemployment", "Credit");
				decimal num5 = dataProvider.TotalLiability(text3, text, "Unemployment", "Previous Underpayment");
				decimal num6 = dataProvider.TotalLiability(text3, text, "Unemployment", "Penalty");
				// There is no separate net tax due figure. The total due is contributions plus
				// penalty, interest and previous underpayment, less the credit. For example, 900 +
				// 20 + 5 + 15 - 40 = 900.
				decimal num7 = num2 + num6 + num3 + num5 - num4;
				decimal num8 = dataProvider.TotalPaymentHistory(text3, text, "Unemployment");
				list.Add(new EFPTotal("Total Employees", dataProvider.CountEmployeesForStateColumn(text3, text2, "QuarterlySutaWages"), text3, TotalType.TotalEmployees));
				list.Add(new EFPTotal("Worked On 12th of Month 1", dataProvider.CountEmployeesForStateColumn(text3, text2, "WorkedOn12th1"), text3, TotalType.WorkedOn12th1));
				list.Add(new EFPTotal("Worked On 12th of Month 2", dataProvider.CountEmployeesForStateColumn(text3, text2, "WorkedOn12th2"), text3, TotalType.WorkedOn12th2));
				list.Add(new EFPTotal("Worked On 12th of Month 3", dataProvider.CountEmployeesForStateColumn(text3, text2, "WorkedOn12th3"), text3, TotalType.WorkedOn12th3));
				list.Add(new EFPTotal("Total Wages Paid", dataProvider.TotalEmployeesForStateColumn(text3, text2, "QuarterlySutaWages"), text3, TotalType.Wages));
				list.Add(new EFPTotal("Excess Wages", dataProvider.TotalEmployeesForStateColumn(text3, text2, "QuarterlySutaExcessWages"), text3, TotalType.ExcessWages));
				list.Add(new EFPTotal("Taxable Wages", dataProvider.TotalEmployeesForStateColumn(text3, text2, "QuarterlyTaxableWages"), text3, TotalType.TaxableWages));
				list.Add(new EFPTotal("Contribution Tax Rate", num, text3, TotalType.Rate));
				list.Add(new EFPTotal("Contributions Due", num2, text3, TotalType.TaxLiability));
				list.Add(new EFPTotal("Interest", num3, text3, TotalType.Interest));
				list.Add(new EFPTotal("Penalty", num6, text3, TotalType.Penalty));
				list.Add(new EFPTotal("Credit", num4, text3, TotalType.Credit));
				list.Add(new EFPTotal("Previous Underpayment", num5, text3, TotalType.PreviousUnderpayments));
				list.Add(new EFPTotal("Total Amount Due", num7, text3, TotalType.Payloadfield));
				// A mismatch between the total due and the unemployment payments is recorded in
				// additionalErrors under the company name.
				ValidationHelper.ValidatePaymentsEqualLiabilities(num7, num8, additionalErrors, text4);
			}
			return list;
		}
	}
}
