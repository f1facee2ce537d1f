using System;
using System.Collections.Generic;
using Syvetix.EFP.EFPCommon.EFPWebServiceSpace;

namespace Syvetix.EFP
{
    /// <summary>
    /// Works out the review totals of a filing. EFPCore.GetTotaler takes, of those whose three Supports* accept the
    /// filing, the one with the lowest Priority.
    /// </summary>
    public interface IEFPTotaler
    {
        bool SupportsSubmissionType(SubmissionType submissionType);
        bool SupportsAtlasType(string atlasType);
        bool SupportsJurisdiction(string jurisdiction);
        int Priority { get; }

        /// <summary>
        /// The filing's totals, one set per company; totalsFromCreator are the e-file creator's totals, and warnings go
        /// to additionalErrors.
        /// </summary>
        List<EFPTotal> GetTotals(IDataProvider dataProvider, FilingInfo eFiling, DateTime reportingPeriodStart, DateTime reportingPeriodEnd,
            List<EFPTotal> totalsFromCreator, List<EFPError> additionalErrors, SourceWorkspaceType sourceWorkspaceType);
    }
}
