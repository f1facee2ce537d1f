/*
 * Produces Minnesota withholding totals for every company registered for MN, after storing a
 * frequency derived from the reporting dates on eFiling. Each company's lines cover quarterly
 * wages and employee count, tax withheld, deposits made during the reporting period, penalty,
 * interest and credit. They end with a net amount due and annual wage and tax figures read from
 * employee state columns.
 */
using System.Collections.Generic;
using Syvetix.EFP.EFPCommon.EFPWebServiceSpace;
using System;

namespace Syvetix.EFP
{
  public class MN_WithholdingTotaler : IEFPTotaler
  {
    #region IEFPTotaler Members

    public bool SupportsSubmissionType(SubmissionType submissionType)
    {
      return submissionType == SubmissionType.Filing || submissionType == SubmissionType.FilingAndPayment; 
    }

    public bool SupportsAtlasType(string atlasType)
    {
      return atlasType == "Withholding";
    }

    public bool SupportsJurisdiction(string jurisdiction)
    {
      return jurisdiction == "US-MN";
    }

    public int Priority
    {
      get { return 1; }
    }

    public List<EFPTotal> GetTotals(IDataProvider dataProvider, FilingInfo eFiling, DateTime reportingPeriodStart, DateTime reportingPeriodEnd, List<EFPTotal> totalsFromCreator, List<EFPError> additionalErrors, SourceWorkspaceType sourceWorkspaceType)
    {
      List<EFPTotal> totals = new List<EFPTotal>();

      // calculate the DefaultFrequency value based on the reporting period start and end dates
      eFiling.DefaultFrequency = EFPCore.GetFilingFrequencyFromReportingDates(reportingPeriodStart, reportingPeriodEnd);

      foreach (Dictionary<string, object> company in dataProvider.CompaniesForState("MN"))
      {
        string companyID = (string)company["CompanyID"];
				decimal withheld = dataProvider.TotalLiability(companyID, "US-MN", "Withholding", "State Income Tax");
				decimal deposit = dataProvider.TotalPaymentHistoryBetweenDates(companyID, "US-MN", "Withholding", null, reportingPeriodStart, reportingPeriodEnd);
        int empCount = dataProvider.CountEmployeesForStateColumn(companyID, "MN", "QuarterlyStateWages", null);
				// Credit is negated on read, so the Credit line and the subtraction in Total
				// Amount Due use the same sign-flipped value.
				decimal creditAmount = -dataProvider.TotalLiability(companyID, "US-MN", "Withholding", "Credit");
				decimal penaltyAmount = dataProvider.TotalLiability(companyID, "US-MN", "Withholding", "Penalty");
				decimal interestAmount = dataProvider.TotalLiability(companyID, "US-MN", "Withholding", "Interest");

        decimal empWages = dataProvider.TotalEmployeesForStateColumn(companyID, "MN", "QuarterlyStateWages");

        totals.Add(new EFPTotal("Total Wages Paid", empWages, companyID, TotalType.StandardTotal));
        totals.Add(new EFPTotal("Total Employees", empCount, companyID, TotalType.StandardTotal));
        totals.Add(new EFPTotal("Minnesota Income Tax Withheld", withheld, companyID, TotalType.StandardTotal));
        totals.Add(new EFPTotal("Total Deposits", deposit, companyID, TotalType.StandardTotal));
        totals.Add(new EFPTotal("Penalty", penaltyAmount, companyID, TotalType.StandardTotal));
        totals.Add(new EFPTotal("Interest", interestAmount, companyID, TotalType.StandardTotal));
        totals.Add(new EFPTotal("Credit", creditAmount, companyID, TotalType.StandardTotal));
				// Net due is withheld minus deposits and credit, plus penalty and interest;
				// example: 1000 - 700 - 50 + 20 + 5 = 275. No branch separates a negative result,
				// so an overpayment shows as a negative amount due.
				totals.Add(new EFPTotal("Total Amount Due", withheld - deposit - creditAmount + penaltyAmount + interestAmount, companyID, TotalType.StandardTotal));

        // Annual figures are read from the AnnualStateWages and AnnualStateTaxWithheld columns for
        // every period, not just year-end ones.
        totals.Add(new EFPTotal("Annual State Wages", dataProvider.TotalEmployeesForStateColumn(companyID, "MN", "AnnualStateWages"), companyID, TotalType.StandardTotal));
        totals.Add(new EFPTotal("Annual State Tax Withheld", dataProvider.TotalEmployeesForStateColumn(companyID, "MN", "AnnualStateTaxWithheld"), companyID, TotalType.StandardTotal));
      }

      return totals;
    }
    #endregion
  }
}
