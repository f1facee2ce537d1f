using System;
using System.Collections.Generic;
using Syvetix.EFP.EFPCommon.EFPWebServiceSpace;

namespace Syvetix.EFP
{
    /// <summary>
    /// Checks one company's data of a filing before the e-file is built and again after it (validateAfterFileBuild).
    /// EFPCore.Validate runs every validator whose three Supports* accept the filing.
    /// </summary>
    public interface IEFPValidator
    {
        bool SupportsSubmissionType(SubmissionType submissionType);
        bool SupportsAtlasType(string atlasType);
        bool SupportsJurisdiction(string jurisdiction);

        List<EFPError> Validate(IDataProvider dataProvider, SubmissionType submissionType, SourceWorkspaceType sourceWorkspaceType, int sourceWorkspaceID,
            string atlasType, string jurisdiction, int atlasID, DateTime reportingPeriodStart, DateTime reportingPeriodEnd, string companyID,
            string companyName, Dictionary<string, object> company, FilingInfo fileInfo, PaymentInfo payInfo, bool validateAfterFileBuild);
    }
}
