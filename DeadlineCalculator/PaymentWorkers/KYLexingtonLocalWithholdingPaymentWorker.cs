/*
 * Picks Monthly or Quarterly for Lexington-Fayette withholding from the average monthly liability
 * of the prior 12 months. It then sets a due date and reporting period from that choice. Monthly
 * dates start on the 15th of the next month. A quarter-end month moves that date to the last day
 * of the due date's month. Frequencies other than Monthly or Quarterly return false.
 */
namespace Syvetix.EFP.DeadlineCalculator.PaymentWorkers
{
    /// <summary>
    /// Write-only; the viewer is kept in the inherited payrollViewer field.
    /// </summary>
    public class KYLexingtonLocalWithholdingPaymentWorker : PaymentWorker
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

            return tj == new TypeJur("Withholding", "US-KY-LexingtonFayetteUrban");
        }

        public override void DetermineFrequencyForLiability(TaxWithheldTransaction liability)
        {
        	string previousPeriod;
        	// Compares an average monthly figure, not a total, even though the explanation text
        	// speaks of liability over 12 months.
        	decimal liabilityOverTheLast12Months = GetAverageMnthlyLiabilityOver12Months(liability.TransactionDate, liability.TJ, out previousPeriod);
            // Inclusive limit: an average of 300.00 gives Quarterly and 300.01 gives Monthly. The
            // amount is shown in current-culture currency format.
            if (liabilityOverTheLast12Months <= 300.00M)
            {
                liability.Frequency = "Quarterly";
                liability.ExplanationFrequency = "Lexington-Fayette Urban withholding payments are due quarterly if the local tax liability over the last 12 months does not exceed $300.  The tax liability for that period was " + liabilityOverTheLast12Months.ToString("c") + ".";
            }
            else
            {
            	liability.Frequency = "Monthly";
                liability.ExplanationFrequency = "Lexington-Fayette Urban withholding payments are due monthly if the local tax liability over the last 12 months exceeds $300.  The tax liability for that period was " + liabilityOverTheLast12Months.ToString("c") + ".";
            }
        }

        protected override bool CalculateActualDueDate(TaxWithheldTransaction liability)
        {
            switch (liability.Frequency)
            {
                case "Quarterly":
                    // Quarterly dates come straight from DTGetLastDayOfMonthAfterQuarter on
                    // TransactionDate, followed by the quarterly period fill.
                    liability.DueDate = DTGetLastDayOfMonthAfterQuarter(liability.TransactionDate);
                    liability.ExplanationDueDate = "Lexington-Fayette Urban quarterly withholding payments are always due the last day of the month following the quarter.";
                    FillWithQuarterlyReportingPeriodDates(liability);
                    return true;

                case "Monthly":
                    // Every monthly liability starts here. Only the quarter-end test below can
                    // replace this date and its explanation.
                    liability.DueDate = DTGetDayOfNextMonth(liability.TransactionDate, 15);
                    liability.ExplanationDueDate = "Lexington-Fayette Urban monthly payments are always due the 15th of the next month.";
                    // A period ending a quarter is due at the end of the next month: a March
                    // transaction gives April 30, a February one stays on March 15.
                    if (liability.TransactionDate.Month % 3 == 0)
                    {
                    	// This moves the date to the last day of the due date's own month. April 15
                    	// becomes April 30.
                    	liability.DueDate = DTGetLastDayOfMonth(liability.DueDate);
                    	liability.ExplanationDueDate = "Lexington-Fayette Urban monthly payments are due on the last day of the month following the quarter when it is a quarter end month.";
                    }
                    // The reporting period is filled only after the due date is final, whichever
                    // branch ran.
                    FillWithMonthlyReportingPeriodDates(liability);
                    return true;

                default:
                    // Any other Frequency returns false with no due date set.
                    return false;
            }
        }
    }
}
