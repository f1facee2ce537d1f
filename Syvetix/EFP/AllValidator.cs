/*
 * A validator that claims every submission type, atlas type and jurisdiction and always returns an
 * empty error list, so any filing it is asked about passes with no errors or warnings.
 */
using System;
using System.Collections.Generic;
using Syvetix.EFP.EFPCommon.EFPWebServiceSpace;

namespace Syvetix.EFP
{
    public class AllValidator : IEFPValidator
    {
        public AllValidator()
        {
        }

        #region IEFPValidator Members

        public bool SupportsSubmissionType(SubmissionType submissionType)
        {
            return true; 
        }

        public bool SupportsAtlasType(string atlasType)
        {
            return true;
        }

        public bool SupportsJurisdiction(string jurisdiction)
        {
            return true;
        }

        public List<EFPError> Validate(IDataProvider dataProvider, SubmissionType submissionType, SourceWorkspaceType sourceWorkspaceType, int sourceWorkspaceID, string atlasType, string jurisdiction, int atlasID, DateTime reportingPeriodStart, DateTime reportingPeriodEnd, string companyID, string companyName, Dictionary<string, object> company, FilingInfo fileInfo, PaymentInfo payInfo, bool validateAfterFileBuild)
        {
            // A new empty list is created on each call, so a caller that adds errors to it changes
            // only its own result.
            List<EFPError> retVal = new List<EFPError>();
            return retVal;
        }
        #endregion
    }
}
