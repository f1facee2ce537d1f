/*
 * Sets Lorain city, Ohio withholding to Monthly, then computes a due date and reporting period for
 * Monthly or Quarterly. Unlike the other workers here, the switch has no default. An unmatched
 * Frequency still reaches the final return true with no date assigned.
 */
namespace Syvetix.EFP.DeadlineCalculator.PaymentWorkers
{
    /// <summary>
    /// Write-only; stores the viewer in the inherited payrollViewer field.
    /// </summary>
    public class OHLorainLocalWithholdingPaymentWorker : PaymentWorker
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
            return tj == new TypeJur("Withholding", "US-OH-LorainCity");
        }

        public override void DetermineFrequencyForLiability(TaxWithheldTransaction liability)
        {
            // Only Monthly is written, so the Quarterly case applies only when Frequency holds
            // that value by other means.
            liability.Frequency = "Monthly";
            liability.ExplanationFrequency = "The default payment frequency for Lorain City withholding payments is Monthly";
        }

        protected override bool CalculateActualDueDate(TaxWithheldTransaction liability)
        {
            switch (liability.Frequency)
            {
                case "Quarterly":
                    FillWithQuarterlyReportingPeriodDates(liability);
                    // The due date depends on TransactionDate alone, after the period dates are
                    // filled.
                    liability.DueDate = DTGetLastDayOfMonthAfterQuarter(liability.TransactionDate);
                    liability.ExplanationDueDate = "Lorain quarterly withholding payments are due the last day of the month following the quarter.";
                    break;

                case "Monthly":
                    // Day 15 is passed to DTGetDayOfNextMonth for every month, with no quarter-end
                    // adjustment.
                    liability.DueDate = DTGetDayOfNextMonth(liability.TransactionDate, 15);
                    liability.ExplanationDueDate = "Lorain monthly payments are due the 15th day of the next month.";
                    FillWithMonthlyReportingPeriodDates(liability);
                    break;
            }

            // Neither case returns, so control always falls through to here. With any other
            // Frequency, DueDate and the reporting dates keep the values they already had.
            return true;   //For all frequencies this jurisdiction always returns true 
        }
    }
}
