/*
 * Checks Pennsylvania Act 32 Local Services data before a file is built, for the "Local Services"
 * atlas type in US-PA- jurisdictions other than Philadelphia. Validate maps company worksites to
 * PSD codes. For GSC source workspaces only, it then checks that each employee's Local Services
 * record has a valid worksite and that each used worksite has a six-character PSD code. Other
 * workspace types, and calls with validateAfterFileBuild set, return an empty list.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using Syvetix.EFP.EFPCommon.EFPWebServiceSpace;

namespace Syvetix.EFP
{
    public class PAAct32LocalServicesFilingValidator : IEFPValidator
    {
        public PAAct32LocalServicesFilingValidator()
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
            if (atlasType == "Local Services") return true;
            return false;
        }

        public bool SupportsJurisdiction(string jurisdiction)
        {
            // A null jurisdiction throws here; only the exact code "US-PA-Philadelphia" is
            // excluded.
            if (jurisdiction.StartsWith("US-PA-") && jurisdiction != "US-PA-Philadelphia") return true;
            return false;
        }

        public List<EFPError> Validate(IDataProvider dataProvider, SubmissionType submissionType, SourceWorkspaceType sourceWorkspaceType, int sourceWorkspaceID, string atlasType, string jurisdiction, int atlasID, DateTime reportingPeriodStart, DateTime reportingPeriodEnd, string companyID, string companyName, Dictionary<string, object> company, FilingInfo fileInfo, PaymentInfo payInfo, bool validateAfterFileBuild)
        {
            List<EFPError> retVal = new List<EFPError>();
            //=====================================================================
            // VALIDATE #1 Ensure every employee has a worksite ID
            // Ensure every used worksite has a valid PSD code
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
                        // ID are left out and so count as invalid for employees that reference
                        // them.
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
                // For any workspace type other than GSC, the worksite map is built but nothing is
                // reported.
                if (sourceWorkspaceType == SourceWorkspaceType.GSC)
                {
                    // Records come from the "Local Services" query and use the o-prefixed worksite
                    // field. No wage or tax filter applies, so every returned employee must have a
                    // valid worksite.
                    foreach (var eEmployee in dataProvider.EmployeeForLocalOther(companyID, null, "PA", jurisdiction, null, "Local Services"))
                    {
                        string employeeID = eEmployee.GetString("EmployeeID");
                        string worksiteID = eEmployee.GetString("oWorksiteID");
                        string psdCode = eEmployee.GetString("ohPSDCode");
                        string employeeName = eEmployee.GetString("FirstName") + " " + eEmployee.GetString("LastName");
                        // An employee is reported at most once for a missing worksite, even when
                        // several records come back for them.
                        if (!employeesWithMissingWorksite.Contains(employeeID))
                        {
                            if (string.IsNullOrEmpty(worksiteID) || !psdCodeForWorksite.ContainsKey(worksiteID))
                            {
                                retVal.Add(new EFPError("An employee has not been assigned to a valid work location", EFPErrorType.Company, EFPErrorSeverity.Error, companyID, employeeID, employeeName, "WorksiteID"));
                                employeesWithMissingWorksite.Add(employeeID);
                            }
                            else
                            {
                                if (!usedWorksites.Contains(worksiteID))
                                {
                                    usedWorksites.Add(worksiteID);
                                }
                            }
                        }
                    }
                    foreach (string workSiteID in usedWorksites)
                    {
                        if (psdCodeForWorksite.ContainsKey(workSiteID))
                        {
                            string psdCode = psdCodeForWorksite[workSiteID];
                            // Any six-character code, including "990000", passes here. Only
                            // missing or other-length codes produce an error.
                            if (string.IsNullOrEmpty(psdCode) || psdCode.Length != 6)
                            {
                                retVal.Add(new EFPError(String.Format("Worksite {0} has not been assigned a valid PSDCode", workSiteID), EFPErrorType.Company, EFPErrorSeverity.Error, companyID, null, workSiteID, "wPSDCode"));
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
