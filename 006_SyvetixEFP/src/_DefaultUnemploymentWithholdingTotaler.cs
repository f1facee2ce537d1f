using Syvetix.EFP.EFPCommon;
using System;
using System.Collections.Generic;
namespace Syvetix.EFP
{
	/// <summary>
	/// Fallback combined unemployment/withholding totaler for any "US-XX" jurisdiction. It covers
	/// only the state tax and the whole unemployment liability, with no local taxes.
	/// </summary>
	public class _DefaultUnemploymentWithholdingTotaler : IEFPTotaler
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
			if (atlasType == "Unemployment-Withholding")
			{
				return true;
			}
			return false;
		}
		public bool SupportsJurisdiction(string jurisdiction)
		{
			// This accepts any five-character code that starts with "US-". "US-NY" therefore also
			// matches this class.
			if (jurisdiction.StartsWith("US-") && jurisdiction.Length == 5)
			{
				return true;
			}
			return false;
		}
		public int Priority => 3;
		public List<EFPTotal> GetTotals(IDataProvider dataProvider, EFPCommon.EFPWebServiceSpace.FilingInfo eFiling, DateTime reportingPeriodStart, DateTime reportingPeriodEnd, List<EFPTotal> totalsFromCreator, List<EFPError> additionalErrors, SourceWorkspaceType sourceWorkspaceType)
		{
			List<EFPTotal> list = new List<EFPTotal>();
			// The characters after "US-" become the state code. SupportsJurisdiction guarantees
			// the length of 5 that Substring(3, 2) needs.
			string text = eFiling.Jurisdiction.Substring(3, 2);
			foreach (Dictionary<string, object> item in dataProvider.CompaniesForState(text))
			{
				string @string = item.GetString("CompanyID");
				string string2 = item.GetString("CompanyName");
				decimal @decimal = item.GetDecimal("SutaTaxRate");
				decimal num = dataProvider.TotalEmployeesForStateColumn(@string, text, "QuarterlyStateTaxWithheld");
				decimal num2 = dataProvider.TotalPaymentHistory(@string, eFiling.Jurisdiction, "Withholding");
				// The unemployment liability is taken without a component filter, so every
				// component counts toward what is owed.
				decimal num3 = dataProvider.TotalLiability(@string, eFiling.Jurisdiction, "Unemployment");
				decimal num4 = dataProvider.TotalPaymentHistory(@string, eFiling.Jurisdiction, "Unemployment");
				list.Add(new EFPTotal("Total Employees", dataProvider.TotalEmployees(@string), @string, TotalType.Payloadfield));
				list.Add(new EFPTotal("Unemployment Tax Rate", @decimal, @string, TotalType.Rate));
				list.Add(new EFPTotal("Quarterly Suta Wages", dataProvider.TotalEmployeesForStateColumn(@string, text, "QuarterlySutaWages"), @string, TotalType.Wages));
				list.Add(new EFPTotal("Quarterly Suta Taxable Wages", dataProvider.TotalEmployeesForStateColumn(@string, text, "QuarterlyTaxableWages"), @string, TotalType.TaxableWages));
				list.Add(new EFPTotal("Quarterly Suta Excess Wages", dataProvider.TotalEmployeesForStateColumn(@string, text, "QuarterlySutaExcessWages"), @string, TotalType.ExcessWages));
				list.Add(new EFPTotal("Quarterly Suta Tax Liability", num3, @string, TotalType.TaxLiability));
				list.Add(new EFPTotal("Quarterly Suta Payments Made", num4, @string, TotalType.PaymentMade));
				// The casts to int truncate fractional hours and weeks.
				list.Add(new EFPTotal("Hours Worked", (int)dataProvider.TotalEmployeesForStateColumn(@string, text, "HoursWorked"), @string, TotalType.HoursWorked));
				list.Add(new EFPTotal("Weeks Worked", (int)dataProvider.TotalEmployeesForStateColumn(@string, text, "WeeksWorked"), @string, TotalType.WeeksWorked));
				list.Add(new EFPTotal("Worked On 12th 1", dataProvider.CountEmployeesForStateColumn(@string, text, "WorkedOn12th1"), @string, TotalType.WorkedOn12th1));
				list.Add(new EFPTotal("Worked On 12th 2", dataProvider.CountEmployeesForStateColumn(@string, text, "WorkedOn12th2"), @string, TotalType.WorkedOn12th2));
				list.Add(new EFPTotal("Worked On 12th 3", dataProvider.CountEmployeesForStateColumn(@string, text, "WorkedOn12th3"), @string, TotalType.WorkedOn12th3));
				list.Add(new EFPTotal("Quarterly State Wages", dataProvider.TotalEmployeesForStateColumn(@string, text, "QuarterlyStateWages"), @string, TotalType.StateWages));
				list.Add(new EFPTotal("Quarterly State Tax Withheld", num, @string, TotalType.StateTaxWithheld));
				list.Add(new EFPTotal("Quarterly State Payments Made", num2, @string, TotalType.PaymentMade));
				// Withholding and unemployment are checked together, not each against its own
				// payments. An overpayment in one can hide a shortfall in the other, because only
				// the sums must match.
				ValidationHelper.ValidatePaymentsEqualLiabilities(num + num3, num2 + num4, additionalErrors, string2);
			}
			return list;
		}
	}
}
