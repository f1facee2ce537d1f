/*
 * Sets Detroit withholding to Quarterly or Monthly from the largest monthly liability of the prior
 * 12 months. It then fills the reporting period and computes the due date for that frequency. Both
 * frequencies get the same explanation text, though they use different date helpers. Any other
 * Frequency returns false.
 */
namespace Syvetix.EFP.DeadlineCalculator.PaymentWorkers
{
    /// <summary>
    /// Write-only; stores the viewer in the inherited payrollViewer field.
    /// </summary>
    public class MIDetroitLocalWithholdingPaymentWorker : PaymentWorker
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
            // Matches only the exact jurisdiction string shown, compared through TypeJur's ==
            // against a new instance.
            return tj == new TypeJur("Withholding", "US-MI-Detriot");
        }

        public override void DetermineFrequencyForLiability(TaxWithheldTransaction liability)
        {
        	string previousPeriod;
        	// The compared value is a maximum, so one large month in the prior 12 is enough to
        	// move the liability to Monthly.
        	decimal liabilityOverTheLast12Months = GetMaximumMnthlyLiabilityOver12Months(liability.TransactionDate, liability.TJ, out previousPeriod);
            // Inclusive limit: a largest month of exactly 100.00 gives Quarterly, and 100.01 gives
            // Monthly.
            if (liabilityOverTheLast12Months <= 100.00M)
            {
                liability.Frequency = "Quarterly";
                liability.ExplanationFrequency = "Detroit withholding payments are due quarterly if the monthly liability is under $100";
            }
            else
            {
            	liability.Frequency = "Monthly";
                liability.ExplanationFrequency = "Detroit withholding payments are due monthly if the monthly liability exceeds $100";
            }
        }

        protected override bool CalculateActualDueDate(TaxWithheldTransaction liability)
        {
            switch (liability.Frequency)
            {
                case "Quarterly":
                    FillWithQuarterlyReportingPeriodDates(liability);
                    // The period dates are filled first, but the due date is still derived from
                    // TransactionDate rather than from them.
                    liability.DueDate = DTGetLastDayOfMonthAfterQuarter(liability.TransactionDate);
                    liability.ExplanationDueDate = "Detroit withholding payments are always due 30 days after the end of the filing period.";
                    return true;

                case "Monthly":
                    FillWithMonthlyReportingPeriodDates(liability);
                    // Monthly due dates come from DTGetLastDayOfNextMonth on TransactionDate.
                    liability.DueDate = DTGetLastDayOfNextMonth(liability.TransactionDate);
                    liability.ExplanationDueDate = "Detroit withholding payments are always due 30 days after the end of the filing period.";
                    return true;

                // Any other Frequency returns false.
                default:
                    return false;
            }
        }
    }
}
