/*
 * Checks Pennsylvania Act 32 local withholding data before a file is built, for US-PA-
 * jurisdictions other than Philadelphia. Validate first maps each company worksite to its PSD
 * code. It then walks employee local records and flags those with PA local wages or tax that lack
 * a valid worksite, have a missing, wrong-length or "990000" PSD code, or list a P.O. Box street
 * address. Worksites found on checked employees are then tested for their own PSD codes. When
 * validateAfterFileBuild is true, no checks run and the list comes back empty.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using Syvetix.EFP.EFPCommon.EFPWebServiceSpace;

namespace Syvetix.EFP
{
    public class PAAct32LocalFilingValidator : IEFPValidator
    {
        public PAAct32LocalFilingValidator()
        {
        }

        #region IEFPValidator Members

        public bool SupportsSubmissionType(SubmissionType submissionType)
        {
            if (submissionType == SubmissionType.FilingAndPayment || submissionType == SubmissionType.Filing) return true;
            else return false;
        }

        public bool SupportsAtlasType(string atlasType)
        {
            // Both the periodic and the annual withholding atlas types are accepted.
            if (atlasType == "Withholding" || atlasType == "Annual Withholding") return true;
            return false;
        }

        public bool SupportsJurisdiction(string jurisdiction)
        {
            // A null jurisdiction throws here. Only the exact code "US-PA-Philadelphia" is
            // excluded at this point; Philadelphia-prefixed local codes are filtered per employee
            // below.
            if (jurisdiction.StartsWith("US-PA-") && jurisdiction != "US-PA-Philadelphia") return true;
            return false;
        }

        public List<EFPError> Validate(IDataProvider dataProvider, SubmissionType submissionType, SourceWorkspaceType sourceWorkspaceType, int sourceWorkspaceID, string atlasType, string jurisdiction, int atlasID, DateTime reportingPeriodStart, DateTime reportingPeriodEnd, string companyID, string companyName, Dictionary<string, object> company, FilingInfo fileInfo, PaymentInfo payInfo, bool validateAfterFileBuild)
        {
            List<EFPError> retVal = new List<EFPError>();
            //=====================================================================
            // VALIDATE #1 Every employee with PA local wages or tax outside
            // Philadelphia has a valid worksite, PSD code and street address
            //=====================================================================
            if (!validateAfterFileBuild)
            {
                Dictionary<string, string> psdCodeForWorksite = new Dictionary<string, string>();
                foreach (Dictionary<string, object> eWorksite in dataProvider.Worksites(companyID))
                {
                    string worksiteID = eWorksite.GetString("WorksiteID");
                    string psdCode = eWorksite.GetString("wPSDCode");
                    if (!string.IsNullOrEmpty(worksiteID))
                    {
                        // Dictionary.Add throws if two worksites share an ID. Worksites without an
                        // ID are left out, so employees pointing at them fail the worksite check.
                        psdCodeForWorksite.Add(worksiteID, psdCode);
                    }
                }
                var employeesWithMissingWorksite = new List<string>();
                
                // Monthly filers pass a null jurisdiction to the employee query instead of the one
                // being filed.
                if (fileInfo.DefaultFrequency == "Monthly")
                {
                    jurisdiction = null;
                }
                var usedWorksites = new List<string>();
                {
                    foreach (var eEmployee in dataProvider.EmployeeForLocal(companyID, null, "PA", jurisdiction, null))
                    {
                        string localCode = eEmployee.GetString("LocalCode");
                        string employeeID = eEmployee.GetString("EmployeeID");
                        string worksiteID = eEmployee.GetString("lWorksiteID");
                        string psdCode = eEmployee.GetString("lhPSDCode");
                        string streetAddress = eEmployee.GetString("lhAddress1");
                        string employeeName = eEmployee.GetString("FirstName") + " " + eEmployee.GetString("LastName");

                        decimal monthlyLocalWages = eEmployee.GetDecimal("MonthlyLocalWages");
                        decimal monthlyLocalTax = eEmployee.GetDecimal("MonthlyLocalTaxWithheld");
                        decimal quarterlyLocalWages = eEmployee.GetDecimal("QuarterlyLocalWages");
                        decimal quarterlyLocalTax = eEmployee.GetDecimal("QuarterlyLocalTaxWithheld");

                        // The two ifs nest, so only non-Philadelphia records whose monthly and
                        // quarterly local wages and tax sum above zero are checked; a record with
                        // all four at zero is skipped.
                        if (localCode != null && !localCode.StartsWith("US-PA-Philadelphia"))
                        if (monthlyLocalWages + monthlyLocalTax + quarterlyLocalTax + quarterlyLocalWages > 0)
                        {
                            // Employee has Local Data for this company - we need to ensure that
                            // locality is in PA and is a PA.AA32 filing.  If not - skip the error condition checking
                            if (!employeesWithMissingWorksite.Contains(employeeID))
                            {
                                // Every check below runs on the current record even after one
                                // fails. The ID recorded in employeesWithMissingWorksite only
                                // stops later records of the same employee from being checked
                                // again.
                                if (string.IsNullOrEmpty(worksiteID) || !psdCodeForWorksite.ContainsKey(worksiteID))
                                {
                                    retVal.Add(new EFPError("An employee has not been assigned to a valid work location", EFPErrorType.Company, EFPErrorSeverity.Error, companyID, employeeID, employeeName, "WorksiteID"));
                                    employeesWithMissingWorksite.Add(employeeID);
                                }
                                else
                                {
                                    // Only worksites that checked employees actually use reach the
                                    // worksite-level PSD check below.
                                    if (!usedWorksites.Contains(worksiteID))
                                    {
                                        usedWorksites.Add(worksiteID);
                                    }
                                }

                                // A PSD code passes only at exactly six characters. The code
                                // "990000" passes the length test but is reported as unknown, as a
                                // warning rather than an error.
                                if (string.IsNullOrEmpty(psdCode) || psdCode.Length != 6)
                                {
                                    retVal.Add(new EFPError("An employee has not been assigned a valid Political Subdivision Code", EFPErrorType.Company, EFPErrorSeverity.Error, companyID, employeeID, employeeName, "lhPSDCode"));
                                    employeesWithMissingWorksite.Add(employeeID);
                                }
                                else if (psdCode == "990000")
                                {
                                    retVal.Add(new EFPError("This employee has an been assigned an unknown Political Subdivision Code", EFPErrorType.Company, EFPErrorSeverity.Warning, companyID, employeeID, employeeName, "lhPSDCode"));
                                    employeesWithMissingWorksite.Add(employeeID);
                                }
                                // Periods are removed and the text is upper-cased before matching,
                                // so "P.O. Box 12" and "po box" both contain "PO BOX".
                                if ((streetAddress ?? "").Replace(".", "").ToUpper().Contains("PO BOX"))
                                {
                                    retVal.Add(new EFPError("This employee has a P.O. Box as an address which is not valid for Act32", EFPErrorType.Company, EFPErrorSeverity.Error, companyID, employeeID, employeeName, "eAddress1"));
                                    employeesWithMissingWorksite.Add(employeeID);
                                }
                            }
                        }
                    }

                    // Each used worksite is checked once, by the same length and "990000" rules
                    // applied to employees.
                    foreach (string workSiteID in usedWorksites)
                    {
                        if (psdCodeForWorksite.ContainsKey(workSiteID))
                        {
                            string psdCode = psdCodeForWorksite[workSiteID];
                            if (string.IsNullOrEmpty(psdCode) || psdCode.Length != 6)
                            {
                                // Worksite errors pass a null employee ID and put the worksite ID
                                // where the employee name would go.
                                retVal.Add(new EFPError(String.Format("Worksite {0} has not been assigned a valid Political Subdivision Code", workSiteID), EFPErrorType.Company, EFPErrorSeverity.Error, companyID, null, workSiteID, "wPSDCode"));
                            }
                            else if (psdCode == "990000")
                            {
                                retVal.Add(new EFPError(String.Format("Worksite {0} has been assigned an unknown Political Subdivision Code", workSiteID), EFPErrorType.Company, EFPErrorSeverity.Warning, companyID, null, workSiteID, "wPSDCode"));
                            }
                        }
                    }
                }
            }
            return retVal;
        }
        #endregion
    }
}
