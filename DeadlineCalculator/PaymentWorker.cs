using System;
using System.Linq;

namespace Syvetix.EFP.DeadlineCalculator
{
    /// <summary>
    /// Works out the payment frequency and due date of a liability for the one TJ it supports. The
    /// lookback helpers read the payroll viewer a subclass is given through its PayrollViewer setter.
    /// </summary>
    public abstract class PaymentWorker : DeadlineWorker
    {
        public abstract void DetermineFrequencyForLiability(TaxWithheldTransaction liability);

        /// <summary>
        /// Sets DueDate, ExplanationDueDate and the reporting period for liability.Frequency; false when
        /// the worker has no rule for that frequency.
        /// </summary>
        protected abstract bool CalculateActualDueDate(TaxWithheldTransaction liability);

        /// <summary>
        /// Determines the frequency unless it was already set (some frequencies are known only from
        /// elsewhere), then the due date.
        /// </summary>
        public bool CalculateDueDate(TaxWithheldTransaction liability)
        {
            if (liability.Frequency == null)
                DetermineFrequencyForLiability(liability);
            return CalculateActualDueDate(liability);
        }

        /// <summary>
        /// The liability of the 12 months ending on endInclusive.
        /// </summary>
        protected decimal GetLast12MonthLiability(DateTime endInclusive, TypeJur tj)
        {
            return payrollViewer.GetPaymentLiability(tj, endInclusive.AddMonths(-12).AddDays(1), endInclusive);
        }

        protected bool HasHadAMonthlyLiabilityOver50DollarsDuringLastCalendarYear(DateTime transactionDate, TypeJur tj)
        {
            string lastYear;
            return GetLiabilitiesOfPeriods(new DateTime(transactionDate.Year - 1, 1, 1), 12, 1, tj, out lastYear).Any(amount => amount > 50M);
        }

        // The lookbacks below cover the 12 whole months, or 4 whole quarters, before the one of transactionDate;
        // previousPeriod names them, e.g. "1/1/2010 - 12/31/2010".

        protected decimal GetAverageMnthlyLiabilityOver12Months(DateTime transactionDate, TypeJur tj, out string previousPeriod)
        {
            return GetLiabilitiesOfPeriods(DTGetFirstDayOfMonth(transactionDate).AddMonths(-12), 12, 1, tj, out previousPeriod).Average();
        }

        protected decimal GetMaximumMnthlyLiabilityOver12Months(DateTime transactionDate, TypeJur tj, out string previousPeriod)
        {
            return GetLiabilitiesOfPeriods(DTGetFirstDayOfMonth(transactionDate).AddMonths(-12), 12, 1, tj, out previousPeriod).Max();
        }

        protected decimal GetAverageQtrLiabilityOver12Months(DateTime transactionDate, TypeJur tj, out string previousPeriod)
        {
            return GetLiabilitiesOfPeriods(DTGetFirstDayOfQuarter(transactionDate).AddMonths(-12), 4, 3, tj, out previousPeriod).Average();
        }

        protected decimal GetMaximumQtrlyLiabilityOver12Months(DateTime transactionDate, TypeJur tj, out string previousPeriod)
        {
            return GetLiabilitiesOfPeriods(DTGetFirstDayOfQuarter(transactionDate).AddMonths(-12), 4, 3, tj, out previousPeriod).Max();
        }

        private decimal[] GetLiabilitiesOfPeriods(DateTime start, int periods, int monthsEach, TypeJur tj, out string previousPeriod)
        {
            decimal[] amounts = new decimal[periods];
            for (int i = 0; i < periods; i++)
                amounts[i] = payrollViewer.GetPaymentLiability(tj, start.AddMonths(i * monthsEach), start.AddMonths((i + 1) * monthsEach).AddDays(-1));
            previousPeriod = start.ToShortDateString() + " - " + start.AddMonths(periods * monthsEach).AddDays(-1).ToShortDateString();
            return amounts;
        }

        protected static void FillWithQuarterlyReportingPeriodDates(TaxWithheldTransaction liability)
        {
            liability.ReportingPeriodStartDate = DTGetFirstDayOfQuarter(liability.TransactionDate);
            liability.ReportingPeriodEndDate = DTGetLastDayOfQuarter(liability.TransactionDate);
        }

        protected static void FillWithMonthlyReportingPeriodDates(TaxWithheldTransaction liability)
        {
            liability.ReportingPeriodStartDate = DTGetFirstDayOfMonth(liability.TransactionDate);
            liability.ReportingPeriodEndDate = DTGetLastDayOfMonth(liability.TransactionDate);
        }

        /// <summary>
        /// The 1st to the 15th, or the 16th to the month's end.
        /// </summary>
        protected static void FillWithSemiMonthlyReportingPeriodDates(TaxWithheldTransaction liability)
        {
            bool firstHalf = liability.TransactionDate.Day <= 15;
            liability.ReportingPeriodStartDate = DTGetDayOfMonth(liability.TransactionDate, firstHalf ? 1 : 16);
            liability.ReportingPeriodEndDate = firstHalf ? DTGetDayOfMonth(liability.TransactionDate, 15) : DTGetLastDayOfMonth(liability.TransactionDate);
        }
    }
}
