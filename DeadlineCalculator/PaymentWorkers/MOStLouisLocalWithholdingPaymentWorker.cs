/*
 * Sets St. Louis withholding to Monthly and computes due dates and reporting periods for Monthly
 * or Quarterly. In Monthly, the due date on the 15th is replaced by DTGetLastDayOfNextMonth when
 * the reporting period ends in a quarter-end month. Other frequencies return false.
 */
namespace Syvetix.EFP.DeadlineCalculator.PaymentWorkers
{
    /// <summary>
    /// Write-only; the viewer is kept in the inherited payrollViewer field.
    /// </summary>
    public class MOStLouisLocalWithholdingPaymentWorker : PaymentWorker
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
            return tj == new TypeJur("Withholding", "US-MO-St.Louis");
        }

        public override void DetermineFrequencyForLiability(TaxWithheldTransaction liability)
        {
            // Only Monthly is written, so the Quarterly case applies only when Frequency holds
            // that value by other means.
            liability.Frequency = "Monthly";
            liability.ExplanationFrequency = "The default withholding payments frequency is monthly";
        }

        protected override bool CalculateActualDueDate(TaxWithheldTransaction liability)
        {
            switch (liability.Frequency)
            {
                case "Quarterly":
                    FillWithQuarterlyReportingPeriodDates(liability);
                    liability.DueDate = DTGetLastDayOfMonthAfterQuarter(liability.TransactionDate);
                    liability.ExplanationDueDate = "St. Louis quarterly withholding payments are due at the end of the month after the quarter";
                    return true;

                case "Monthly":
                    // Must stay before the quarter-end test, which reads ReportingPeriodEndDate.
                    FillWithMonthlyReportingPeriodDates(liability);
                    liability.DueDate = DTGetDayOfNextMonth(liability.TransactionDate, 15);
                    // A June period gives 6 % 3 == 0 and moves to DTGetLastDayOfNextMonth, while a
                    // May period keeps the 15th.
                    if (liability.ReportingPeriodEndDate.Month % 3 == 0)
                    {
                        liability.DueDate = DTGetLastDayOfNextMonth(liability.TransactionDate);
                    }
                    liability.ExplanationDueDate = "St. Louis monthly withholding payments are due on the 15th day of the following month for the first two months of the quarter.   Payments are due on the last day of the following month for the last month of the quarter.";
                    return true;

                // Any other Frequency returns false.
                default:
                    return false;
            }
        }
    }
}
