using Syvetix.EFP.EFPCommon;
using System;
using System.Collections.Generic;
namespace Syvetix.EFP
{
	/// <summary>
	/// Arizona unemployment totals, with an optional Job Training Tax surcharge.
	/// </summary>
	internal class AZ_UnemploymentTotaler : IEFPTotaler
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
			if (jurisdiction == "US-AZ")
			{
				return true;
			}
			return false;
		}
		public int Priority => 1;
		public List<EFPTotal> GetTotals(IDataProvider dataProvider, EFPCommon.EFPWebServiceSpace.FilingInfo eFiling, DateTime reportingPeriodStart, DateTime reportingPeriodEnd, List<EFPTotal> totalsFromCreator, List<EFPError> additionalErrors, SourceWorkspaceType sourceWorkspaceType)
		{
			string text = "US-AZ";
			string text2 = "AZ";
			List<EFPTotal> list = new List<EFPTotal>();
			foreach (Dictionary<string, object> item in dataProvider.CompaniesForState(text2))
			{
				string text3 = (string)item["CompanyID"];
				string text4 = (string)item["CompanyName"];
				decimal num = item.GetDecimal("SutaTaxRate");
				decimal eParameterDecimal = dataProvider.GetEParameterDecimal("JobTrainingTaxRate");
				bool eParameterBoolean = dataProvider.GetEParameterBoolean("IsJTTIncludedInSutaRate");
				// When the job training rate is included in the SUTA rate, it is removed so the
				// reported unemployment rate stands alone.
				if (eParameterBoolean)
				{
					num -= eParameterDecimal;
				}
				bool eParameterBoolean2 = dataProvider.GetEParameterBoolean("JTTLiable");
				decimal num2 = dataProvider.TotalLiability(text3, text, "Unemployment", "Employer");
				decimal num3 = dataProvider.TotalLiability(text3, text, "Unemployment", "Surcharge");
				decimal num4 = dataProvider.TotalLiability(text3, text, "Unemployment", "Penalty");
				decimal num5 = dataProvider.TotalLiability(text3, text, "Unemployment", "Interest");
				// A negative stored credit turns positive here and is then subtracted, so it is
				// added to the amount due.
				decimal num6 = -dataProvider.TotalLiability(text3, text, "Unemployment", "Credit");
				// The surcharge liability always counts toward the amounts due, even when
				// JTTLiable is false and its rate and amount lines are left out.
				decimal num7 = num2 + num3 - num6;
				decimal num8 = num2 + num3 + num4 + num5 - num6;
				decimal num9 = dataProvider.TotalPaymentHistory(text3, text, "Unemployment");
				list.Add(new EFPTotal("Total Employees", dataProvider.CountEmployeesForStateColumn(text3, text2, "QuarterlySutaWages"), text3, TotalType.TotalEmployees));
				list.Add(new EFPTotal("Worked On 12th of Month 1", dataProvider.CountEmployeesForStateColumn(text3, text2, "WorkedOn12th1"), text3, TotalType.WorkedOn12th1));
				list.Add(new EFPTotal("Worked On 12th of Month 2", dataProvider.CountEmployeesForStateColumn(text3, text2, "WorkedOn12th2"), text3, TotalType.WorkedOn12th2));
				list.Add(new EFPTotal("Worked On 12th of Month 3", dataProvider.CountEmployeesForStateColumn(text3, text2, "WorkedOn12th3"), text3, TotalType.WorkedOn12th3));
				list.Add(new EFPTotal("Quarterly Taxable Wages", dataProvider.TotalEmployeesForStateColumn(text3, text2, "QuarterlyTaxableWages"), text3, TotalType.TaxableWages));
				list.Add(new EFPTotal("Unemployment Tax Rate", num, text3, TotalType.Rate));
				list.Add(new EFPTotal("Quarterly Suta Tax Liability", num2, text3, TotalType.TaxLiability));
				// The job training lines are emitted only for liable employers. The order of the
				// totals list changes with this flag.
				if (eParameterBoolean2)
				{
					list.Add(new EFPTotal("Job Training Tax Rate", eParameterDecimal, text3, TotalType.Rate));
					list.Add(new EFPTotal("Job Training Tax Surcharge", num3, text3, TotalType.TaxLiability));
				}
				list.Add(new EFPTotal("Interest", num5, text3, TotalType.Payloadfield));
				list.Add(new EFPTotal("Penalty", num4, text3, TotalType.Payloadfield));
				list.Add(new EFPTotal("Credit", num6, text3, TotalType.Credit));
				list.Add(new EFPTotal("Total Wages Paid", dataProvider.TotalEmployeesForStateColumn(text3, text2, "QuarterlySutaWages"), text3, TotalType.Wages));
				list.Add(new EFPTotal("Excess Wages", dataProvider.TotalEmployeesForStateColumn(text3, text2, "QuarterlySutaExcessWages"), text3, TotalType.ExcessWages));
				list.Add(new EFPTotal("Net Tax Due", num7, text3, TotalType.Payloadfield));
				list.Add(new EFPTotal("Total Amount Due", num8, text3, TotalType.Payloadfield));
				ValidationHelper.ValidatePaymentsEqualLiabilities(num8, num9, additionalErrors, text4);
			}
			return list;
		}
	}
}
