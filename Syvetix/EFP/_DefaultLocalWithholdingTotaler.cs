/*
 * Builds quarterly or monthly local withholding totals per company for a local jurisdiction and
 * checks withheld tax against payments. Company rows from CompaniesForLocal are deduplicated by
 * ID. For each new company the jurisdiction's payment history is summed once, then the filing's
 * DefaultFrequency picks the monthly or quarterly columns. When the state code is "PA", the count
 * and sums are run again through the PA-specific queries and overwrite the plain results. Four
 * totals are added per company, and the withheld figure from the chosen branch is checked against
 * payments, with mismatches appended to additionalErrors.
 */
namespace Syvetix.EFP
{
	using Syvetix.EFP.EFPCommon.EFPWebServiceSpace;
	using System;
	using System.Collections.Generic;
	using System.Data;
	using System.Linq;
	
	/// <summary>
	/// Fallback quarterly or monthly local withholding totals for any "US-" jurisdiction longer
	/// than a state code.
	/// </summary>
	public class _DefaultLocalWithholdingTotaler : IEFPTotaler
	{
		/// <summary>
		/// Accepts CreateFile and FilingAndPayment; anything else returns false.
		/// </summary>
		public bool SupportsSubmissionType(SubmissionType submissionType)
		{
			if (submissionType == SubmissionType.CreateFile ||
				submissionType == SubmissionType.FilingAndPayment)
			{
				return true;
			}
			return false;
		}
	
		/// <summary>
		/// Only the exact "Withholding" type matches; "Annual Withholding" filings do not.
		/// </summary>
		public bool SupportsAtlasType(string atlasType)
		{
			if (atlasType == "Withholding")
			{
				return true;
			}
			return false;
		}
	
		/// <summary>
		/// A length above five means there is text after the state code, so "US-OH-Columbus" passes
		/// while "US-OH" fails; a null jurisdiction throws NullReferenceException.
		/// </summary>
		public bool SupportsJurisdiction(string jurisdiction)
		{
			if (jurisdiction.StartsWith("US-") && jurisdiction.Length > 5)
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
			
			// The jurisdiction is passed unchanged to every query, including for PA locals.
			var jurisdiction = eFiling.Jurisdiction;
			var stateAbbr = eFiling.Jurisdiction.Substring(3, 2);
	
			// Holds the IDs already totalled; List.Contains scans it linearly for each row.
			List<string> companies = new List<string>();
			
			// Companies are found for this local; company IDs seen before are skipped.
			foreach (Dictionary<string, object> row in dataProvider.CompaniesForLocal(stateAbbr, jurisdiction))
			{
				var companyId = row.GetString("CompanyID");
				var companyName = row.GetString("CompanyName");
				if (!companies.Contains(companyId))
				{
					companies.Add(companyId);
					// Payments are summed for this jurisdiction only and compared against this
					// local's tax.
					var localPaymentsMade = dataProvider.TotalPaymentHistory(companyId, jurisdiction, "Withholding", null);
					// Both branches assign it, as C# definite assignment requires before the check
					// reads it.
					decimal localTaxWithheld;
	
					// Any frequency other than "Monthly", including null, is treated as quarterly.
					if (eFiling.DefaultFrequency == "Monthly")
					{
						// The count query runs against the wage column, with the same jurisdiction
						// and null local-code filter as the sums.
						var totalEmployees = dataProvider.CountEmployeesForLocalColumn(companyId, stateAbbr, jurisdiction, null, "MonthlyLocalWages");
						var monthlyLocalWages = dataProvider.TotalEmployeesForLocalColumn(companyId, stateAbbr, jurisdiction, null, "MonthlyLocalWages");
						var monthlyLocalTaxWithheld = dataProvider.TotalEmployeesForLocalColumn(companyId, stateAbbr, jurisdiction, null, "MonthlyLocalTaxWithheld");
						
						// An exact, case-sensitive match on the two-letter code taken from the
						// jurisdiction.
						if (stateAbbr == "PA")
						{
							// For PA the monthly figures are replaced by the PA queries filtered to
							// this jurisdiction, as in the quarterly PA branch below.
							totalEmployees = dataProvider.CountEmployeesForLocalPAColumn(companyId, stateAbbr, jurisdiction, null, "MonthlyLocalWages");
							monthlyLocalWages = dataProvider.TotalEmployeesForLocalPAColumn(companyId, stateAbbr, jurisdiction, null, "MonthlyLocalWages");
							monthlyLocalTaxWithheld = dataProvider.TotalEmployeesForLocalPAColumn(companyId, stateAbbr, jurisdiction, null, "MonthlyLocalTaxWithheld");
						}
	
						// Labels start with the frequency text, so this branch yields "Monthly
						// Local Wages" and "Monthly Local Tax Withheld".
						totals.Add(new EFPTotal("Total Employees", totalEmployees, companyId, TotalType.TotalEmployees));
						totals.Add(new EFPTotal(eFiling.DefaultFrequency + " Local Wages", monthlyLocalWages, companyId, TotalType.PaLSTGrossWages));
						totals.Add(new EFPTotal(eFiling.DefaultFrequency + " Local Tax Withheld", monthlyLocalTaxWithheld, companyId, TotalType.PaLSTWithheldWages));
						// The payments total type differs by frequency: NJChildSupport here and
						// NJTaxLiability in the quarterly branch.
						totals.Add(new EFPTotal(eFiling.DefaultFrequency + " Local Payments Made", localPaymentsMade, companyId, TotalType.NJChildSupport));
						// For PA this is the PA-query figure, because the overwrite above has
						// already run.
						localTaxWithheld = monthlyLocalTaxWithheld;
					}
					else
					{
						// A null DefaultFrequency lands here, and string concatenation turns null
						// into empty text, giving labels such as " Local Wages".
						var totalEmployees = dataProvider.CountEmployeesForLocalColumn(companyId, stateAbbr, jurisdiction, null, "QuarterlyLocalWages");
						var quarterlyLocalWages = dataProvider.TotalEmployeesForLocalColumn(companyId, stateAbbr, jurisdiction, null, "QuarterlyLocalWages");
						var quarterlyLocalTaxWithheld = dataProvider.TotalEmployeesForLocalColumn(companyId, stateAbbr, jurisdiction, null, "QuarterlyLocalTaxWithheld");
						
						if (stateAbbr == "PA")
						{
							// The same PA override as in the monthly branch, using the quarterly
							// columns.
							totalEmployees = dataProvider.CountEmployeesForLocalPAColumn(companyId, stateAbbr, jurisdiction, null, "QuarterlyLocalWages");
							quarterlyLocalWages = dataProvider.TotalEmployeesForLocalPAColumn(companyId, stateAbbr, jurisdiction, null, "QuarterlyLocalWages");
							quarterlyLocalTaxWithheld = dataProvider.TotalEmployeesForLocalPAColumn(companyId, stateAbbr, jurisdiction, null, "QuarterlyLocalTaxWithheld");
						}
	
						totals.Add(new EFPTotal("Total Employees", totalEmployees, companyId, TotalType.TotalEmployees));
						totals.Add(new EFPTotal(eFiling.DefaultFrequency + " Local Wages", quarterlyLocalWages, companyId, TotalType.PaLSTTotalWages));
						totals.Add(new EFPTotal(eFiling.DefaultFrequency + " Local Tax Withheld", quarterlyLocalTaxWithheld, companyId, TotalType.PaLSTLiability));
						totals.Add(new EFPTotal(eFiling.DefaultFrequency + " Local Payments Made", localPaymentsMade, companyId, TotalType.NJTaxLiability));
						localTaxWithheld = quarterlyLocalTaxWithheld;
					}
					
					// Whichever frequency branch ran supplies the liability for the payment check.
					ValidationHelper.ValidatePaymentsEqualLiabilities(localTaxWithheld, localPaymentsMade, additionalErrors, companyName);
				}
			}
	
			// The list is empty when no company rows come back, and no check runs in that case.
			return totals;
		}
	}
}
