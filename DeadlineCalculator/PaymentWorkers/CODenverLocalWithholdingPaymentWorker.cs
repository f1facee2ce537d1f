/*
 * Sets every Denver withholding liability to Monthly, then derives its due date and reporting
 * period from that Frequency string. CalculateActualDueDate also handles Quarterly. Any value
 * other than Monthly or Quarterly returns false and leaves the due date unset.
 */
namespace Syvetix.EFP.DeadlineCalculator.PaymentWorkers
{
    public class CODenverLocalWithholdingPaymentWorker : PaymentWorker
    {
        /// <summary>
        /// Write-only; stores the viewer in the inherited payrollViewer field.
        /// </summary>
        public IPayrollViewer PayrollViewer
        {
            set
            {
                this.payrollViewer = value;
            }
        }

        public override bool SupportsTJ(TypeJur tj)
        {
            return tj == new TypeJur("Withholding", "US-CO-Denver");
        }

        public override void DetermineFrequencyForLiability(TaxWithheldTransaction liability)
        {
            // This method never yields Quarterly, so the Quarterly case below applies only when
            // Frequency holds that value by other means.
            liability.Frequency = "Monthly";
            liability.ExplanationFrequency = "The default withholding payments frequency is monthly if you have 10 or more employees";
        }

        protected override bool CalculateActualDueDate(TaxWithheldTransaction liability)
        {
            switch (liability.Frequency)
            {
                case "Quarterly":
                    FillWithQuarterlyReportingPeriodDates(liability);
                    // The due date is taken from TransactionDate, not from the reporting period
                    // dates filled just before it.
                    liability.DueDate = DTGetLastDayOfMonthAfterQuarter(liability.TransactionDate);
                    liability.ExplanationDueDate = "Denver quarterly withholding payments are due at the end of the month after the quarter";
                    return true;

                case "Monthly":
                    FillWithMonthlyReportingPeriodDates(liability);
                    // Every month goes through DTGetLastDayOfNextMonth on TransactionDate. The
                    // code makes no quarter-end distinction here.
                    liability.DueDate = DTGetLastDayOfNextMonth(liability.TransactionDate);
                    liability.ExplanationDueDate = "Denver monthly withholding payments are due on the 15th day of the following month for the first two months of the quarter.   Payments are due on the last day of the following month for the last month of the quarter.";
                    return true;

                // Unrecognised frequencies return false, and this method leaves DueDate untouched.
                default:
                    return false;
            }
        }

    }
}
