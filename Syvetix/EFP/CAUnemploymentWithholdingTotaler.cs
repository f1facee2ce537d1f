/*
 * Builds the per-company totals for the California combined unemployment and withholding return
 * and checks each company's payments against its liabilities. The three Supports methods decide
 * which filings reach this totaler: CreateFile or FilingAndPayment submissions, the
 * "Unemployment-Withholding" type and exactly "US-CA". GetTotals takes the state code from the
 * jurisdiction and walks every company row the provider returns for that state. For each row it
 * runs the employee, liability and payment queries and adds eighteen labelled totals. Any payment
 * mismatch is appended to the shared additionalErrors list.
 */
namespace Syvetix.EFP
{
	using Syvetix.EFP.EFPCommon.EFPWebServiceSpace;
	using System;
	using System.Collections.Generic;
	using System.Data;
	
	/// <summary>
	/// California quarterly totals for the combined unemployment and withholding return.
	/// </summary>
	public class CAUnemploymentWithholdingTotaler : IEFPTotaler
	{
		/// <summary>
		/// Only two submission types are accepted; every other value falls through to false.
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
		/// This is an exact, case-sensitive match; a null atlasType compares unequal and returns
		/// false.
		/// </summary>
		public bool SupportsAtlasType(string atlasType)
		{
			if (atlasType == "Unemployment-Withholding")
			{
				return true;
			}
			return false;
		}
	
		/// <summary>
		/// Only the bare state code matches, so a local jurisdiction that starts with "US-CA-" is
		/// rejected here.
		/// </summary>
		public bool SupportsJurisdiction(string jurisdiction)
		{
			if (jurisdiction == "US-CA")
			{
				return true;
			}
			return false;
		}
	
		/// <summary>
		/// A fixed value of 3, the same value the fallback totalers in this namespace return.
		/// </summary>
		public int Priority
		{
			get { return 3; }
		}
	
		public List<EFPTotal> GetTotals(IDataProvider dataProvider, FilingInfo eFiling, DateTime reportingPeriodStart, DateTime reportingPeriodEnd, List<EFPTotal> totalsFromCreator, List<EFPError> additionalErrors, SourceWorkspaceType sourceWorkspaceType)
		{
			List<EFPTotal> totals = new List<EFPTotal>();
			
			// Characters 3-4 give the state code, so "US-CA" becomes "CA"; a jurisdiction shorter
			// than five characters throws ArgumentOutOfRangeException.
			var stateAbbr = eFiling.Jurisdiction.Substring(3, 2);
	
			// Company rows are not deduplicated, so a company returned on two rows adds two full
			// sets of totals and runs two payment checks.
			foreach (Dictionary<string, object> row in dataProvider.CompaniesForState(stateAbbr))
			{
				var companyId = row.GetString("CompanyID");
				var companyName = row.GetString("CompanyName");
				// The SUTA rate is read from the company row and reported as is, with no
				// calculation applied.
				var sutaTaxRate = row.GetDecimal("SutaTaxRate");
				// Read once into a variable because it feeds both the State Tax Withheld total and
				// the payment check below.
				var quarterlyStateTaxWithheld = dataProvider.TotalEmployeesForStateColumn(companyId, stateAbbr, "QuarterlyStateTaxWithheld");
				var totalPaymentsMadeWithholding = dataProvider.TotalPaymentHistory(companyId, eFiling.Jurisdiction, "Withholding", null);
				// The employer unemployment liability is reused for the Suta Tax Liability total
				// and for the check.
				var totalLiabilityUnemployment = dataProvider.TotalLiability(companyId, eFiling.Jurisdiction, "Unemployment", "Employer");
				var totalPaymentsMadeUnemployment = dataProvider.TotalPaymentHistory(companyId, eFiling.Jurisdiction, "Unemployment", null);
				// The Withholding/Disability liability is reported as Disability Tax Withheld and
				// also counts toward the liability side of the check.
				var disabilityTaxLiability = dataProvider.TotalLiability(companyId, eFiling.Jurisdiction, "Withholding", "Disability");
				// Despite the variable name, this is the Employment Training Tax liability under
				// Unemployment, labelled ETT below.
				var sdiLiability = dataProvider.TotalLiability(companyId, eFiling.Jurisdiction, "Unemployment", "Employment Training Tax");
	
				// Several totals share TotalType.StateUIWages (this one, ETT and both disability
				// figures), so only their labels tell them apart.
				totals.Add(new EFPTotal("Total Employees", dataProvider.TotalEmployeesForState(companyId, stateAbbr), companyId, TotalType.StateUIWages));
				totals.Add(new EFPTotal("Unemployment Tax Rate", sutaTaxRate, companyId, TotalType.FreeTextField4));
				totals.Add(new EFPTotal("Quarterly Suta Wages", dataProvider.TotalEmployeesForStateColumn(companyId, stateAbbr, "QuarterlySutaWages"), companyId, TotalType.FreeTextField1));
				totals.Add(new EFPTotal("Quarterly Suta Taxable Wages", dataProvider.TotalEmployeesForStateColumn(companyId, stateAbbr, "QuarterlyTaxableWages"), companyId, TotalType.FreeTextField3));
				totals.Add(new EFPTotal("Quarterly Suta Excess Wages", dataProvider.TotalEmployeesForStateColumn(companyId, stateAbbr, "QuarterlySutaExcessWages"), companyId, TotalType.FreeTextField2));
				totals.Add(new EFPTotal("Quarterly Suta Tax Liability", totalLiabilityUnemployment, companyId, TotalType.FreeTextField5));
				totals.Add(new EFPTotal("Quarterly ETT Tax Liability", sdiLiability, companyId, TotalType.StateUIWages));
				// UI payments here and state payments further down both use FreeTextField6.
				totals.Add(new EFPTotal("Quarterly UI Payments Made", totalPaymentsMadeUnemployment, companyId, TotalType.FreeTextField6));
				// Hours and weeks are cut to whole numbers, so the fractional part is dropped.
				totals.Add(new EFPTotal("Hours Worked", (int)dataProvider.TotalEmployeesForStateColumn(companyId, stateAbbr, "HoursWorked"), companyId, TotalType.Nebraska556));
				totals.Add(new EFPTotal("Weeks Worked", (int)dataProvider.TotalEmployeesForStateColumn(companyId, stateAbbr, "WeeksWorked"), companyId, TotalType.FreeTextField7));
				// The three counts are employees flagged as working on the 12th of each month of
				// the quarter.
				totals.Add(new EFPTotal("Worked On 12th 1", dataProvider.CountEmployeesForStateColumn(companyId, stateAbbr, "WorkedOn12th1", null), companyId, TotalType.TexasJobSearchRequired));
				totals.Add(new EFPTotal("Worked On 12th 2", dataProvider.CountEmployeesForStateColumn(companyId, stateAbbr, "WorkedOn12th2", null), companyId, TotalType.TnQ1FormImSerialNumber));
				totals.Add(new EFPTotal("Worked On 12th 3", dataProvider.CountEmployeesForStateColumn(companyId, stateAbbr, "WorkedOn12th3", null), companyId, TotalType.TxEmpWithheldAmount));
				totals.Add(new EFPTotal("Quarterly State Wages", dataProvider.TotalEmployeesForStateColumn(companyId, stateAbbr, "QuarterlyStateWages"), companyId, TotalType.QuarterlyStateWages));
				totals.Add(new EFPTotal("Quarterly State Tax Withheld", quarterlyStateTaxWithheld, companyId, TotalType.InCreditAmountPaid));
				// Disability wages use TotalSubjectWages with the same Withholding/Disability
				// filter as the disability liability, and they are not part of the check.
				totals.Add(new EFPTotal("Quarterly Disability Wages", dataProvider.TotalSubjectWages(companyId, eFiling.Jurisdiction, "Withholding", "Disability"), companyId, TotalType.StateUIWages));
				totals.Add(new EFPTotal("Quarterly Disability Tax Withheld", disabilityTaxLiability, companyId, TotalType.StateUIWages));
				totals.Add(new EFPTotal("Quarterly State Payments Made", totalPaymentsMadeWithholding, companyId, TotalType.FreeTextField6));
	
				// All four liabilities (state withholding, disability, unemployment and ETT) must
				// equal the withholding and unemployment payments combined. For example,
				// 500+100+200+20 needs 820 paid in total.
				ValidationHelper.ValidatePaymentsEqualLiabilities(quarterlyStateTaxWithheld + disabilityTaxLiability + totalLiabilityUnemployment + sdiLiability, totalPaymentsMadeWithholding + totalPaymentsMadeUnemployment, additionalErrors, companyName);
			}
	
			// With no company rows the list is empty and this method adds nothing to
			// additionalErrors.
			return totals;
		}
	}
}
