/*
 * Chooses Monthly or Quarterly for Covington city withholding from the largest quarterly liability
 * over the prior 12 months. It then computes a 15th-of-month due date and fills the matching
 * reporting period. CalculateActualDueDate depends on the Frequency string written by
 * DetermineFrequencyForLiability, and any other value returns false.
 */
namespace Syvetix.EFP.DeadlineCalculator.PaymentWorkers
{
    public class KYCovingtonLocalWithholdingPaymentWorker : PaymentWorker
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

            return tj == new TypeJur("Withholding", "US-KY-CovigntonCity");
        }

        public override void DetermineFrequencyForLiability(TaxWithheldTransaction liability)
        {
        	string previousPeriod;
        	// The helper's result is the single figure compared against the limit below. The
        	// previousPeriod out value is not read in this method.
        	decimal liabilityOverTheLast12Months = GetMaximumQtrlyLiabilityOver12Months(liability.TransactionDate, liability.TJ, out previousPeriod);
            // The limit is inclusive: a maximum of 450.00 stays Quarterly and 450.01 becomes
            // Monthly. The "c" format prints the amount as current-culture currency.
            if (liabilityOverTheLast12Months <= 450.00M)
            {
                liability.Frequency = "Quarterly";
                liability.ExplanationFrequency = "Covignton City withholding payments are due quarterly if the local tax liability over the last 12 months does not exceed $450.  The tax liability for that period was " + liabilityOverTheLast12Months.ToString("c") + ".";
            }
            else
            {
            	liability.Frequency = "Monthly";
                liability.ExplanationFrequency = "Covignton City withholding payments are due monthly if the local tax liability over the last 12 months exceeds $450.  The tax liability for that period was " + liabilityOverTheLast12Months.ToString("c") + ".";
            }
        }

        protected override bool CalculateActualDueDate(TaxWithheldTransaction liability)
        {
            switch (liability.Frequency)
            {
                case "Quarterly":
                    // DTGetDayOfMonth is asked for day 15 of the month-after-quarter date that
                    // DTGetLastDayOfMonthAfterQuarter returns.
                    liability.DueDate = DTGetDayOfMonth(DTGetLastDayOfMonthAfterQuarter(liability.TransactionDate), 15);
                    liability.ExplanationDueDate = "Covignton City quarterly withholding payments are always due the 13th day of the month following the quarter.";
                    FillWithQuarterlyReportingPeriodDates(liability);
                    return true;

                case "Monthly":
                    // Passes TransactionDate and day 15 to DTGetDayOfNextMonth. The reporting
                    // period is filled after the due date.
                    liability.DueDate = DTGetDayOfNextMonth(liability.TransactionDate, 15);
                    liability.ExplanationDueDate = "Covignton City monthly payments are always due the 15th of the next month.";
                    FillWithMonthlyReportingPeriodDates(liability);
                    return true;

                // Unrecognised frequencies return false.
                default:
                    return false;
            }
        }
    }
}
