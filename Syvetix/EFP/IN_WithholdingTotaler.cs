/*
 * Produces Indiana withholding totals that combine state tax with county tax and break the county
 * tax out by locality name. For each IN company, GetTotals collects distinct county-level
 * locations from employee local records and sums each location's local tax column into a
 * per-locality line. It then reads state tax, total county tax, and in-period credits, penalty and
 * interest to build the statement lines. If the per-location sum differs from the overall county
 * total, a warning goes into additionalErrors and totaling continues. The nested LocalMuniInfo
 * type supplies value equality for the de-duplication step and ordering by locality name for the
 * sort.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Syvetix.EFP.EFPCommon.EFPWebServiceSpace;
using Syvetix.EFP;

namespace Syvetix.EFP
{
    /// <summary>
    /// This totaler supports Withholdings and AnnualWithholdings files for IN
    /// </summary>
    public class IN_WithholdingTotaler : IEFPTotaler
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
            if (jurisdiction == "US-IN") return true;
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
            // The bare code "IN" is used for company, employee and column lookups, while liability
            // queries use "US-IN".
            string stateCode = "IN";


            List<EFPTotal> totalList = new List<EFPTotal>();

            // Local columns use the frequency text as-is, while state columns use "Annual" only
            // for annual periods. For any other frequency F, the local column is F +
            // "LocalTaxWithheld" and the state column is "QuarterlyStateTaxWithheld".
            string freq = EFPCore.GetFilingFrequencyFromReportingDates(reportingPeriodStart, reportingPeriodEnd);
            string stateColumnPrefix = freq;
            if (freq != "Annual") stateColumnPrefix = "Quarterly";
            //
            // Generate totals for totlaing county tax whitheld - broken out by County Name,
            // which is also reported on the Annual 941, Schedule A
            //

            // Get one or more employees in each IN,County jurisdicion.   Use distinct LocalityName, if two
            // of the one LocalityNames have the same LocalityCode - then we've got a problem.
            List<LocalMuniInfo> localMuniList;
            LocalMuniInfo thisLocation;

            Dictionary<string, EFPTotal> localAreaTotal;
            decimal totalLocalTaxSum;
            decimal totalLocalTaxWithheld;
            EFPTotal localTotal;

            List<Dictionary<string, object>> localCompanies = dataProvider.CompaniesForState(stateCode);
            foreach (Dictionary<string, object> eCompany in localCompanies)
            {
                string companyID = (string)eCompany["CompanyID"];
                // The location list is rebuilt per company, so locations never carry over between
                // companies.
                localMuniList = new List<LocalMuniInfo>();
                foreach (Dictionary<string, object> eEmployee in dataProvider.EmployeeForLocal(companyID, null, stateCode, null, null))
                {
                    thisLocation = new LocalMuniInfo();
                    // A missing key leaves the field null, but a present value that is not a
                    // string makes the cast throw.
                    if (eEmployee.ContainsKey("LocalCode")) thisLocation.LocalCode = (string)eEmployee["LocalCode"];
                    if (eEmployee.ContainsKey("MunicipalityCode")) thisLocation.MunicipalityCode = (string)eEmployee["MunicipalityCode"];
                    if (eEmployee.ContainsKey("LocalityName")) thisLocation.LocalityName = (string)eEmployee["LocalityName"];
                    // Only county-level codes, those starting with "US-IN-" and ending with
                    // "County" and carrying a locality name, take part in the per-county breakdown.
                    if (!string.IsNullOrEmpty(thisLocation.LocalCode) && thisLocation.LocalCode.StartsWith("US-IN-") && thisLocation.LocalCode.EndsWith("County") && thisLocation.LocalityName != null)
                    {
                        // Contains uses LocalMuniInfo.Equals, which compares all three fields, so
                        // many employees at one location add a single entry. The same locality
                        // name under different codes gives separate entries, which are merged by
                        // name below.
                        if (!localMuniList.Contains(thisLocation)) localMuniList.Add(thisLocation);
                    }
                }

                // Sorting calls CompareTo on LocalityName, which is non-null for every entry
                // because of the filter above.
                localMuniList.Sort();
                localAreaTotal = new Dictionary<string, EFPTotal>();
                totalLocalTaxSum = 0;
                foreach (LocalMuniInfo thisLocal in localMuniList)
                {
                    // Each distinct location is queried once, and its amount feeds both the
                    // overall sum and its locality's line.
                    totalLocalTaxWithheld = dataProvider.TotalEmployeesForLocalColumn(companyID, stateCode, thisLocal.LocalCode, thisLocal.MunicipalityCode, freq + "LocalTaxWithheld");
                    totalLocalTaxSum += totalLocalTaxWithheld;
                    localTotal = null;
                    // Locations sharing a locality name accumulate into one line: two codes for
                    // the same name holding 120 and 80 produce a single line of 200.
                    if (localAreaTotal.ContainsKey(thisLocal.LocalityName))
                    {
                        localTotal = localAreaTotal[thisLocal.LocalityName];
                        localTotal.Value = (localTotal.NumericValue ?? 0) + totalLocalTaxWithheld;
                    }
                    else
                    {
                        localTotal = new EFPTotal(thisLocal.LocalityName + " Tax Withheld", totalLocalTaxWithheld, companyID, TotalType.EFileLine);
                        localAreaTotal.Add(thisLocal.LocalityName, localTotal);
                    }
                }

                decimal totalStateTaxWithheld = dataProvider.TotalEmployeesForStateColumn(companyID, stateCode, stateColumnPrefix + "StateTaxWithheld");
                // Null local and municipality codes ask for all IN local records, giving the
                // county total that the per-location sum is checked against.
                decimal totalCountyTaxWithheld = dataProvider.TotalEmployeesForLocalColumn(companyID, stateCode, null, null, freq + "LocalTaxWithheld");
                decimal totalTaxWithheld = totalStateTaxWithheld + totalCountyTaxWithheld;
                // Payments are read as "Credit" liabilities, and these three queries are bounded
                // by the reporting period.
                decimal totalPaymentsMade = dataProvider.TotalLiabilityBetweenDates(companyID, "US-IN", "Withholding", "Credit", reportingPeriodStart, reportingPeriodEnd);
                decimal totalPenalty = dataProvider.TotalLiabilityBetweenDates(companyID, "US-IN", "Withholding", "Penalty", reportingPeriodStart, reportingPeriodEnd);
                decimal totalInterest = dataProvider.TotalLiabilityBetweenDates(companyID, "US-IN", "Withholding", "Interest", reportingPeriodStart, reportingPeriodEnd);
                // For example, state 900 plus county 100 gives 1000 withheld; minus 950 prepaid,
                // plus penalty 20 and interest 5, leaves 75 due.
                decimal totalDueWithThisStatement = totalTaxWithheld - totalPaymentsMade + totalPenalty + totalInterest;

                totalList.Add(new EFPTotal("Indiana State Tax Withheld", totalStateTaxWithheld, companyID, TotalType.EFileLine));
                totalList.Add(new EFPTotal("Indiana County Tax Withheld", totalCountyTaxWithheld, companyID, TotalType.EFileLine));
                totalList.Add(new EFPTotal("Subtotal Tax Withheld", totalTaxWithheld, companyID, TotalType.EFileLine));
                totalList.Add(new EFPTotal("Pre-paid EFT Payments", totalPaymentsMade, companyID, TotalType.EFileLine));
                totalList.Add(new EFPTotal("Penalty and Interest (if late)", totalPenalty + totalInterest, companyID, TotalType.EFileLine));
                totalList.Add(new EFPTotal("Total Amount Due", totalDueWithThisStatement, companyID, TotalType.EFileLine));

                // The sums can differ when some local records were not counted per location, for
                // instance codes dropped by the county filter above. Only a warning is raised.
                if (totalCountyTaxWithheld != totalLocalTaxSum)
                {
                    string errString = String.Format("The total amount of IN Local Tax is {0} but the total amount of IN County Tax is {1}.  These numbers should be the same.  Possibly you have incorrectly mapped one or more of your local IN tax codes.",
                        totalCountyTaxWithheld.ToString("c"),
                        totalLocalTaxSum.ToString("c"));
                    additionalErrors.Add(new EFPError(errString, EFPErrorType.Validation, EFPErrorSeverity.Warning, companyID));
                }


                // Per-locality lines are appended after the six statement lines for the same
                // company.
                foreach (string localityName in localAreaTotal.Keys)
                {
                    totalList.Add(localAreaTotal[localityName]);
                }

            }

            return totalList;
        }
        #endregion

        /// <summary>
        /// A location key whose equality and hash come from the formatted text of all three fields,
        /// while ordering uses LocalityName alone, so two unequal instances can still compare as 0.
        /// </summary>
        public class LocalMuniInfo : IEquatable<LocalMuniInfo>, IComparable<LocalMuniInfo>
        {
            public LocalMuniInfo()
            {
                LocalCode = null;
                MunicipalityCode = null;
                LocalityName = null;
            }
            public string LocalCode { get; set; }

            public string MunicipalityCode { get; set; }

            public string LocalityName { get; set; }

            public override string ToString()
            {
                return string.Format("L:{0} M:{1} LN:{2}", LocalCode ?? "(null)", MunicipalityCode ?? "(null)", LocalityName ?? "(null)");
            }

            public override int GetHashCode()
            {
                // Hashing the same string that Equals compares keeps hash codes consistent with
                // equality.
                return ToString().GetHashCode();
            }

            public override bool Equals(object obj)
            {
                if (!(obj is LocalMuniInfo)) return false;
                return (Equals((LocalMuniInfo)obj));
            }

            public bool Equals(LocalMuniInfo other)
            {
                // The other argument must not be null, since its ToString is called.
                return (other.ToString() == ToString());
            }

            public int CompareTo(LocalMuniInfo other)
            {
                // Throws when this instance's LocalityName is null; a null name on the other
                // instance sorts first.
                return LocalityName.CompareTo(other.LocalityName);
            }
        }
    }
}
