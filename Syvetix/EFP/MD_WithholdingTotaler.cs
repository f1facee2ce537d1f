/*
 * Produces Maryland withholding totals for each company registered for MD: state tax withheld,
 * local tax withheld, their sum, and payments recorded in the reporting period. Unlike the AL, IL,
 * MN and OH totalers, it does not set a frequency on eFiling. Instead, it uses each company's
 * PaymentFrequency value to pick the local tax column.
 */
using System.Collections.Generic;
using System;
using Syvetix.EFP.EFPCommon.EFPWebServiceSpace;

namespace Syvetix.EFP
{
  public class MD_WithholdingTotaler : IEFPTotaler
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
      return jurisdiction == "US-MD";
    }

    public int Priority
    {
      get { return 1; }
    }

    public List<EFPTotal> GetTotals(IDataProvider dataProvider, FilingInfo eFiling, DateTime reportingPeriodStart, DateTime reportingPeriodEnd, List<EFPTotal> totalsFromCreator, List<EFPError> additionalErrors, SourceWorkspaceType sourceWorkspaceType)
    {
      string myState = "MD";
      List<EFPTotal> totals = new List<EFPTotal>();

      foreach (Dictionary<string, object> company in dataProvider.CompaniesForState(myState))
      {
        string companyID = (string)company["CompanyID"];
        string frequency = (string)company["PaymentFrequency"];

				decimal total = dataProvider.TotalLiability(companyID, "US-MD", "Withholding", "State Income Tax");
				// The column name is built by prefixing the company's PaymentFrequency, so a value
				// of Quarterly reads QuarterlyLocalTaxWithheld.
				decimal localTax = dataProvider.TotalEmployeesForLocalColumn(companyID, myState, null, null, frequency + "LocalTaxWithheld");
        decimal subtotal = total + localTax;
        // Total Amount Due equals the subtotal. The payments read below are reported as their own
        // line and are not subtracted.
        decimal TotalAmtDue = subtotal;

        totals.Add(new EFPTotal("Maryland State Tax Withheld", total, companyID, TotalType.StandardTotal));
        totals.Add(new EFPTotal("Maryland Local Tax Withheld", localTax, companyID, TotalType.StandardTotal));
        totals.Add(new EFPTotal("Subtotal Tax Withheld", subtotal, companyID, TotalType.StandardTotal));
        totals.Add(new EFPTotal("Total Amount Due", TotalAmtDue, companyID, TotalType.StandardTotal));

        decimal payments = dataProvider.TotalPaymentHistoryBetweenDates(companyID, "US-MD", "Withholding", null, reportingPeriodStart, reportingPeriodEnd);
        totals.Add(new EFPTotal("Withholding Payments Made", payments, companyID, TotalType.StandardTotal));
      }

      return totals;
    }
    #endregion
  }
}
