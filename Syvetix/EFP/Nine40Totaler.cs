/*
 * Turns per-company unemployment (FUTA) figures into a flat list of labelled 940 box totals for
 * IRS filings in the US jurisdiction. GetTotals walks dataProvider.Companies and skips any company
 * without a "TotalPayments" entry. For each remaining company it reads raw amounts from the
 * company record, derives taxable wages, total liability, the adjustment sum and the balance, and
 * appends one EFPTotal per box tagged with the company id. The three Supports methods and Priority
 * only report what this totaler handles and hold no state. GetTotals builds a new list on each
 * call.
 */
using System;
using System.Collections.Generic;
using Syvetix.EFP.EFPCommon;
using Syvetix.EFP.EFPCommon.EFPWebServiceSpace;

namespace Syvetix.EFP
{
	public class Nine40Totaler : IEFPTotaler
	{
		public bool SupportsSubmissionType(SubmissionType submissionType)
		{
			return submissionType == SubmissionType.IRS;
		}

		/// <summary>
		/// Uses ordinal, case-sensitive string equality, so "unemployment" or null return false.
		/// </summary>
		public bool SupportsAtlasType(string atlasType)
		{
			return atlasType == "Unemployment";
		}

		public bool SupportsJurisdiction(string jurisdiction)
		{
			return jurisdiction == "US";
		}

		public int Priority
		{
			get { return 1; }
		}

		public List<EFPTotal> GetTotals(IDataProvider dataProvider, FilingInfo eFiling, DateTime reportingPeriodStart,
			DateTime reportingPeriodEnd, List<EFPTotal> totalsFromCreator, System.Collections.Generic.List<EFPError> additionalErrors, SourceWorkspaceType sourceWorkspaceType)
		{
			var totals = new List<EFPTotal>();

			foreach (var company in dataProvider.Companies)
			{
				var companyId = (string) company["CompanyID"];

				// A company lacking this key adds no rows at all, not even zero rows. Every other
				// figure is read only inside this branch.
				if (company.ContainsKey("TotalPayments"))
				{
					var totalPayments = company.GetDecimal("TotalPayments");
					var exemptPayments = company.GetDecimal("ExemptPayments");
					var paymentsMoreThan7000 = company.GetDecimal("PaymentsMoreThan7000");
					// Taxable wages are total payments minus the part above the wage limit and the
					// exempt part. For example, 50000 total, 2000 exempt and 30000 over the limit
					// give 50000 - (30000 + 2000) = 18000.
					var taxableFutaWages = totalPayments - (paymentsMoreThan7000 + exemptPayments);
					var quarter1FutaTaxLiability = company.GetDecimal("QuarterFUTALiability1");
					var quarter2FutaTaxLiability = company.GetDecimal("QuarterFUTALiability2");
					var quarter3FutaTaxLiability = company.GetDecimal("QuarterFUTALiability3");
					var quarter4FutaTaxLiability = company.GetDecimal("QuarterFUTALiability4");
					var totalFutaTaxLiability = quarter1FutaTaxLiability +
							quarter2FutaTaxLiability +
							quarter3FutaTaxLiability +
							quarter4FutaTaxLiability;
					var totalFutaDeposits = company.GetDecimal("TotalDeposits");
					// Both differences are computed for every company, but at most one is added
					// below, and only when it is positive.
					var balanceDue = totalFutaTaxLiability - totalFutaDeposits;
					var overPayment = totalFutaDeposits - totalFutaTaxLiability;
					var futaTaxIncrease = company.GetDecimal("FUTATaxAllIncrease");
					var futaTaxSomeIncrease = company.GetDecimal("FUTATaxSomeIncrease");
					// The credit reduction comes from the provider by company id, not from the
					// company record. It joins the two increase fields in the adjustment sum.
					var futaTaxCreditReduction = dataProvider.Total940StateCreditReductionColumn(companyId, "CreditReduction");
					var totalFutaTaxAdjustment = futaTaxIncrease + futaTaxSomeIncrease + futaTaxCreditReduction;

					totals.Add(new EFPTotal("Total Payments (Box 3)", totalPayments, companyId, TotalType.Employer940totalPayments));
					totals.Add(new EFPTotal("Exempt Payments (Box 4)", exemptPayments, companyId, TotalType.Employer940exemptPayments));
					totals.Add(new EFPTotal("Payments Over Wage Limit (Box 5)", paymentsMoreThan7000, companyId, TotalType.Employer940paymentsOverAmount));
					totals.Add(new EFPTotal("Taxable Futa Wages (Box 7)", taxableFutaWages, companyId, TotalType.Employer940taxableWages));
					totals.Add(new EFPTotal("Adjustments to Futa Tax (Box 9 + 10 + 11)", totalFutaTaxAdjustment, companyId, TotalType.Employer940taxAdjustments));
					totals.Add(new EFPTotal("Quarter 1 Futa Tax Liability (Box 16a)", quarter1FutaTaxLiability, companyId, TotalType.Employer940quarterLiability1));
					totals.Add(new EFPTotal("Quarter 2 Futa Tax Liability (Box 16b)", quarter2FutaTaxLiability, companyId, TotalType.Employer940quarterLiability2));
					totals.Add(new EFPTotal("Quarter 3 Futa Tax Liability (Box 16c)", quarter3FutaTaxLiability, companyId, TotalType.Employer940quarterLiability3));
					totals.Add(new EFPTotal("Quarter 4 Futa Tax Liability (Box 16d)", quarter4FutaTaxLiability, companyId, TotalType.Employer940quarterLiability4));
					totals.Add(new EFPTotal("Total Futa Tax Liability (Box 12,17)", totalFutaTaxLiability, companyId, TotalType.Employer940totalLiability));
					totals.Add(new EFPTotal("Total Futa Deposits (Box 13)", totalFutaDeposits, companyId, TotalType.Employer940totalDeposits));

					// When liability equals deposits, neither Balance Due nor Overpayment is
					// added, so each company yields 11 or 12 rows. For example, liability 1080 and
					// deposits 1000 add Balance Due 80, while deposits of 1100 would add
					// Overpayment 20.
					if (totalFutaTaxLiability > totalFutaDeposits)
					{
						totals.Add(new EFPTotal("Balance Due (Box 14)", balanceDue, companyId, TotalType.Employer940totalBalanceDue));
					}
					else if (totalFutaDeposits > totalFutaTaxLiability)
					{
						totals.Add(new EFPTotal("Overpayment (Box 15)", overPayment, companyId, TotalType.Employer940balanceOverpayment));
					}
				}
			}

			return totals;
		}
	}
}
