using System;

namespace Syvetix.EFP.DeadlineCalculator
{
    /// <summary>
    /// The next return a filing worker works out for a TJ: its period and due date.
    /// </summary>
    public class FilingWorkerCalculations
    {
        public TypeJur TJ;
        public DateTime ReportingPeriodStart;
        public DateTime ReportingPeriodEnd;
        public DateTime FilingDueDateUTC;
        public string FilingFrequency;
        public string ReportingPeriodName;
    }
}
