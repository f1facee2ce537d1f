/*
 * Builds annual state withholding totals for create-file submissions in any state-level
 * jurisdiction of the form "US-XX". For each company the provider lists for the state, GetTotals
 * adds the employee count, annual state wages and annual state tax withheld. Outside DMF
 * workspaces it also adds the recorded withholding payments and checks them against the withheld
 * tax. Local wages and tax are not included.
 */
namespace Syvetix.EFP
{
	using Syvetix.EFP.EFPCommon.EFPWebServiceSpace;
	using System;
	using System.Collections.Generic;
	using System.Data;
	
	public class _DefaultAnnualWithholdingTotaler : IEFPTotaler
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
			// A "US-" prefix with exactly five characters means a state code alone, such as
			// "US-IN"; local jurisdictions such as "US-PA-Philadelphia" are longer and fail this
			// test.
			if (jurisdiction.StartsWith("US-") && jurisdiction.Length == 5)
			{
				return true;
			}
			return false;
		}
	
		public int Priority
		{
			get { return 3; }
		}
	
		public List<EFPTotal> GetTotals(IDataProvider dataProvider, FilingInfo eFiling, DateTime reportingPeriodStart, DateTime reportingPeriodEnd, List<EFPTotal> totalsFromCreator, List<EFPError> additionalErrors, SourceWorkspaceType sourceWorkspaceType)
		{
			List<EFPTotal> totals = new List<EFPTotal>();
			
			// For example, "US-OH" yields "OH".
			var stateAbbr = eFiling.Jurisdiction.Substring(3, 2);
	
			foreach (Dictionary<string, object> row in dataProvider.CompaniesForState(stateAbbr))
			{
				var companyId = row.GetString("CompanyID");
				var companyName = row.GetString("CompanyName");
				var totalEmployees = dataProvider.TotalEmployeesForState(companyId, stateAbbr);
				var annualStateWages = dataProvider.TotalEmployeesForStateColumn(companyId, stateAbbr, "AnnualStateWages");
				var totalStateTaxWithheld = dataProvider.TotalEmployeesForStateColumn(companyId, stateAbbr, "AnnualStateTaxWithheld");
	
				totals.Add(new EFPTotal("Total Employees", totalEmployees, companyId, TotalType.TotalEmployees));
				totals.Add(new EFPTotal("Annual State Wages", annualStateWages, companyId, TotalType.CAStateDisability));
				totals.Add(new EFPTotal("Annual State Tax Withheld", totalStateTaxWithheld, companyId, TotalType.NetPayrollTax));
				
				// For DMF workspaces no payments are read and no mismatch error can be raised,
				// which leaves three totals per company.
				if (sourceWorkspaceType != SourceWorkspaceType.DMF)
				{
					var annualStatePaymentsMade = dataProvider.TotalPaymentHistory(companyId, eFiling.Jurisdiction, "Withholding", null);
					totals.Add(new EFPTotal("Annual State Payments Made", annualStatePaymentsMade, companyId, TotalType.IN_StateWithholdingTaxAndLocalTax));
					// Only state withholding is compared with payments here.
					ValidationHelper.ValidatePaymentsEqualLiabilities(totalStateTaxWithheld, annualStatePaymentsMade, additionalErrors, companyName);
				}
			}
			
			return totals;
		}
	}
}
