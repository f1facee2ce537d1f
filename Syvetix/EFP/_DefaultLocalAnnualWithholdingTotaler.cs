/*
 * Builds annual local withholding totals for create-file and filing-and-payment submissions in
 * local jurisdictions, meaning a "US-" prefix followed by more than a two-letter state. GetTotals
 * lists companies for the local and visits each once. For each it reports the employee count,
 * annual local wages and tax withheld, four quarterly withholding figures, and local payments
 * made. The quarterly figures and the payments subtract the company's federal ("US") withholding
 * liability and payments from the amounts the provider returns for the local jurisdiction. A
 * mismatch between annual local withholding and these net payments is appended to
 * additionalErrors.
 */
namespace Syvetix.EFP
{
	using Syvetix.EFP.EFPCommon.EFPWebServiceSpace;
	using System;
	using System.Collections.Generic;
	using System.Data;
	using System.Linq;
	
	public class _DefaultLocalAnnualWithholdingTotaler : IEFPTotaler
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
			if (atlasType == "Annual Withholding")
			{
				return true;
			}
			return false;
		}
	
		public bool SupportsJurisdiction(string jurisdiction)
		{
			// Anything longer than "US-XX", such as "US-PA-Philadelphia", matches; a bare state
			// code does not.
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
			
			var jurisdiction = eFiling.Jurisdiction;
			var stateAbbr = eFiling.Jurisdiction.Substring(3, 2);
	
			// For Pennsylvania locals other than Philadelphia, the filing keeps its own
			// jurisdiction only when FriendlyName contains "Non-Combined"; a null FriendlyName
			// counts as not containing it.
			if (jurisdiction.StartsWith("US-PA-") && jurisdiction != "US-PA-Philadelphia")
			{
				if (!(eFiling.FriendlyName ?? "").Contains("Non-Combined"))
				{
					// From here on, null is passed as the local to every provider call, including
					// the company list, the payment history and the liability queries.
					jurisdiction = null;
				}
			}
	
			// Company IDs already handled; later rows for the same company are skipped, so each
			// company is totaled once.
			List<string> companies = new List<string>();
			foreach (Dictionary<string, object> row in dataProvider.CompaniesForLocal(stateAbbr, jurisdiction))
			{
				var companyId = row.GetString("CompanyID");
				var companyName = row.GetString("CompanyName");
				if (!companies.Contains(companyId))
				{
					companies.Add(companyId);
					// Quarter bounds come only from the year of reportingPeriodEnd. A period
					// ending in year Y uses Jan 1–Mar 31, Apr 1–Jun 30, Jul 1–Sep 30 and Oct 1–Dec
					// 31 of Y, whatever reportingPeriodStart is.
					var firstQuarterLiability = dataProvider.TotalLiabilityBetweenDates(companyId, "US", "Withholding", null, new DateTime(reportingPeriodEnd.Year, 1, 1), new DateTime(reportingPeriodEnd.Year, 3, 31));
					var secondQuarterLiability = dataProvider.TotalLiabilityBetweenDates(companyId, "US", "Withholding", null, new DateTime(reportingPeriodEnd.Year, 4, 1), new DateTime(reportingPeriodEnd.Year, 6, 30));
					var thirdQuarterLiability = dataProvider.TotalLiabilityBetweenDates(companyId, "US", "Withholding", null, new DateTime(reportingPeriodEnd.Year, 7, 1), new DateTime(reportingPeriodEnd.Year, 9, 30));
					var fourthQuarterLiability = dataProvider.TotalLiabilityBetweenDates(companyId, "US", "Withholding", null, new DateTime(reportingPeriodEnd.Year, 10, 1), new DateTime(reportingPeriodEnd.Year, 12, 31));
					// Federal withholding payments, subtracted from the local payment total below.
					var companyFedPaymentsMade = dataProvider.TotalPaymentHistory(companyId, "US", "Withholding", null);
	
					var totalEmployees = dataProvider.TotalEmployeesForLocal(companyId, stateAbbr, jurisdiction, null);
					var annualLocalWages = dataProvider.TotalEmployeesForLocalColumn(companyId, stateAbbr, jurisdiction, null, "AnnualLocalWages");
					var totalLocalTaxWithheld = dataProvider.TotalEmployeesForLocalColumn(companyId, stateAbbr, jurisdiction, null, "AnnualLocalTaxWithheld");
					// Net local payments are the jurisdiction's withholding payments minus federal
					// ones; for example, 1,500 returned for the local and 1,000 federal give 500.
					var localPaymentsMade = dataProvider.TotalPaymentHistory(companyId, jurisdiction, "Withholding", null) - companyFedPaymentsMade;
	
					// Each quarter's local withholding is the jurisdiction's liability for that
					// quarter minus the federal liability for the same dates; for example, 800
					// minus 600 gives 200.
					var firstQuarterTaxWithheld = dataProvider.TotalLiabilityBetweenDates(companyId, jurisdiction, "Withholding", null, new DateTime(reportingPeriodEnd.Year, 1, 1), new DateTime(reportingPeriodEnd.Year, 3, 31)) - firstQuarterLiability;
					var secondQuarterTaxWithheld = dataProvider.TotalLiabilityBetweenDates(companyId, jurisdiction, "Withholding", null, new DateTime(reportingPeriodEnd.Year, 4, 1), new DateTime(reportingPeriodEnd.Year, 6, 30)) - secondQuarterLiability;
					var thirdQuarterTaxWithheld = dataProvider.TotalLiabilityBetweenDates(companyId, jurisdiction, "Withholding", null, new DateTime(reportingPeriodEnd.Year, 7, 1), new DateTime(reportingPeriodEnd.Year, 9, 30)) - thirdQuarterLiability;
					var fourthQuarterTaxWithheld = dataProvider.TotalLiabilityBetweenDates(companyId, jurisdiction, "Withholding", null, new DateTime(reportingPeriodEnd.Year, 10, 1), new DateTime(reportingPeriodEnd.Year, 12, 31)) - fourthQuarterLiability;
	
					totals.Add(new EFPTotal("Total Employees", totalEmployees, companyId, TotalType.TotalEmployees));
					totals.Add(new EFPTotal("Annual Local Wages", annualLocalWages, companyId, TotalType.CAWages));
					totals.Add(new EFPTotal("First Quarter Tax Withheld", firstQuarterTaxWithheld, companyId, TotalType.StateUIWages));
					totals.Add(new EFPTotal("Second Quarter Tax Withheld", secondQuarterTaxWithheld, companyId, TotalType.StateUIWages));
					totals.Add(new EFPTotal("Third Quarter Tax Withheld", thirdQuarterTaxWithheld, companyId, TotalType.StateUIWages));
					totals.Add(new EFPTotal("Fourth Quarter Tax Withheld", fourthQuarterTaxWithheld, companyId, TotalType.StateUIWages));
					totals.Add(new EFPTotal("Total Annual Local Tax Withheld", totalLocalTaxWithheld, companyId, TotalType.LocalTaxWithheld));
					totals.Add(new EFPTotal("Annual Local Payments Made", localPaymentsMade, companyId, TotalType.StateUIWages));
					
					// The comparison uses the annual withheld column, not the sum of the four
					// quarterly figures, against the net payments computed above; a mismatch is
					// reported under the company name.
					ValidationHelper.ValidatePaymentsEqualLiabilities(totalLocalTaxWithheld, localPaymentsMade, additionalErrors, companyName);
				}
			}
	
			return totals;
		}
	}
}
