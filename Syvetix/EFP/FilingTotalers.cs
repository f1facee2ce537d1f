using System;
using System.Collections.Generic;
using Syvetix.EFP.EFPCommon.EFPWebServiceSpace;

namespace Syvetix.EFP
{
    /// <summary>
    /// The generic filing totalers come after every other totaler (priority 5) and hand on the e-file creator's totals.
    /// </summary>
    public partial class UnemploymentFilingTotaler
    {
        public int Priority { get { return 5; } }

        public List<EFPTotal> GetTotals(IDataProvider dataProvider, FilingInfo eFiling, DateTime reportingPeriodStart, DateTime reportingPeriodEnd,
            List<EFPTotal> totalsFromCreator, List<EFPError> additionalErrors, SourceWorkspaceType sourceWorkspaceType)
        {
            return totalsFromCreator;
        }
    }
}

namespace Syvetix.EFP.Totalers
{
    public partial class WithholdingFilingTotaler
    {
        public int Priority { get { return 5; } }

        public List<EFPTotal> GetTotals(IDataProvider dataProvider, FilingInfo eFiling, DateTime reportingPeriodStart, DateTime reportingPeriodEnd,
            List<EFPTotal> totalsFromCreator, List<EFPError> additionalErrors, SourceWorkspaceType sourceWorkspaceType)
        {
            return totalsFromCreator;
        }
    }

    public partial class AnnualWithholdingFilingTotaler
    {
        public int Priority { get { return 5; } }

        public List<EFPTotal> GetTotals(IDataProvider dataProvider, FilingInfo eFiling, DateTime reportingPeriodStart, DateTime reportingPeriodEnd,
            List<EFPTotal> totalsFromCreator, List<EFPError> additionalErrors, SourceWorkspaceType sourceWorkspaceType)
        {
            return totalsFromCreator;
        }
    }

    public partial class NewHireFilingTotaler
    {
        public int Priority { get { return 5; } }

        public List<EFPTotal> GetTotals(IDataProvider dataProvider, FilingInfo eFiling, DateTime reportingPeriodStart, DateTime reportingPeriodEnd,
            List<EFPTotal> totalsFromCreator, List<EFPError> additionalErrors, SourceWorkspaceType sourceWorkspaceType)
        {
            return totalsFromCreator;
        }
    }
}
