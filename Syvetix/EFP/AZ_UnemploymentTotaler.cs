/*
 * Builds the Arizona unemployment totals, one run of EFPTotal lines for each company the data
 * provider lists for "AZ". For each company, GetTotals first settles the rate, taking out the job
 * training rate when a parameter says it is folded in. It then fetches the liabilities by
 * component, computes net and total due, and emits the lines. The JTTLiable parameter decides
 * whether the job training rate and surcharge lines appear, but not whether the surcharge is
 * counted as owed. Each company's total due is checked against its unemployment payments, and
 * mismatches go to additionalErrors.
 */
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
			// Only the exact, case-sensitive "US-AZ" string matches.
			if (jurisdiction == "US-AZ")
			{
				return true;
			}
			return false;
		}
		public int Priority => 1;
		public List<EFPTotal> GetTotals(IDataProvider dataProvider, EFPCommon.EFPWebServiceSpace.FilingInfo eFiling, DateTime reportingPeriodStart, DateTime reportingPeriodEnd, List<EFPTotal> totalsFromCreator, List<EFPError> additionalErrors, SourceWorkspaceType sourceWorkspaceType)
		{
			string jurisdiction = "US-AZ";
			string state = "AZ";
			List<EFPTotal> totals = new List<EFPTotal>();
			// Companies are handled one at a time, and all their lines go into one shared list.
			// With no companies, the list comes back empty.
			foreach (Dictionary<string, object> company in dataProvider.CompaniesForState(state))
			{
				string companyId = (string)company["CompanyID"];
				string companyName = (string)company["CompanyName"];
				decimal sutaTaxRate = company.GetDecimal("SutaTaxRate");
				// These three parameter reads take no company ID, so every company in the loop
				// gets the same values.
				decimal jobTrainingTaxRate = dataProvider.GetEParameterDecimal("JobTrainingTaxRate");
				bool isJttIncludedInSutaRate = dataProvider.GetEParameterBoolean("IsJTTIncludedInSutaRate");
				// When the job training rate is included in the SUTA rate, it is removed so the
				// reported unemployment rate stands alone.
				if (isJttIncludedInSutaRate)
				{
					// For example, a SUTA rate of 2.0 with a job training rate of 0.1 is reported
					// as 1.9. The subtraction runs whether or not the employer is liable for the
					// job training tax.
					sutaTaxRate -= jobTrainingTaxRate;
				}
				bool isJttLiable = dataProvider.GetEParameterBoolean("JTTLiable");
				decimal employerTax = dataProvider.TotalLiability(companyId, jurisdiction, "Unemployment", "Employer");
				// The surcharge is read from its own liability component, apart from the employer
				// tax.
				decimal surcharge = dataProvider.TotalLiability(companyId, jurisdiction, "Unemployment", "Surcharge");
				decimal penalty = dataProvider.TotalLiability(companyId, jurisdiction, "Unemployment", "Penalty");
				decimal interest = dataProvider.TotalLiability(companyId, jurisdiction, "Unemployment", "Interest");
				// A negative stored credit turns positive here and is then subtracted, so it is
				// added to the amount due.
				decimal credit = -dataProvider.TotalLiability(companyId, jurisdiction, "Unemployment", "Credit");
				// The surcharge liability always counts toward the amounts due, even when
				// JTTLiable is false and its rate and amount lines are left out.
				decimal netTaxDue = employerTax + surcharge - credit;
				// For example, employer tax 1000, surcharge 10, penalty 25, interest 5 and a
				// stored credit of -40 (so credit is 40) give a net due of 970 and a total due of
				// 1000.
				decimal totalAmountDue = employerTax + surcharge + penalty + interest - credit;
				decimal totalPaymentHistory = dataProvider.TotalPaymentHistory(companyId, jurisdiction, "Unemployment");
				totals.Add(new EFPTotal("Total Employees", dataProvider.CountEmployeesForStateColumn(companyId, state, "QuarterlySutaWages"), companyId, TotalType.TotalEmployees));
				totals.Add(new EFPTotal("Worked On 12th of Month 1", dataProvider.CountEmployeesForStateColumn(companyId, state, "WorkedOn12th1"), companyId, TotalType.WorkedOn12th1));
				totals.Add(new EFPTotal("Worked On 12th of Month 2", dataProvider.CountEmployeesForStateColumn(companyId, state, "WorkedOn12th2"), companyId, TotalType.WorkedOn12th2));
				totals.Add(new EFPTotal("Worked On 12th of Month 3", dataProvider.CountEmployeesForStateColumn(companyId, state, "WorkedOn12th3"), companyId, TotalType.WorkedOn12th3));
				totals.Add(new EFPTotal("Quarterly Taxable Wages", dataProvider.TotalEmployeesForStateColumn(companyId, state, "QuarterlyTaxableWages"), companyId, TotalType.TaxableWages));
				totals.Add(new EFPTotal("Unemployment Tax Rate", sutaTaxRate, companyId, TotalType.Rate));
				totals.Add(new EFPTotal("Quarterly Suta Tax Liability", employerTax, companyId, TotalType.TaxLiability));
				// The job training lines are emitted only for liable employers. The order of the
				// totals list changes with this flag.
				if (isJttLiable)
				{
					totals.Add(new EFPTotal("Job Training Tax Rate", jobTrainingTaxRate, companyId, TotalType.Rate));
					// The surcharge line shows the fetched liability, not the rate multiplied by
					// the taxable wages.
					totals.Add(new EFPTotal("Job Training Tax Surcharge", surcharge, companyId, TotalType.TaxLiability));
				}
				totals.Add(new EFPTotal("Interest", interest, companyId, TotalType.Payloadfield));
				totals.Add(new EFPTotal("Penalty", penalty, companyId, TotalType.Payloadfield));
				totals.Add(new EFPTotal("Credit", credit, companyId, TotalType.Credit));
				// Unlike the other unemployment totalers shown, the wage and excess wage lines
				// come after the credit line here.
				totals.Add(new EFPTotal("Total Wages Paid", dataProvider.TotalEmployeesForStateColumn(companyId, state, "QuarterlySutaWages"), companyId, TotalType.Wages));
				totals.Add(new EFPTotal("Excess Wages", dataProvider.TotalEmployeesForStateColumn(companyId, state, "QuarterlySutaExcessWages"), companyId, TotalType.ExcessWages));
				totals.Add(new EFPTotal("Net Tax Due", netTaxDue, companyId, TotalType.Payloadfield));
				totals.Add(new EFPTotal("Total Amount Due", totalAmountDue, companyId, TotalType.Payloadfield));
				ValidationHelper.ValidatePaymentsEqualLiabilities(totalAmountDue, totalPaymentHistory, additionalErrors, companyName);
			}
			return totals;
		}
	}
}
