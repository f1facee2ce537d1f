/*
 * Builds Philadelphia quarterly withholding totals for create-file and filing-and-payment
 * submissions in the exact "US-PA-Philadelphia" jurisdiction. GetTotals visits each company the
 * provider lists for that local once. It splits quarterly local wages and withheld tax into
 * resident and non-resident figures, using the local code passed to the provider. It then adds the
 * payment history recorded under the jurisdiction. Each company adds six totals, and its combined
 * withholding is checked against payments, with any mismatch appended to additionalErrors under
 * the company name.
 */
namespace Syvetix.EFP
{
	using Syvetix.EFP.EFPCommon.EFPWebServiceSpace;
	using System;
	using System.Collections.Generic;
	using System.Data;
	
	public class PhiladelphiaWithholdingTotaler : IEFPTotaler
	{
		public bool SupportsSubmissionType(SubmissionType submissionType)
		{
			if (submissionType == SubmissionType.CreateFile ||
				submissionType == SubmissionType.FilingAndPayment)
			{
				return true;
			}
			return false;
		}
	
		public bool SupportsAtlasType(string atlasType)
		{
			if (atlasType == "Withholding")
			{
				return true;
			}
			return false;
		}
	
		public bool SupportsJurisdiction(string jurisdiction)
		{
			if (jurisdiction == "US-PA-Philadelphia")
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
			
			var jurisdiction = eFiling.Jurisdiction;
			// "US-PA-Philadelphia" yields "PA" from characters 3–4.
			var stateAbbr = eFiling.Jurisdiction.Substring(3, 2);
	
			// Rows for a company ID already handled are skipped, so each company's totals and
			// payment check appear at most once even if the provider returns it in several rows.
			List<string> companies = new List<string>();
			foreach (Dictionary<string, object> row in dataProvider.CompaniesForLocal(stateAbbr, jurisdiction))
			{
				var companyId = row.GetString("CompanyID");
				var companyName = row.GetString("CompanyName");
				if (!companies.Contains(companyId))
				{
					companies.Add(companyId);
					// The employee count is limited to the Philadelphia local, covering both local
					// codes used below.
					var totalEmployees = dataProvider.CountEmployeesForLocalColumn(companyId, stateAbbr, "US-PA-Philadelphia", null, "QuarterlyLocalWages");
					// Resident figures use the city/school-district local code and non-resident
					// figures use the county local code; the wage and tax queries use the same
					// pairing.
					var residentLocalWages = dataProvider.TotalEmployeesForLocalColumn(companyId, stateAbbr, "US-PA-Philadelphia", "US-PA-PhiladelphiaCitySchoolDistrict/PhiladlephiaCity", "QuarterlyLocalWages");
					var nonResidentLocalWages = dataProvider.TotalEmployeesForLocalColumn(companyId, stateAbbr, "US-PA-Philadelphia", "US-PA-Philadelphia(PhilCounty)", "QuarterlyLocalWages");
					var residentLocalTaxWithheld = dataProvider.TotalEmployeesForLocalColumn(companyId, stateAbbr, "US-PA-Philadelphia", "US-PA-PhiladelphiaCitySchoolDistrict/PhiladlephiaCity", "QuarterlyLocalTaxWithheld");
					var nonResidentLocalTaxWithheld = dataProvider.TotalEmployeesForLocalColumn(companyId, stateAbbr, "US-PA-Philadelphia", "US-PA-Philadelphia(PhilCounty)", "QuarterlyLocalTaxWithheld");
					// No source workspace type is excluded, so payments are read and checked even
					// for DMF workspaces.
					var localPaymentsMade = dataProvider.TotalPaymentHistory(companyId, jurisdiction, "Withholding", null);
	
					totals.Add(new EFPTotal("Total Employees", totalEmployees, companyId, TotalType.TotalEmployees));
					totals.Add(new EFPTotal("Quarterly Local Wages (Resident)", residentLocalWages, companyId, TotalType.StateUIWages));
					totals.Add(new EFPTotal("Quarterly Local Wages (Non-Resident)", nonResidentLocalWages, companyId, TotalType.StateUIWages));
					totals.Add(new EFPTotal("Quarterly Local Tax Withheld (Resident)", residentLocalTaxWithheld, companyId, TotalType.StateUIWages));
					totals.Add(new EFPTotal("Quarterly Local Tax Withheld (Non-Resident)", nonResidentLocalTaxWithheld, companyId, TotalType.StateUIWages));
					totals.Add(new EFPTotal("Quarterly Local Payments Made", localPaymentsMade, companyId, TotalType.NJTaxLiability));
	
					// Resident and non-resident withholding are summed before the comparison; for
					// example, 300 resident plus 200 non-resident must match 500 in payments, or
					// an error is added.
					ValidationHelper.ValidatePaymentsEqualLiabilities(nonResidentLocalTaxWithheld + residentLocalTaxWithheld, localPaymentsMade, additionalErrors, companyName);
				}
			}
	
			return totals;
		}
	}
}
