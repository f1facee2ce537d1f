using Syvetix.EFP.EFPCommon;
using System;
using System.Collections.Generic;
namespace Syvetix.EFP
{
	/// <summary>
	/// Totals for the combined unemployment and withholding filing in New York. It overlaps the
	/// generic combined totaler on this jurisdiction at the same priority, and it adds New York
	/// City, Yonkers and Re-employment Service Fund amounts.
	/// </summary>
	public class NYUnemploymentWithholdingTotaler : IEFPTotaler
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
			if (jurisdiction == "US-NY")
			{
				return true;
			}
			return false;
		}
		public int Priority => 3;
		public List<EFPTotal> GetTotals(IDataProvider dataProvider, EFPCommon.EFPWebServiceSpace.FilingInfo eFiling, DateTime reportingPeriodStart, DateTime reportingPeriodEnd, List<EFPTotal> totalsFromCreator, List<EFPError> additionalErrors, SourceWorkspaceType sourceWorkspaceType)
		{
			List<EFPTotal> list = new List<EFPTotal>();
			// The two-letter state code follows the "US-" prefix, so "US-NY" gives "NY". Company
			// and employee lookups take this short code, while liability and payment lookups take
			// the full jurisdiction.
			string text = eFiling.Jurisdiction.Substring(3, 2);
			foreach (Dictionary<string, object> item in dataProvider.CompaniesForState(text))
			{
				string @string = item.GetString("CompanyID");
				string string2 = item.GetString("CompanyName");
				decimal @decimal = item.GetDecimal("SutaTaxRate");
				decimal num = dataProvider.TotalEmployeesForStateColumn(@string, text, "QuarterlyStateTaxWithheld");
				decimal num2 = dataProvider.TotalPaymentHistory(@string, eFiling.Jurisdiction, "Withholding");
				// Only the employer share of unemployment liability is used here, so the fund
				// liability fetched separately below is not counted twice.
				decimal num3 = dataProvider.TotalLiability(@string, eFiling.Jurisdiction, "Unemployment", "Employer");
				decimal num4 = dataProvider.TotalPaymentHistory(@string, eFiling.Jurisdiction, "Unemployment");
				decimal num5 = dataProvider.TotalLiability(@string, eFiling.Jurisdiction, "Withholding", "New York City");
				decimal num6 = dataProvider.TotalLiability(@string, eFiling.Jurisdiction, "Withholding", "Yonkers");
				decimal num7 = dataProvider.TotalLiability(@string, eFiling.Jurisdiction, "Unemployment", "Re-employment Service Fund");
				list.Add(new EFPTotal("Total Employees", dataProvider.TotalEmployees(@string), @string, TotalType.Payloadfield));
				list.Add(new EFPTotal("Unemployment Tax Rate", @decimal, @string, TotalType.Rate));
				list.Add(new EFPTotal("Quarterly Suta Wages", dataProvider.TotalEmployeesForStateColumn(@string, text, "QuarterlySutaWages"), @string, TotalType.Wages));
				list.Add(new EFPTotal("Quarterly Suta Taxable Wages", dataProvider.TotalEmployeesForStateColumn(@string, text, "QuarterlyTaxableWages"), @string, TotalType.TaxableWages));
				list.Add(new EFPTotal("Quarterly Suta Excess Wages", dataProvider.TotalEmployeesForStateColumn(@string, text, "QuarterlySutaExcessWages"), @string, TotalType.ExcessWages));
				list.Add(new EFPTotal("Quarterly Suta Tax Liability", num3, @string, TotalType.TaxLiability));
				list.Add(new EFPTotal("Quarterly Suta Payments Made", num4, @string, TotalType.PaymentMade));
				// Casting to int drops any fraction. For example, 1234.75 total hours is reported
				// as 1234.
				list.Add(new EFPTotal("Hours Worked", (int)dataProvider.TotalEmployeesForStateColumn(@string, text, "HoursWorked"), @string, TotalType.HoursWorked));
				list.Add(new EFPTotal("Weeks Worked", (int)dataProvider.TotalEmployeesForStateColumn(@string, text, "WeeksWorked"), @string, TotalType.WeeksWorked));
				list.Add(new EFPTotal("Worked On 12th 1", dataProvider.CountEmployeesForStateColumn(@string, text, "WorkedOn12th1"), @string, TotalType.WorkedOn12th1));
				list.Add(new EFPTotal("Worked On 12th 2", dataProvider.CountEmployeesForStateColumn(@string, text, "WorkedOn12th2"), @string, TotalType.WorkedOn12th2));
				list.Add(new EFPTotal("Worked On 12th 3", dataProvider.CountEmployeesForStateColumn(@string, text, "WorkedOn12th3"), @string, TotalType.WorkedOn12th3));
				list.Add(new EFPTotal("Quarterly State Wages", dataProvider.TotalEmployeesForStateColumn(@string, text, "QuarterlyStateWages"), @string, TotalType.StateWages));
				list.Add(new EFPTotal("Quarterly State Tax Withheld", num, @string, TotalType.StateTaxWithheld));
				list.Add(new EFPTotal("Quarterly State Payments Made", num2, @string, TotalType.PaymentMade));
				list.Add(new EFPTotal("Quarterly NY City Tax Withheld", num5, @string, TotalType.Payloadfield));
				list.Add(new EFPTotal("Quarterly Yonkers Tax Withheld", num6, @string, TotalType.Payloadfield));
				list.Add(new EFPTotal("Quarterly Reemployment Service Fund Liability", num7, @string, TotalType.Payloadfield));
				// Everything owed is compared against the sum of the withholding and unemployment
				// payments. For example, 500 state + 40 city + 10 Yonkers + 300 employer + 25 fund
				// = 875 must equal 600 + 275 paid. A mismatch is added to additionalErrors under
				// the company name.
				ValidationHelper.ValidatePaymentsEqualLiabilities(num + num5 + num6 + num3 + num7, num2 + num4, additionalErrors, string2);
			}
			return list;
		}
	}
}
