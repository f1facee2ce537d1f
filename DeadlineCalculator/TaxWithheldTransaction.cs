using System;

namespace Syvetix.EFP.DeadlineCalculator
{
    /// <summary>
    /// One liability (the tax withheld on one check date) whose payment frequency and due date a
    /// payment worker fills in.
    /// </summary>
    public class TaxWithheldTransaction
    {
        public TypeJur TJ;
        /// <summary>
        /// The check date.
        /// </summary>
        public DateTime TransactionDate;
        /// <summary>
        /// "Quarterly", "Monthly", "Semi-Monthly" or "Quarter-Monthly"; left null, the worker decides it.
        /// </summary>
        public string Frequency;
        public string ExplanationFrequency;
        public DateTime DueDate;
        public string ExplanationDueDate;
        public DateTime ReportingPeriodStartDate;
        public DateTime ReportingPeriodEndDate;
    }
}
