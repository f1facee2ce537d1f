/*
 * Builds Pennsylvania Local Services totals for create-file and filing-and-payment submissions in
 * any "US-PA-" jurisdiction. GetTotals walks the companies the provider lists for PA locals and
 * keeps only the first row for each company. For each company it asks the provider for an employee
 * count, wages and withheld tax, filtered to the filing's jurisdiction and the "Local Services"
 * tax. The filing's DefaultFrequency decides whether monthly or quarterly columns feed the three
 * totals each company adds, and which TotalType codes they carry. No payment check runs and no
 * error is added here.
 */
namespace Syvetix.EFP
{
	using Syvetix.EFP.EFPCommon.EFPWebServiceSpace;//FilingInfo
	using System;
	using System.Collections.Generic;
	
	public class PA_LocalServicesTotaler : IEFPTotaler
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
			return atlasType == "Local Services";
		}
	
		public bool SupportsJurisdiction(string jurisdiction)
		{
			// Matches local jurisdictions only; a bare "US-PA" has no trailing dash and is not
			// matched.
			return jurisdiction.StartsWith("US-PA-");
		}
	
		public int Priority
		{
			get { return 2; }
		}
	
		public List<EFPTotal> GetTotals(IDataProvider dataProvider, FilingInfo eFiling, DateTime reportingPeriodStart, DateTime reportingPeriodEnd, List<EFPTotal> totalsFromCreator, List<EFPError> additionalErrors, SourceWorkspaceType sourceWorkspaceType)
		{
			List<EFPTotal> totals = new List<EFPTotal>();
			
			// The state is fixed rather than cut from the jurisdiction; every jurisdiction
			// accepted by SupportsJurisdiction starts with "US-PA-".
			var stateAbbr = "PA";
			
			// Holds the company IDs already handled; Contains scans the list, so each check is
			// linear in the number of companies seen so far.
			List<string> companies = new List<string>();
			
			// A company is listed once for each of its locals; company IDs seen before are skipped.
			foreach (Dictionary<string, object> row in dataProvider.CompaniesForLocal(stateAbbr, null))
			{
				var companyId = (string)row["CompanyID"];
				if (companies.Contains(companyId))
				{
					continue;
				}
				companies.Add(companyId);
				// This quarterly count uses the same jurisdiction and tax filter as the wage and tax
				// figures.
				var totalEmployees = dataProvider.CountEmployeesForLocalOtherColumn(companyId, stateAbbr, eFiling.Jurisdiction, null, "Local Services", "QuarterlyOtherLocalWages");
				var quarterlyWages = dataProvider.TotalEmployeesForLocalOtherColumn(companyId, stateAbbr, eFiling.Jurisdiction, null, "Local Services", "QuarterlyOtherLocalWages");
				var quarterlyTaxWithheld = dataProvider.TotalEmployeesForLocalOtherColumn(companyId, stateAbbr, eFiling.Jurisdiction, null, "Local Services", "QuarterlyOtherLocalTaxWithheld");
				// Only the exact string "Monthly" takes this branch; any other frequency,
				// including null, falls to the quarterly totals.
				if (eFiling.DefaultFrequency == "Monthly")
				{
					// The monthly path replaces the quarterly count with one taken from the
					// monthly wage column, so the count matches the monthly wages it is reported
					// with.
					totalEmployees = dataProvider.CountEmployeesForLocalOtherColumn(companyId, stateAbbr, eFiling.Jurisdiction, null, "Local Services", "MonthlyOtherLocalWages");
					var monthlyWages = dataProvider.TotalEmployeesForLocalOtherColumn(companyId, stateAbbr, eFiling.Jurisdiction, null, "Local Services", "MonthlyOtherLocalWages");
					var monthlyTaxWithheld = dataProvider.TotalEmployeesForLocalOtherColumn(companyId, stateAbbr, eFiling.Jurisdiction, null, "Local Services", "MonthlyOtherLocalTaxWithheld");
	
					totals.Add(new EFPTotal("Total Employees", totalEmployees, companyId, TotalType.TotalEmployees));
					// Labels are built from the frequency, so "Monthly" yields "Monthly Local
					// Wages"; this branch uses the PaLSTGrossWages and PaLSTWithheldWages codes,
					// while the other branch uses PaLSTTotalWages and PaLSTLiability.
					totals.Add(new EFPTotal(eFiling.DefaultFrequency + " Local Wages", monthlyWages, companyId, TotalType.PaLSTGrossWages));
					totals.Add(new EFPTotal(eFiling.DefaultFrequency + " Local Tax Withheld", monthlyTaxWithheld, companyId, TotalType.PaLSTWithheldWages));
				}
				else
				{
					totals.Add(new EFPTotal("Total Employees", totalEmployees, companyId, TotalType.TotalEmployees));
					// With a null DefaultFrequency the label comes out as " Local Wages", because
					// string concatenation treats null as empty.
					totals.Add(new EFPTotal(eFiling.DefaultFrequency + " Local Wages", quarterlyWages, companyId, TotalType.PaLSTTotalWages));
					totals.Add(new EFPTotal(eFiling.DefaultFrequency + " Local Tax Withheld", quarterlyTaxWithheld, companyId, TotalType.PaLSTLiability));
				}
			}
	
			return totals;
		}
	
	}
}
