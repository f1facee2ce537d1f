/*
 * Builds the summary totals for an annual local withholding filing whose jurisdiction is exactly
 * "US-OH-OhioSchoolBoard". After the Supports checks and Priority select it, GetTotals visits each
 * company listed for the state once. It groups employee amounts by the record's MunicipalityCode.
 * It outputs three company totals followed by, per code, an employee count labelled "District
 * {code}" and wage and withholding lines labelled "({code})".
 */
using Syvetix.EFP.EFPCommon.EFPWebServiceSpace;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Syvetix.EFP
{
    
    
    /// <summary>
    /// The class has no fields; its members depend only on their arguments and the data provider.
    /// </summary>
    public class OhioSchoolBoardAnnualWithholdingTotaler : IEFPTotaler
    {
        /// <summary>
        /// Returns true for Filing and FilingAndPayment only.
        /// </summary>
        public bool SupportsSubmissionType(SubmissionType submissionType)
        {
            if (submissionType == SubmissionType.Filing || submissionType == SubmissionType.FilingAndPayment) return true;
            return false;
        }

        /// <summary>
        /// Exact, case-sensitive match on the type name.
        /// </summary>
        public bool SupportsAtlasType(string atlasType)
        {
            if (atlasType == "Annual Withholding") return true;
            return false;
        }

        /// <summary>
        /// Matches only the full code "US-OH-OhioSchoolBoard", character for character.
        /// </summary>
        public bool SupportsJurisdiction(string jurisdiction)
        {
            if (jurisdiction == "US-OH-OhioSchoolBoard") return true;
            return false;
        }

        /// <summary>
        /// Constant 2, the value shared by the Ohio local totalers; the 1099 totalers use 1.
        /// </summary>
        public int Priority
        {
            get
            {
                return 2;
            }
        }

        /// <summary>
        /// Each company yields three summary lines, then three lines per code, all carrying the
        /// company ID. Companies with no qualifying employees still contribute summary lines valued
        /// 0, since summing an empty collection yields 0.
        /// </summary>
        public List<EFPTotal> GetTotals(IDataProvider dataProvider, EFPCommon.EFPWebServiceSpace.FilingInfo eFiling, DateTime reportingPeriodStart, DateTime reportingPeriodEnd, List<EFPTotal> totalsFromCreator, List<EFPError> additionalErrors, SourceWorkspaceType sourceWorkspaceType)
        {
            List<EFPTotal> totals = new List<EFPTotal>();
            string jurisdiction = eFiling.Jurisdiction;
            // For "US-OH-OhioSchoolBoard" the two characters at index 3 are "OH". A jurisdiction
            // under five characters long would throw ArgumentOutOfRangeException.
            string stateAbbreviation = eFiling.Jurisdiction.Substring(3, 2);

            // Tracks processed company IDs so a company listed more than once by CompaniesForLocal
            // is totaled only the first time.
            List<string> companiesTotaled = new List<string>();
            foreach (IDictionary<string, object> CompanyInfo in dataProvider.CompaniesForLocal(stateAbbreviation))
            {

                string companyID = DictionaryExtensions.GetString(CompanyInfo, "CompanyID");
                string companyName = DictionaryExtensions.GetString(CompanyInfo, "CompanyName");

                if (companiesTotaled.Contains(companyID)) continue;

                companiesTotaled.Add(companyID);

                // Locals
                Dictionary<string, int> localRcsEmployeeCount = new Dictionary<string, int>();
                // Keyed by the same code as the count map. A key is added only when a positive
                // amount for it is first met.
                Dictionary<string, decimal> localRcsWages = new Dictionary<string, decimal>();
                Dictionary<string, decimal> localRcsTaxWithheld = new Dictionary<string, decimal>();

                // Employees are requested with literal arguments "OH" and "US-OH-OhioSchoolBoard",
                // independent of eFiling.
                foreach (IDictionary<string, object> EmployeeInfo in dataProvider.EmployeesForLocal(companyID, "OH", "US-OH-OhioSchoolBoard"))
                {
                    // Absent or null codes are grouped as "Unkown", giving lines such as "District
                    // Unkown Total Employees".
                    string MunicipalityCode = "Unkown";
                    if (EmployeeInfo.ContainsKey("MunicipalityCode") && EmployeeInfo["MunicipalityCode"] != null)
                    {
                        MunicipalityCode = EmployeeInfo["MunicipalityCode"].ToString();
                    }
                    else
                    {
                        // if null assign or default value
                        MunicipalityCode = "Unkown";
                    }

                    decimal Wages = 0;
                    // Only boxed decimal values are read; other numeric types, null, or a missing
                    // key give 0. Wages holds AnnualLocalTaxWithheld, added into
                    // localRcsTaxWithheld.
                    if (EmployeeInfo.ContainsKey("AnnualLocalTaxWithheld") && EmployeeInfo["AnnualLocalTaxWithheld"] is Decimal)
                    {
                        Wages = (decimal)EmployeeInfo["AnnualLocalTaxWithheld"];

                        // Non-positive values are skipped, so they never reduce a district total.
                        if (Wages > 0)
                        {
                            if (!localRcsTaxWithheld.ContainsKey(MunicipalityCode))
                            {
                                localRcsTaxWithheld[MunicipalityCode] = 0;
                            }

                            localRcsTaxWithheld[MunicipalityCode] += Wages;
                        }
                    }

                    decimal Withholding = 0;
                    // Withholding holds AnnualLocalWages, added into localRcsWages, under the same
                    // rules.
                    if (EmployeeInfo.ContainsKey("AnnualLocalWages") && EmployeeInfo["AnnualLocalWages"] is Decimal)
                    {
                        Withholding = (decimal)EmployeeInfo["AnnualLocalWages"];

                        if (Withholding > 0)
                        {
                            if (!localRcsWages.ContainsKey(MunicipalityCode))
                            {
                                localRcsWages[MunicipalityCode] = 0;
                            }

                            localRcsWages[MunicipalityCode] += Withholding;
                        }
                    }

                    // An employee counts once if either amount is positive; both zero means not
                    // counted. The shared test guarantees every code in an amount map also has a
                    // count entry.
                    if (Wages > 0 || Withholding > 0)
                    {
                        if (!localRcsEmployeeCount.ContainsKey(MunicipalityCode))
                        {
                            localRcsEmployeeCount[MunicipalityCode] = 0;
                        }

                        localRcsEmployeeCount[MunicipalityCode] += 1;
                    }


                }



                // Example: three employees under code "12" with wages 400, 600 and 0 and
                // withholding 8, 0 and 0 give 2 employees, 1000 wages and 8 withheld. The third is
                // not counted because both its amounts are 0.
                totals.Add(new EFPTotal("Total Employees", localRcsEmployeeCount.Values.Sum(), companyID, TotalType.TOTAL_EMPLOYEES));
                totals.Add(new EFPTotal("Total Local Wages", localRcsWages.Values.Sum(), companyID, TotalType.TOTAL_LOCAL_WAGES));
                totals.Add(new EFPTotal("Total Local Tax Withheld", localRcsTaxWithheld.Values.Sum(), companyID, TotalType.TOTAL_LOCAL_WITHHOLDING));

                // get counts segemented by local tax
                foreach (string M in localRcsEmployeeCount.Keys)
                {
                    // Codes come in the count map's unsorted enumeration order. The count label
                    // reads "District 12 Total Employees", while the next two use "(12) ..."
                    // labels.
                    totals.Add(new EFPTotal(String.Format("District {0} Total Employees", M), localRcsEmployeeCount[M], companyID, TotalType.TOTAL_LOCAL_DIST_EMPL_COUNT));

                    decimal Wages = 0;
                    // Falls back to 0 when this code had only a positive withholding amount.
                    if (localRcsWages.ContainsKey(M))
                    {
                        Wages = localRcsWages[M];
                    }

                    decimal WageWithholdings = 0;
                    if (localRcsTaxWithheld.ContainsKey(M))
                    {
                        WageWithholdings = localRcsTaxWithheld[M];
                    }

                    // Each of the three district lines uses TotalType.TOTAL_LOCAL_DIST_EMPL_COUNT,
                    // so labels are what separate them.
                    totals.Add(new EFPTotal(String.Format("({0}) Total Local Wages", M), Wages, companyID, TotalType.TOTAL_LOCAL_DIST_EMPL_COUNT));
                    totals.Add(new EFPTotal(String.Format("({0}) Total Local Tax Withheld", M), WageWithholdings, companyID, TotalType.TOTAL_LOCAL_DIST_EMPL_COUNT));
                }
            }

            // An empty list results when no companies are listed for the state.
            return totals;
        }
    }
}
