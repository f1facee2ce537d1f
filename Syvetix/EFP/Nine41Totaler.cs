/*
 * Produces the 941 withholding totals for IRS filings in the US jurisdiction. It adds one labelled
 * EFPTotal per figure for each company that carries a "Total941Wages" entry. GetTotals copies
 * twelve values straight from the company record with no arithmetic. Two are read as integers (the
 * employee and COBRA recipient counts) and the rest as decimals, each tagged with the company id
 * and a TotalType.
 */
using System;
using System.Collections.Generic;
using Syvetix.EFP.EFPCommon;
using Syvetix.EFP.EFPCommon.EFPWebServiceSpace;

namespace Syvetix.EFP
{
	public class Nine41Totaler : IEFPTotaler
	{
		public bool SupportsSubmissionType(SubmissionType submissionType)
		{
			return submissionType == SubmissionType.IRS;
		}

		public bool SupportsAtlasType(string atlasType)
		{
			// Exact, case-sensitive match, so only "Withholding" selects this totaler.
			return atlasType == "Withholding";
		}

		public bool SupportsJurisdiction(string jurisdiction)
		{
			return jurisdiction == "US";
		}

		public int Priority
		{
			get { return 1; }
		}

		public List<EFPTotal> GetTotals(IDataProvider dataProvider, FilingInfo eFiling, DateTime reportingPeriodStart, DateTime reportingPeriodEnd, List<EFPTotal> totalsFromCreator, List<EFPError> additionalErrors, SourceWorkspaceType sourceWorkspaceType)
		{
			var totals = new List<EFPTotal>();
			foreach (var company in dataProvider.Companies)
			{
				var companyId = (string) company["CompanyID"];
				// The gate tests only the wages key. The other eleven fields below are read
				// without their own check, and companies without the key contribute nothing.
				if (company.ContainsKey("Total941Wages"))
				{
					// Counts go through GetInt while money amounts go through GetDecimal, and both
					// become EFPTotal rows built the same way.
					totals.Add(new EFPTotal("Total Employees", company.GetInt("Total941Employees"), companyId, TotalType.NumberOfEmployees));
					totals.Add(new EFPTotal("Total 941 Wages", company.GetDecimal("Total941Wages"), companyId, TotalType.Employer941totalWages));
					totals.Add(new EFPTotal("Total 941 Income Tax Withheld", company.GetDecimal("Total941IncomeTaxWithheld"), companyId, TotalType.Employer941totalTaxesWithheld));
					totals.Add(new EFPTotal("Social Security Wages", company.GetDecimal("TaxableSocialSecurityWages"), companyId, TotalType.Employer941taxableSocialSecurityWages));
					totals.Add(new EFPTotal("Social Security Tips", company.GetDecimal("TaxableSocialSecurityTips"), companyId, TotalType.Employer941taxableSocialSecurityTips));
					totals.Add(new EFPTotal("Medicare Wages", company.GetDecimal("TaxableMedicareWagesTips"), companyId, TotalType.Employer941taxableMedicareWagesAndTips));
					totals.Add(new EFPTotal("Medicare Wages Subject to Additional Tax", company.GetDecimal("AdditionalTaxableMedicareWagesTips"), companyId, TotalType.Employer941AdditionalTaxableMedicareWages));
					// The three month liabilities are passed on as read. They are not summed or
					// compared with any other figure here.
					totals.Add(new EFPTotal("Month 1 Liability", company.GetDecimal("FirstMonthLiability"), companyId, TotalType.FirstMonthLiability));
					totals.Add(new EFPTotal("Month 2 Liability", company.GetDecimal("SecondMonthLiability"), companyId, TotalType.SecondMonthLiability));
					totals.Add(new EFPTotal("Month 3 Liability", company.GetDecimal("ThirdMonthLiability"), companyId, TotalType.ThirdMonthLiability));
					totals.Add(new EFPTotal("Cobra Payments", company.GetDecimal("CobraPayments"), companyId, TotalType.Employer941NET_Cobra_Premium));
					totals.Add(new EFPTotal("Cobra Recipients", company.GetInt("TotalCobraRecipients"), companyId, TotalType.Employer941cobraCount));
				}
			}

			// Returns an empty list when no company has the wages key.
			return totals;
		}
	}
}
