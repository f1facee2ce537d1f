/*
 * Sets payment frequency and due dates for Mason city Ohio withholding liabilities.
 * DetermineFrequencyForLiability adds the local and the state ("US-OH") liability over a 12-month
 * window and stores Quarterly or Monthly on the liability. CalculateActualDueDate then branches on
 * that stored Frequency, so it must run after the frequency has been set.
 */
using System;

using System.Data.Linq;


namespace Syvetix.EFP.DeadlineCalculator.PaymentWorkers
{
    public class OHCMasonLocalWithholdingPaymentWorker : PaymentWorker
    {
        public override bool SupportsTJ(TypeJur tj)
        {
            return (tj == new TypeJur("Withholding", "US-OH-MasonCity"));
        }

        /// <summary>
        /// Write-only; stores the viewer in the inherited payrollViewer field.
        /// </summary>
        public IPayrollViewer PayrollViewer
        {
            set
            {
                payrollViewer = value;
            }
        }

        public override void DetermineFrequencyForLiability(TaxWithheldTransaction liability)
        {
            // The window ends June 30 of the year before the transaction; a transaction in year Y
            // uses June 30 of Y-1, whatever its month.
            DateTime dueDateLast12MonthInclusive = new DateTime(liability.TransactionDate.Year - 1, 06, 30);

            decimal liabilityLast12Months = GetLast12MonthLiability(dueDateLast12MonthInclusive, liability.TJ);
            decimal stateLiabilityLast12Months = GetLast12MonthLiability(dueDateLast12MonthInclusive, new TypeJur("Withholding", "US-OH"));

            decimal totalLiability = liabilityLast12Months + stateLiabilityLast12Months;

            // The limit is inclusive: 1500 local plus 500 state gives exactly 2000, which is still
            // Quarterly.
            if (totalLiability <= 2000M)
            {
                liability.Frequency = "Quarterly";
                liability.ExplanationFrequency = "OH local jurisdictions are quarterly if the sum of the local tax liability and the state tax liability over " +
                    "the 12 month period ending on June 30th of the preceding calendar year does not exceed $2000.  " +
                    "The combined tax liability for that period was " + totalLiability.ToString("c") + ".";
            }
            else
            {
                liability.Frequency = "Monthly";
                liability.ExplanationFrequency = "OH local jurisdictions are monthly if the sum of the local tax liability and the state tax liability over " +
                    "the 12 month period ending on June 30th of the preceding calendar year exceeds $2000.  " +
                    "The combined tax liability for that period was " + totalLiability.ToString("c") + ".";
            }
        }

        protected override bool CalculateActualDueDate(TaxWithheldTransaction liability)
        {
            if (liability.Frequency == "Quarterly")
            {
                liability.ExplanationDueDate = "Quarterly withholding payments are due the last day of the month following the quarter.";
                FillWithQuarterlyReportingPeriodDates(liability);
                // Uses the ReportingPeriodEndDate filled by the call above, so that call must come
                // first.
                liability.DueDate = DTGetDayOfNextMonth(liability.ReportingPeriodEndDate, 15);
                return true;
            }
            else if (liability.Frequency == "Monthly")
            {
                liability.ExplanationDueDate = "Monthly payments are due the 15th day of the next month.";
                FillWithMonthlyReportingPeriodDates(liability);
                // Monthly due dates are based on the TransactionDate rather than on a period end.
                liability.DueDate = DTGetDayOfNextMonth(liability.TransactionDate, 15);
                return true;
            }
            else
                return false;
        }

    }
}
