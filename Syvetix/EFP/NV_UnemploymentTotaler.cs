using System;
using System.Collections.Generic;
using System.Linq;
using Syvetix.EFP.EFPCommon.EFPWebServiceSpace;

namespace Syvetix.EFP
{
    /// <summary>
    /// Totaler for Nevada quarterly unemployment filings. It handles only the Filing submission
    /// type, unlike the other state totalers shown, which also accept FilingAndPayment.
    /// </summary>
    class NV_UnemploymentTotaler : IEFPTotaler
    {
        #region IEFPTotaler Members
        public bool SupportsSubmissionType(SubmissionType submissionType)
        {
            if (submissionType == SubmissionType.Filing)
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
            if (jurisdiction == "US-NV")
            {
                return true;
            }
            return false;
        } 
        
        /// <summary>
        /// Nevada reports priority 1, while the other state totalers shown report 4. The way this
        /// value is compared against other totalers is decided by the caller.
        /// </summary>
        public int Priority
        {
            get
            {
                return 1;
            }
        }
        /// <summary>
        /// Returns one fixed set of totals per Nevada employer, all tagged with its company id. The
        /// list comes back empty when the state has no companies. Payment mismatches are appended
        /// to additionalErrors rather than thrown.
        /// </summary>
        public List<EFPTotal> GetTotals(IDataProvider dataProvider, FilingInfo eFiling, DateTime reportingPeriodStart, DateTime reportingPeriodEnd, List<EFPTotal> totalsFromCreator, List<EFPError> additionalErrors, SourceWorkspaceType sourceWorkspaceType)
        {
            //QUARTERLY CONTRIBUTIONS REPORTING FORM (OL-38)
            string jurisdiction = "US-NV";
            string state = "NV";

            List<EFPTotal> totals = new List<EFPTotal>();

            //(4) Total Employees: The number of employees reported on lines 6a, 6b, and 6c.
            //(5) Worked On 12th of Month 1: The number of employees on line 6a for whom the quarterly wages equal the taxable quarterly wages.

            //(6) DELETED
            //(7) Worked On 12th of Month 2: The number of employees on line 6b for whom the quarterly wages equal the taxable quarterly wages.
            //(8) Worked On 12th of Month 3: The number of employees on line 6c for whom the quarterly wages equal the taxable quarterly wages.
            //(9) Total Gross Wages: The total number of dollars reported on lines 7a, 7b, and 7c.
            //(10) Less Excess Wages: The total number of dollars reported on lines 7d, 7e, and 7f.
            //(11) Taxable Wages: The total number of dollars reported on lines 7g, 7h, and 7i.
            // If reporting lines do not exist on the original form, the software should populate the fields with zero.
            foreach (Dictionary<string, object> employer in dataProvider.CompaniesForState(state))
            {
                // A direct cast, so a missing key or a non-string value throws and stops totaling
                // for every remaining employer.
                string companyId = (string)employer["CompanyID"];
                string companyName = (string)employer["CompanyName"];

                decimal rateFromCompanyStateData = employer.GetDecimal("SutaTaxRate");
                decimal unemploymentRate = rateFromCompanyStateData; //(12) Unemployment Tax Rate: should reflect the tax rate that the employer was liable for during the reported calendar quarter.

                //(12b) DELETED
                //(12c) DELETED
                //(13) Career Enhancement Program Rate: Employers must report on this item if applicable.
                decimal cepRate = dataProvider.GetEParameterDecimal("CareerEnhancementProgramRate");

                //(14) Is the CEP rate included in the unemployment rate (on line 12)?: If yes, then the cep rate should be backed out of the Unemployment amount due (line 15).
                bool IsCareerEnhancementProgramRateIncludedInSutaRate = dataProvider.GetEParameterBoolean("IsCEPRateIncludedInSutaRate");

                // The flag and the rate are read once per employer but are the same parameters
                // each time, so every Nevada employer gets the same adjustment. Example: a stored
                // rate of 2.95 with a CEP rate of 0.05 included reports 2.90.
                if (IsCareerEnhancementProgramRateIncludedInSutaRate)
                    unemploymentRate = unemploymentRate - cepRate;

                //(16) Bond Contributions Rate: the rate from box 16 should match the employer record bond contributions rate. Employers must report on this item if applicable.
                decimal bondRate = dataProvider.GetEParameterDecimal("BondContributionsRate");

                //(17) Bond Contributions Amount Due: (The total amount here subsequently needs to be included in box 22, total liability amount due).
                //(18) Is the Bond Contributions Rate rate included in the unemployment rate (on line 12)? If yes, then the bond percentage collected in the quarterly contributions must be subtracted from box 12 to produce the total unemployment amount due.
                bool isBondContributionsRateIncludedInSutaRate = dataProvider.GetEParameterBoolean("IsBondContributionsRateIncludedInSutaRate");

                // The bond subtraction applies after any CEP subtraction. With both flags set,
                // 2.95 - 0.05 - 0.10 reports 2.80. Only the reported rate changes; the liability
                // amounts below are read as recorded.
                if (isBondContributionsRateIncludedInSutaRate)
                    unemploymentRate = unemploymentRate - bondRate;

                //(15) Unemployment Amount Due (box 15 which should have the rate included in it (that is should be the same as on line 12).
                decimal totalUnemploymentLiability = dataProvider.TotalLiability(companyId, jurisdiction, "Unemployment", "Employer");

                //(19) Career Enhancement Program Amount Due
                decimal totalCareerEnhancementLiability = dataProvider.TotalLiability(companyId, jurisdiction, "Unemployment", "Career Enhancement Program");

                //(17) Bond Contributions Amount Due: (The total amount here subsequently needs to be included in box 22, total liability amount due).
                decimal totalBondLiability = dataProvider.TotalLiability(companyId, jurisdiction, "Unemployment", "Bond Contribution");

                //(20) Charge for Late Filing: If the employer has been delinquent in filing the contribution form or paying the full amount due within the time prescribed, the employer should be charged an amount as prescribed by regulations.
                decimal totalLatePenalty = dataProvider.TotalLiability(companyId, jurisdiction, "Unemployment", "Late Filing Penalty");

                //(21) Additional Charge for Late Filing: If the employer has been delinquent in filing the contribution form or paying the full amount due within the time prescribed, the employer should be charged an amount as prescribed by regulations.
                decimal totalLatePenaltyAfterTenDays = dataProvider.TotalLiability(companyId, jurisdiction, "Unemployment", "Late Filing After 10 Days Penalty");

                //(22) Interest on Past Due Contributions: Should include total interest
                decimal interest = dataProvider.TotalLiability(companyId, jurisdiction, "Unemployment", "Interest");

                //(24) Prior Credit: If an overpayment has been reported to the Department, and no credit has been requested, then the amount should appear hatched into the like section.
                decimal credit = -dataProvider.TotalLiability(companyId, jurisdiction, "Unemployment", "Credit");

                //(26) Total Payment Due Should combine all the amounts as indicated by the taxpayer on either form (default)
                decimal totalLiability = (totalUnemploymentLiability + totalCareerEnhancementLiability + totalBondLiability + totalLatePenalty + interest + totalLatePenaltyAfterTenDays) - credit;

                // Only payments recorded under "Unemployment" are compared with the total, so
                // credit history is not counted as a payment here.
                decimal totalPayments = dataProvider.TotalPaymentHistory(companyId, jurisdiction, "Unemployment", null);

                // The employee count is the number of employees with a QuarterlySutaWages entry.
                // The total's label, value and type are what the filing consumes, so renaming a
                // label changes the output.
                totals.Add(new EFPTotal("Total Employees", dataProvider.CountEmployeesForStateColumn(companyId, state, "QuarterlySutaWages", null), companyId, TotalType.EmployeeCount)); //(4) 
                totals.Add(new EFPTotal("Worked On 12th of Month 1", dataProvider.CountEmployeesForStateColumn(companyId, state, "WorkedOn12th1", null), companyId, TotalType.Box5)); //(5) 
                totals.Add(new EFPTotal("Worked On 12th of Month 2", dataProvider.CountEmployeesForStateColumn(companyId, state, "WorkedOn12th2", null), companyId, TotalType.Box7)); //(7) 
                totals.Add(new EFPTotal("Worked On 12th of Month 3", dataProvider.CountEmployeesForStateColumn(companyId, state, "WorkedOn12th3", null), companyId, TotalType.Box9)); //(8) 
                totals.Add(new EFPTotal("Total Gross Wages", dataProvider.TotalEmployeesForStateColumn(companyId, state, "QuarterlySutaWages"), companyId, TotalType.Box1)); //(9)
                totals.Add(new EFPTotal("Less Excess Wages", dataProvider.TotalEmployeesForStateColumn(companyId, state, "QuarterlySutaExcessWages"), companyId, TotalType.Box2)); //(10) 
                totals.Add(new EFPTotal("Taxable Wages", dataProvider.TotalEmployeesForStateColumn(companyId, state, "QuarterlyTaxableWages"), companyId, TotalType.Box3)); //(11) 
                // Reports the adjusted rate rather than rateFromCompanyStateData, so the CEP and
                // bond portions are not shown twice alongside their own rate lines.
                totals.Add(new EFPTotal("Unemployment Tax Rate", unemploymentRate, companyId, TotalType.TaxableRate)); //(12)                

                totals.Add(new EFPTotal("Unemployment Amount Due", totalUnemploymentLiability, companyId, TotalType.Box5A)); //(15)
                totals.Add(new EFPTotal("Career Enhancement Program Rate", cepRate, companyId, TotalType.CustomTotal)); //(13)
                totals.Add(new EFPTotal("Career Enhancement Program Amount Due", totalCareerEnhancementLiability, companyId, TotalType.CustomTotal)); //(19) 
                totals.Add(new EFPTotal("Bond Contributions Rate", bondRate, companyId, TotalType.CustomTotal)); //(16) 
                totals.Add(new EFPTotal("Bond Contributions Amount Due", totalBondLiability, companyId, TotalType.CustomTotal)); //(17) 
                totals.Add(new EFPTotal("Prior Credit", credit, companyId, TotalType.GSEpr_Overpayment)); //(24) 
                totals.Add(new EFPTotal("Charge For Late Filing", totalLatePenalty, companyId, TotalType.LastBox)); //(20) 
                totals.Add(new EFPTotal("Additional Charge For Late Filing", totalLatePenaltyAfterTenDays, companyId, TotalType.CustomTotal)); //(21)
                // The label text is emitted exactly as spelled; changing it changes the output
                // key.
                totals.Add(new EFPTotal("Interest on Past Due Conributions", interest, companyId, TotalType.Box8)); //(22) 
                totals.Add(new EFPTotal("Total Payment Due", totalLiability, companyId, TotalType.Box6A)); //(26) 

                //add payment history validation
                ValidationHelper.ValidatePaymentsEqualLiabilities(totalLiability, totalPayments, additionalErrors, companyName);
            }

            return totals;
        }
        #endregion
    }
}
