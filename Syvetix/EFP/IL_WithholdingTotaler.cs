/*
 * Produces Illinois withholding return totals for each company registered for IL, after storing a
 * date-derived frequency on eFiling. Each company gets its quarterly employee count and wages, tax
 * withheld, payments over the whole reporting period and two credits. These are followed by a
 * single balance line that is either an amount due or a credit due. An annual employee count is
 * added only for periods ending in December.
 */
using System.Collections.Generic;
using Syvetix.EFP.EFPCommon.EFPWebServiceSpace;
using System;

namespace Syvetix.EFP
{
  public class IL_WithholdingTotaler : IEFPTotaler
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
      return jurisdiction == "US-IL";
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

      foreach (Dictionary<string, object> company in dataProvider.CompaniesForState("IL"))
      {
        string companyID = (string)company["CompanyID"];
        string frequency = (string)company["PaymentFrequency"];

        int empCount = dataProvider.CountEmployeesForStateColumn(companyID, "IL", "QuarterlyStateWages", null);
        int empCountYear = dataProvider.CountEmployeesForStateColumn(companyID, "IL", "AnnualStateWages", null);
        decimal empWages = dataProvider.TotalEmployeesForStateColumn(companyID, "IL", "QuarterlyStateWages");
				decimal withheld = dataProvider.TotalLiability(companyID, "US-IL", "Withholding", "State Income Tax");
				decimal priorCredit = -dataProvider.TotalLiability(companyID, "US-IL", "Withholding", "Credit");
				decimal includedCredit = -dataProvider.TotalLiability(companyID, "US-IL", "Withholding", "DCEO Credit");
				decimal payments = dataProvider.TotalPaymentHistoryBetweenDates(companyID, "US-IL", "Withholding", null, reportingPeriodStart, reportingPeriodEnd);
        // This line is recorded with TotalType.None, while the other lines use StandardTotal.
        totals.Add(new EFPTotal("Total Employees", empCount, companyID, TotalType.None));
        // Only a reporting period whose end date falls in month 12 gets the yearly count.
        // empCountYear is still read for every company.
        if (reportingPeriodEnd.Month == 12)
					totals.Add(new EFPTotal("Total Employees for Year", empCountYear, companyID, TotalType.StandardTotal));
				totals.Add(new EFPTotal("Quarterly State Wages", empWages, companyID, TotalType.StandardTotal));
        totals.Add(new EFPTotal("Income Tax Withheld", withheld, companyID, TotalType.StandardTotal));
        totals.Add(new EFPTotal("Withholding Payments", payments, companyID, TotalType.StandardTotal));
        totals.Add(new EFPTotal("Prior Credit", priorCredit, companyID, TotalType.StandardTotal));
        totals.Add(new EFPTotal("DCEO Credit", includedCredit, companyID, TotalType.StandardTotal));

        // Payments and both negated credits are pooled and compared with tax withheld. Example:
        // withheld 1000 against payments 800, prior credit 50 and DCEO credit 100 pools to 950, so
        // Total Amount Due is 50. When the pool equals or exceeds withheld, Credit Due is emitted
        // instead, so a tie yields Credit Due 0.
        decimal sumTaxCredit = payments + priorCredit + includedCredit;
        if (sumTaxCredit < withheld)
          totals.Add(new EFPTotal("Total Amount Due", (withheld - sumTaxCredit), companyID, TotalType.StandardTotal));
        else
          totals.Add(new EFPTotal("Credit Due", (sumTaxCredit - withheld), companyID, TotalType.StandardTotal));
      }

      return totals;
    }
    #endregion
  }
}
