/*
 * Gives Boone County, Kentucky withholding liabilities a fixed Quarterly frequency. It then sets
 * the due date from the month-after-quarter helper and fills the quarterly reporting period dates.
 * No ExplanationFrequency is written here.
 */
namespace Syvetix.EFP.DeadlineCalculator.PaymentWorkers
{
    public class KYBooneLocalWithholdingPaymentWorker : PaymentWorker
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

            return tj == new TypeJur("Withholding", "US-KY-BooneCounty");
        }

        public override void DetermineFrequencyForLiability(TaxWithheldTransaction liability)
        {
            // Only Quarterly is assigned, which is the one case CalculateActualDueDate handles.
            liability.Frequency = "Quarterly";
        }

        protected override bool CalculateActualDueDate(TaxWithheldTransaction liability)
        {
            switch (liability.Frequency)
            {
                case "Quarterly":
                    liability.DueDate = DTGetLastDayOfMonthAfterQuarter(liability.TransactionDate);
                    liability.ExplanationDueDate = "Boone County quarterly withholding payments are always due the last day of the month following the quarter.";
                    FillWithQuarterlyReportingPeriodDates(liability);
                    return true;

                // Any other Frequency returns false with no due date set.
                default:
                    return false;
            }
        }
    }
}
