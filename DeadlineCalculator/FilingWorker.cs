using System;

namespace Syvetix.EFP.DeadlineCalculator
{
    /// <summary>
    /// Works out the next return of the one TJ it supports: its reporting period and due date.
    /// </summary>
    public abstract class FilingWorker : DeadlineWorker
    {
        /// <summary>
        /// Null when the TJ files no return of that frequency.
        /// </summary>
        protected abstract FilingWorkerCalculations GetFilingWorkerCalculations(TypeJur tj, string frequencyOfPaymentAssociatedWithThisFiling, DateTime periodEndDateOfMostRecentFiling, DateTime lastCheckDate);

        /// <summary>
        /// The return after the one whose period ended on periodEndDateOfMostRecentFiling (DateTime.MinValue
        /// when none was filed), judged on the liabilities payrollViewer holds.
        /// </summary>
        public FilingWorkerCalculations CalculateNextFiling(IPayrollViewer payrollViewer, TypeJur tj, string frequency, DateTime periodEndDateOfMostRecentFiling, DateTime lastCheckDate)
        {
            this.payrollViewer = payrollViewer;
            return GetFilingWorkerCalculations(tj, frequency, periodEndDateOfMostRecentFiling, lastCheckDate);
        }
    }
}
