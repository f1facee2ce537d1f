/*
 * Produces North Carolina withholding totals for each company listed for NC, claiming Filing and
 * FilingAndPayment submissions, the "Withholding" atlas type and "US-NC". For each company,
 * GetTotals reads state income tax, penalty and interest liabilities and emits them along with
 * their sum as the amount due. It then adds annual state wages and tax withheld from the employee
 * records. Each company contributes six lines to one flat list, tagged with its ID.
 */
using System;
using System.Collections.Generic;
using Syvetix.EFP.EFPCommon.EFPWebServiceSpace;

namespace Syvetix.EFP
{
    /// <summary>
    /// This totaler supports Withholdings and AnnualWithholdings files for NC
    /// </summary>
    public class NC_WithholdingTotaler : IEFPTotaler
    {
        #region "IEFPTotaler Members"

        ///
        /// returns whether the selected submission type (FilingAndPayment,FilingOnly,ReturnPaymentOnly) is supported
        ///
        public bool SupportsSubmissionType(SubmissionType submissionType)
        {
            if (submissionType == SubmissionType.FilingAndPayment || submissionType == SubmissionType.Filing) return true;
            else return false;
        }

        ///
        /// returns whether this totaler support the selected atlasType
        ///
        public bool SupportsAtlasType(string atlasType)
        {
            if (atlasType == "Withholding") return true;
            else return false;
        }

        ///
        /// returns whether this totaler supports the selected jurisdiction
        ///
        public bool SupportsJurisdiction(string jurisdiction)
        {
            if (jurisdiction == "US-NC") return true;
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
            List<Dictionary<string, object>> totalCompanies = dataProvider.CompaniesForState("NC");

            foreach (Dictionary<string, object> eCompany in totalCompanies)
            {
                string companyID = (string)eCompany["CompanyID"];
                string paymentFrequency = (string)eCompany["PaymentFrequency"];

                // These liability totals take no date bounds.
                decimal stateTaxWithheld = dataProvider.TotalLiability(companyID, "US-NC", "Withholding", "State Income Tax");
                decimal penalty = dataProvider.TotalLiability(companyID, "US-NC", "Withholding", "Penalty");
                decimal interest = dataProvider.TotalLiability(companyID, "US-NC", "Withholding", "Interest");

                totalList.Add(new EFPTotal("Income Tax Withheld", stateTaxWithheld, companyID, TotalType.EFileLine));
                totalList.Add(new EFPTotal("Penalty", penalty, companyID, TotalType.EFileLine));
                totalList.Add(new EFPTotal("Interest", interest, companyID, TotalType.EFileLine));
                // For example, tax 2000, penalty 25 and interest 10 give 2035; payments are not
                // subtracted from this amount.
                totalList.Add(new EFPTotal("Total Amount Due With This Return", stateTaxWithheld + penalty + interest, companyID, TotalType.EFileLine));
                // Employee column totals use the bare code "NC", while liability queries use
                // "US-NC".
                totalList.Add(new EFPTotal("Annual State Wages", dataProvider.TotalEmployeesForStateColumn(companyID, "NC", "AnnualStateWages"), companyID, TotalType.EFileLine));
                totalList.Add(new EFPTotal("Annual State Tax Withheld", dataProvider.TotalEmployeesForStateColumn(companyID, "NC", "AnnualStateTaxWithheld"), companyID, TotalType.EFileLine));
            }

            return totalList;
        }
        #endregion
    }
}
