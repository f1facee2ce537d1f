/*
 * Produces Colorado withholding e-file totals for each company the data provider lists for CO,
 * claiming only Filing and FilingAndPayment submissions, the "Withholding" atlas type and the
 * "US-CO" jurisdiction. For each company, GetTotals reads liabilities by category, payments within
 * the reporting period and annual employee state columns. It then appends a fixed sequence of
 * named EFPTotal lines tagged with the company ID. All companies' lines end up in one flat list,
 * in the order the provider returns the companies.
 */
using System;
using System.Collections.Generic;
using Syvetix.EFP.EFPCommon.EFPWebServiceSpace;

namespace Syvetix.EFP
{
    /// <summary>
    /// This totaler supports Withholdings and AnnualWithholdings files for CO
    /// </summary>
    public class CO_WithholdingTotaler : IEFPTotaler
    {
        #region "IEFPTotaler Members"

        ///
        /// returns whether the selected submission type (FilingAndPayment,FilingOnly,ReturnPaymentOnly) is supported
        ///
        public bool SupportsSubmissionType(SubmissionType submissionType)
        {
            // Any other submission type, such as a payment-only return, is rejected.
            if (submissionType == SubmissionType.FilingAndPayment || submissionType == SubmissionType.Filing) return true;
            else return false;
        }

        ///
        /// returns whether this totaler support the selected atlasType
        ///
        public bool SupportsAtlasType(string atlasType)
        {
            // The comparison is exact and case-sensitive, so "Annual Withholding" or "withholding"
            // is not matched.
            if (atlasType == "Withholding") return true;
            else return false;
        }

        ///
        /// returns whether this totaler supports the selected jurisdiction
        ///
        public bool SupportsJurisdiction(string jurisdiction)
        {
            if (jurisdiction == "US-CO") return true;
            else return false;
        }

        ///
        /// Returns the priority of the Totaler.  Externally supplied totalers receive priority 1.
        ///
        public int Priority
        {
            get { return 1; }
        }

        ///
        /// returns List<EFPTotal>
        ///
        public List<EFPTotal> GetTotals(IDataProvider dataProvider, FilingInfo eFiling, DateTime reportingPeriodStart, DateTime reportingPeriodEnd, List<EFPTotal> totalsFromCreator, List<EFPError> additionalErrors, SourceWorkspaceType sourceWorkspaceType)
        {
            List<EFPTotal> totalList = new List<EFPTotal>();
            // Each company dictionary must hold a "CompanyID" key; a missing key or a non-string
            // value makes the cast below throw.
            List<Dictionary<string, object>> totalCompanies = dataProvider.CompaniesForState("CO");

            foreach (Dictionary<string, object> eCompany in totalCompanies)
            {
                string companyID = (string)eCompany["CompanyID"];
                // Liability totals take no date bounds, while payments below are limited to the
                // reporting period.
                decimal taxAmount = dataProvider.TotalLiability(companyID, "US-CO", "Withholding", "State Income Tax");
                decimal paymentsMade = 0;

                // Penalty and Interest for amounts left unpaid year over year (Annual Colorado Withholding only)
                decimal penalty = dataProvider.TotalLiability(companyID, "US-CO", "Withholding", "Penalty");
                decimal interest = dataProvider.TotalLiability(companyID, "US-CO", "Withholding", "Interest");

                totalList.Add(new EFPTotal("Colorado Income Tax Withheld This Quarter", taxAmount, companyID, TotalType.EFileLine));

                paymentsMade = dataProvider.TotalPaymentHistoryBetweenDates(companyID, "US-CO", "Withholding", null, reportingPeriodStart, reportingPeriodEnd);
                totalList.Add(new EFPTotal("Payments made", paymentsMade, companyID, TotalType.EFileLine));

                // Exactly one of OverPayment or Balance Due is emitted, and it is never negative:
                // with tax 1000, payments of 1200 give OverPayment 200, payments of 800 give
                // Balance Due 200, and equal amounts give Balance Due 0.
                if (paymentsMade > taxAmount)
                {
                    totalList.Add(new EFPTotal("OverPayment (current year only)", paymentsMade - taxAmount, companyID, TotalType.EFileLine));
                }
                else
                {
                    totalList.Add(new EFPTotal("Balance Due", taxAmount - paymentsMade, companyID, TotalType.EFileLine));
                }
                totalList.Add(new EFPTotal("Penalty", penalty, companyID, TotalType.EFileLine));
                totalList.Add(new EFPTotal("Interest", interest, companyID, TotalType.EFileLine));

                // Unlike Balance Due, this value is not clamped at zero: tax 1000, payments 1200,
                // penalty 10 and interest 5 give -185.
                totalList.Add(new EFPTotal("Additional balance paid", (taxAmount - paymentsMade + interest + penalty), companyID, TotalType.EFileLine));
                // Employee column totals use the bare state code "CO", while liability queries use
                // "US-CO".
                totalList.Add(new EFPTotal("Annual State Wages", dataProvider.TotalEmployeesForStateColumn(companyID, "CO", "AnnualStateWages"), companyID, TotalType.EFileLine));
                totalList.Add(new EFPTotal("Annual State Tax Withheld", dataProvider.TotalEmployeesForStateColumn(companyID, "CO", "AnnualStateTaxWithheld"), companyID, TotalType.EFileLine));
            }
            return totalList;
        }
        #endregion
    }
}
