/*
 * Produces Ohio withholding totals for each company registered for OH, after storing a
 * date-derived frequency on eFiling. Each company gets tax withheld, payments in the reporting
 * period, a balance, a credit, an optional refund line, and annual wage and tax figures.
 */
using System.Collections.Generic;
using Syvetix.EFP.EFPCommon.EFPWebServiceSpace;
using System;

namespace Syvetix.EFP
{
  public class OH_WithholdingTotaler : IEFPTotaler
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
      return jurisdiction == "US-OH";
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

      foreach (Dictionary<string, object> company in dataProvider.CompaniesForState("OH"))
      {
        string companyID = (string)company["CompanyID"];
        decimal withheld = dataProvider.TotalLiability(companyID, "US-OH", "Withholding", "State Income Tax");
        decimal paymentHistory = dataProvider.TotalPaymentHistoryBetweenDates(companyID, "US-OH", "Withholding", null, reportingPeriodStart, reportingPeriodEnd);
        decimal credit = -dataProvider.TotalLiability(companyID, "US-OH", "Withholding", "Credit");

        totals.Add(new EFPTotal("Ohio Income Tax Withheld", withheld, companyID, TotalType.StandardTotal));
        totals.Add(new EFPTotal("Previous Payments", paymentHistory, companyID, TotalType.StandardTotal));
        // Balance Due subtracts payments only. The credit is left out here and is considered only
        // in the refund test below.
        totals.Add(new EFPTotal("Balance Due", withheld - paymentHistory, companyID, TotalType.StandardTotal));
        totals.Add(new EFPTotal("Credit", credit, companyID, TotalType.StandardTotal));
        // A Refund line appears only when withheld minus payments minus credit is negative, and it
        // carries the magnitude of that result. Example: withheld 500, payments 450 and credit 100
        // give -50, so Balance Due is 50 and Refund is 50. A result of zero or more adds no line.
        if ((withheld - paymentHistory - credit) < 0)
        {
          totals.Add(new EFPTotal("Refund", ((withheld - paymentHistory - credit) * -1), companyID, TotalType.StandardTotal));
        }

        totals.Add(new EFPTotal("Annual State Wages", dataProvider.TotalEmployeesForStateColumn(companyID, "OH", "AnnualStateWages"),
					companyID, TotalType.StandardTotal));
        totals.Add(new EFPTotal("Annual State Tax Withheld", dataProvider.TotalEmployeesForStateColumn(companyID, "OH", "AnnualStateTaxWithheld"),
					companyID, TotalType.StandardTotal));
      }

      return totals;
    }
    #endregion
}
}
