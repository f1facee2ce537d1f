/*
 * Picks Monthly or Quarterly for Clyde city, Ohio withholding from the average monthly liability
 * of the prior 12 months. It then derives the due date and reporting period from that choice. Both
 * frequencies end on a last-day-of-month date from the helpers. Other strings make
 * CalculateActualDueDate return false.
 */
namespace Syvetix.EFP.DeadlineCalculator.PaymentWorkers
{
    /// <summary>
    /// Write-only; stores the viewer in the inherited payrollViewer field.
    /// </summary>
    public class OHClydeLocalWithholdingPaymentWorker : PaymentWorker
    {
        public IPayrollViewer PayrollViewer
        {
            set
            {
                this.payrollViewer = value;
            }
        }

        public override bool SupportsTJ(TypeJur tj)
        {
            return tj == new TypeJur("Withholding", "US-OH-ClydeCity");
        }

        public override void DetermineFrequencyForLiability(TaxWithheldTransaction liability)
        {
            string previousPeriod;
            // The compared figure is an average per month. previousPeriod is filled by the helper
            // but not read here.
            decimal liabilityOverTheLast12Months = GetAverageMnthlyLiabilityOver12Months(liability.TransactionDate, liability.TJ, out previousPeriod);
            // Inclusive limit: an average of 1,000.00 gives Quarterly and 1,000.01 gives Monthly.
            if (liabilityOverTheLast12Months <= 1000.00M)
            {
                liability.Frequency = "Quarterly";
                liability.ExplanationFrequency = "Clyde withholding payments are due quarterly if the local tax liability over the last 12 months does not exceed $1000.  The tax liability for that period was " + liabilityOverTheLast12Months.ToString("c") + ".";
            }
            else
            {
                liability.Frequency = "Monthly";
                liability.ExplanationFrequency = "Clyde withholding payments are due monthly if the local tax liability over the last 12 months exceeds $1000.  The tax liability for that period was " + liabilityOverTheLast12Months.ToString("c") + ".";
            }
        }

        protected override bool CalculateActualDueDate(TaxWithheldTransaction liability)
        {
            switch (liability.Frequency)
            {
                case "Quarterly":
                    // The due date depends on TransactionDate alone, and the quarterly period is
                    // filled afterwards.
                    liability.DueDate = DTGetLastDayOfMonthAfterQuarter(liability.TransactionDate);
                    liability.ExplanationDueDate = "Clyde quarterly payments are always due the last day of the month following the quarter.";
                    FillWithQuarterlyReportingPeriodDates(liability);
                    return true;

                case "Monthly":
                    // Monthly uses DTGetLastDayOfNextMonth for every month, not a 15th-of-month
                    // date.
                    liability.DueDate = DTGetLastDayOfNextMonth(liability.TransactionDate);
                    liability.ExplanationDueDate = "Clyde monthly payments are always due the last day of the next month.";
                    FillWithMonthlyReportingPeriodDates(liability);
                    return true;

                // Unrecognised frequencies return false.
                default:
                    return false;
            }
        }
    }
}
