/*
 * Treats every Amherst city, Ohio withholding liability as Quarterly. It sets the due date from
 * DTGetLastDayOfMonthAfterQuarter on TransactionDate and then fills the quarterly reporting
 * period.
 */
namespace Syvetix.EFP.DeadlineCalculator.PaymentWorkers
{
    public class OHAmherstLocalWithholdingPaymentWorker : PaymentWorker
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
            return tj == new TypeJur("Withholding", "US-OH-AmherstCity");
        }

        public override void DetermineFrequencyForLiability(TaxWithheldTransaction liability)
        {
            // The only frequency written, which matches how CalculateActualDueDate behaves.
            liability.Frequency = "Quarterly";
            liability.ExplanationFrequency = "All Ohio Amherst City withholding payments must be submitted quarterly";
        }

        /// <summary>
        /// There is no switch, so every Frequency value gets the quarterly date and period, and the
        /// method always returns true.
        /// </summary>
        protected override bool CalculateActualDueDate(TaxWithheldTransaction liability)
        {
            liability.DueDate = DTGetLastDayOfMonthAfterQuarter(liability.TransactionDate);
            liability.ExplanationDueDate = "Ohio Amherst City quarterly withholding payments are always due the last day of the month following the quarter.";
            FillWithQuarterlyReportingPeriodDates(liability);
            return true;
        }
    }
}
