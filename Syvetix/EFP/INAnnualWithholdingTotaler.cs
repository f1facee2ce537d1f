/*
 * Builds Indiana's annual withholding totals for create-file submissions. For each company the
 * provider lists for the state, it reports the employee count, annual state and local wages, and
 * state and local tax withheld. Outside DMF workspaces it also reports the recorded withholding
 * payments and compares them with the withheld tax. The three Supports methods and Priority
 * describe when this totaler applies. GetTotals returns one EFPTotal per figure per company and
 * appends any payment mismatch to the caller's additionalErrors list.
 */
namespace Syvetix.EFP
{
	using Syvetix.EFP.EFPCommon.EFPWebServiceSpace;
	using System;
	using System.Collections.Generic;
	using System.Data;
	
	public class INAnnualWithholdingTotaler : IEFPTotaler
	{
		public bool SupportsSubmissionType(SubmissionType submissionType)
		{
			if (submissionType == SubmissionType.CreateFile)
			{
				return true;
			}
			return false;
		}
	
		public bool SupportsAtlasType(string atlasType)
		{
			if (atlasType == "Annual Withholding")
			{
				return true;
			}
			return false;
		}
	
		public bool SupportsJurisdiction(string jurisdiction)
		{
			if (jurisdiction == "US-IN")
			{
				return true;
			}
			return false;
		}
	
		public int Priority
		{
			get { return 1; }
		}
	
		public List<EFPTotal> GetTotals(IDataProvider dataProvider, FilingInfo eFiling, DateTime reportingPeriodStart, DateTime reportingPeriodEnd, List<EFPTotal> totalsFromCreator, List<EFPError> additionalErrors, SourceWorkspaceType sourceWorkspaceType)
		{
			List<EFPTotal> totals = new List<EFPTotal>();
			
			// Characters 3–4 of the jurisdiction give the state code, so "US-IN" yields "IN"; a
			// jurisdiction shorter than five characters throws here.
			var stateAbbr = eFiling.Jurisdiction.Substring(3, 2);
	
			foreach (Dictionary<string, object> row in dataProvider.CompaniesForState(stateAbbr))
			{
				var companyId = row.GetString("CompanyID");
				var companyName = row.GetString("CompanyName");
				var totalEmployees = dataProvider.TotalEmployeesForState(companyId, stateAbbr);
				var annualStateWages = dataProvider.TotalEmployeesForStateColumn(companyId, stateAbbr, "AnnualStateWages");
				var totalStateTaxWithheld = dataProvider.TotalEmployeesForStateColumn(companyId, stateAbbr, "AnnualStateTaxWithheld");
				// Both local totals pass null for the two local filters instead of naming a
				// particular local.
				var annualLocalWages = dataProvider.TotalEmployeesForLocalColumn(companyId, stateAbbr, null, null, "AnnualLocalWages");
				var totalLocalTaxWithheld = dataProvider.TotalEmployeesForLocalColumn(companyId, stateAbbr, null, null, "AnnualLocalTaxWithheld");
				
				totals.Add(new EFPTotal("Total Employees", totalEmployees, companyId, TotalType.TotalEmployees));
				totals.Add(new EFPTotal("Annual State Wages", annualStateWages, companyId, TotalType.CAStateDisability));
				totals.Add(new EFPTotal("Annual State Tax Withheld", totalStateTaxWithheld, companyId, TotalType.NetPayrollTax));
				totals.Add(new EFPTotal("Annual Local Wages", annualLocalWages, companyId, TotalType.CAWages));
				totals.Add(new EFPTotal("Annual Local Tax Withheld", totalLocalTaxWithheld, companyId, TotalType.LocalTaxWithheld));
	
				// DMF workspaces get no payment total and no payment check, so each company then
				// contributes five totals instead of six.
				if (sourceWorkspaceType != SourceWorkspaceType.DMF)
				{
					var annualStatePaymentsMade = dataProvider.TotalPaymentHistory(companyId, eFiling.Jurisdiction, "Withholding", null);
					totals.Add(new EFPTotal("Annual State & Local Payments Made", annualStatePaymentsMade, companyId, TotalType.IN_StateWithholdingTaxAndLocalTax));
	
					// The liability compared is state plus local withholding, which matches the
					// combined "State & Local" payments total added above; a mismatch is reported
					// under the company name.
					ValidationHelper.ValidatePaymentsEqualLiabilities(totalStateTaxWithheld + totalLocalTaxWithheld, annualStatePaymentsMade, additionalErrors, companyName);
				}
			}
			
			return totals;
		}
	}
}
