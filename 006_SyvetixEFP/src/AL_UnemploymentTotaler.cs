using Syvetix.EFP.EFPCommon;
using System;
using System.Collections.Generic;
namespace Syvetix.EFP
{
	/// <summary>
	/// Alabama unemployment totals, with employee tax and an Employment Security Assessment
	/// reported beside the employer tax.
	/// </summary>
	internal class AL_UnemploymentTotaler : IEFPTotaler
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
			if (jurisdiction == "US-AL")
			{
				return true;
			}
			return false;
		}
		public int Priority => 1;
		public List<EFPTotal> GetTotals(IDataProvider dataProvider, EFPCommon.EFPWebServiceSpace.FilingInfo eFiling, DateTime reportingPeriodStart, DateTime reportingPeriodEnd, List<EFPTotal> totalsFromCreator, List<EFPError> additionalErrors, SourceWorkspaceType sourceWorkspaceType)
		{
			string text = "US-AL";
			string text2 = "AL";
			List<EFPTotal> list = new List<EFPTotal>();
			foreach (Dictionary<string, object> item in dataProvider.CompaniesForState(text2))
			{
				string text3 = (string)item["CompanyID"];
				string text4 = (string)item["CompanyName"];
				decimal num = item.GetDecimal("SutaTaxRate");
				// These rate parameters are read once for each company, but they do not depend on
				// the company.
				decimal eParameterDecimal = dataProvider.GetEParameterDecimal("EmployeeTaxRate");
				decimal eParameterDecimal2 = dataProvider.GetEParameterDecimal("EmploymentsecurityAssessmentRate");
				bool eParameterBoolean = dataProvider.GetEParameterBoolean("IsESARateIncludedInSutaTaxRate");
				// When the company's SUTA rate already includes the assessment, it is removed so
				// that the reported employer rate excludes it. For example, 2.7 with an assessment
				// of 0.06 becomes 2.64.
				if (eParameterBoolean)
				{
					num -= eParameterDecimal2;
				}
				decimal num2 = dataProvider.TotalLiability(text3, text, "Unemployment", "Employer");
				decimal num3 = dataProvider.TotalLiability(text3, text, "Unemployment", "Employee");
				decimal num4 = dataProvider.TotalLiability(text3, text, "Unemployment", "Employment Security Assessment");
				decimal num5 = dataProvider.TotalLiability(text3, text, "Unemployment", "Penalty");
				decimal num6 = dataProvider.TotalLiability(text3, text, "Unemployment", "Interest");
				// The credit liability is negated, and it is subtracted again below, so a stored
				// credit is added to what is due. For example, a stored -50 becomes 50, and 1000 -
				// 50 gives 950.
				decimal num7 = -dataProvider.TotalLiability(text3, text, "Unemployment", "Credit");
				decimal num8 = dataProvider.TotalLiability(text3, text, "Unemployment", "Previous Underpayment");
				// Net tax due covers the employer tax, employee tax and assessment, less the
				// credit. It excludes penalty, interest and previous underpayment.
				decimal num9 = num2 + num3 + num4 - num7;
				// The total due adds penalty, previous underpayment and interest to the net
				// figure. This total alone is checked against the payments.
				decimal num10 = num2 + num3 + num4 + num5 + num8 + num6 - num7;
				decimal num11 = dataProvider.TotalPaymentHistory(text3, text, "Unemployment");
				// The employee count is the number of employees with a value in the
				// QuarterlySutaWages column.
				list.Add(new EFPTotal("Total Employees", dataProvider.CountEmployeesForStateColumn(text3, text2, "QuarterlySutaWages"), text3, TotalType.TotalEmployees));
				list.Add(new EFPTotal("Worked On 12th of Month 1", dataProvider.CountEmployeesForStateColumn(text3, text2, "WorkedOn12th1"), text3, TotalType.WorkedOn12th1));
				list.Add(new EFPTotal("Worked On 12th of Month 2", dataProvider.CountEmployeesForStateColumn(text3, text2, "WorkedOn12th2"), text3, TotalType.WorkedOn12th2));
				list.Add(new EFPTotal("Worked On 12th of Month 3", dataProvider.CountEmployeesForStateColumn(text3, text2, "WorkedOn12th3"), text3, TotalType.WorkedOn12th3));
				list.Add(new EFPTotal("Total Wages Paid", dataProvider.TotalEmployeesForStateColumn(text3, text2, "QuarterlySutaWages"), text3, TotalType.Wages));
				list.Add(new EFPTotal("Excess Wages", dataProvider.TotalEmployeesForStateColumn(text3, text2, "QuarterlySutaExcessWages"), text3, TotalType.ExcessWages));
				list.Add(new EFPTotal("Net Taxable Wages", dataProvider.TotalEmployeesForStateColumn(text3, text2, "QuarterlyTaxableWages"), text3, TotalType.TaxableWages));
				list.Add(new EFPTotal("Employer Tax Rate", num, text3, TotalType.Rate));
				list.Add(new EFPTotal("Employer Tax", num2, text3, TotalType.TaxLiability));
				list.Add(new EFPTotal("Employee Tax Rate", eParameterDecimal, text3, TotalType.Payloadfield));
				list.Add(new EFPTotal("Employee Tax", num3, text3, TotalType.EmployeeTaxLiability));
				list.Add(new EFPTotal("Employment Security Assessment Rate", eParameterDecimal2, text3, TotalType.Payloadfield));
				list.Add(new EFPTotal("Employment Security Assessment", num4, text3, TotalType.Payloadfield));
				list.Add(new EFPTotal("Credit", num7, text3, TotalType.Credit));
				list.Add(new EFPTotal("Net Tax Due", num9, text3, TotalType.Payloadfield));
				list.Add(new EFPTotal("Previous Underpayment", num8, text3, TotalType.Payloadfield));
				list.Add(new EFPTotal("Interest", num6, text3, TotalType.Payloadfield));
				list.Add(new EFPTotal("Penalty", num5, text3, TotalType.Payloadfield));
				list.Add(new EFPTotal("Total Amount Due", num10, text3, TotalType.Payloadfield));
				ValidationHelper.ValidatePaymentsEqualLiabilities(num10, num11, additionalErrors, text4);
			}
			return list;
		}
	}
}
