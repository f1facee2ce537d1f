/*
 * Gives Jackson, Michigan withholding liabilities a fixed Quarterly frequency. It then fills the
 * quarterly reporting period and sets the due date from DTGetLastDayOfMonthAfterQuarter. A
 * Frequency other than Quarterly makes CalculateActualDueDate return false.
 */
namespace Syvetix.EFP.DeadlineCalculator.PaymentWorkers
{
    public class MIJacksonidentLocalWithholdingPaymentWorker : PaymentWorker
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
            return tj == new TypeJur("Withholding", "US-MI-Jacksonident");
        }

        public override void DetermineFrequencyForLiability(TaxWithheldTransaction liability)
        {
            // Quarterly is the only value set, so the single switch case below is the one normally
            // reached.
            liability.Frequency = "Quarterly";
            liability.ExplanationFrequency = "Jackson City withholding payments are due quarterly";
        }

        protected override bool CalculateActualDueDate(TaxWithheldTransaction liability)
        {
            switch (liability.Frequency)
            {
                case "Quarterly":
                    FillWithQuarterlyReportingPeriodDates(liability);
                    // The due date is taken from TransactionDate, after the period dates are
                    // filled.
                    liability.DueDate = DTGetLastDayOfMonthAfterQuarter(liability.TransactionDate);
                    liability.ExplanationDueDate = "Jackson City withholding payments are always due the 30 days after the end of the filing period.";
                    return true;

                // Unrecognised frequencies return false with no due date.
                default:
                    return false;
            }
        }
    }
}
