/*
 * Picks Monthly or Quarterly for Louisville city withholding from the average quarterly liability
 * of the prior 12 months, then sets the due date and reporting period. Quarterly is due on the
 * date DTGetLastDayOfMonthAfterQuarter returns, and Monthly on the 15th via DTGetDayOfNextMonth.
 * Other frequencies return false.
 */
namespace Syvetix.EFP.DeadlineCalculator.PaymentWorkers
{
    /// <summary>
    /// Write-only; the viewer is kept in the inherited payrollViewer field.
    /// </summary>
    public class KYLouisvilleLocalWithholdingPaymentWorker : PaymentWorker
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

            return tj == new TypeJur("Withholding", "US-KY-LouisvilleCity");
        }

        public override void DetermineFrequencyForLiability(TaxWithheldTransaction liability)
        {
        	string previousPeriod;
        	// The figure is an average per quarter over 12 months. previousPeriod is filled but
        	// not read here.
        	decimal liabilityOverTheLast12Months = GetAverageQtrLiabilityOver12Months(liability.TransactionDate, liability.TJ, out previousPeriod);
            // Strict limit: 2,999.99 stays Quarterly, and exactly 3,000.00 becomes Monthly. The
            // Kentucky workers above use <= instead.
            if (liabilityOverTheLast12Months < 3000.00M)
            {
                liability.Frequency = "Quarterly";
                liability.ExplanationFrequency = "Louisville City withholding payments are due quarterly if the local tax liability over the last 4 quarters does not exceed $3,000.  The tax liability for that period was " + liabilityOverTheLast12Months.ToString("c") + ".";
            }
            else
            {
            	liability.Frequency = "Monthly";
                liability.ExplanationFrequency = "Louisville City withholding payments are due monthly if the local tax liability over the last 4 quarters equals or exceeds $3,000.  The tax liability for that period was " + liabilityOverTheLast12Months.ToString("c") + ".";
            }
        }

        protected override bool CalculateActualDueDate(TaxWithheldTransaction liability)
        {
            switch (liability.Frequency)
            {
                case "Quarterly":
                    // The due date comes from TransactionDate alone. The quarterly period is
                    // filled afterwards.
                    liability.DueDate = DTGetLastDayOfMonthAfterQuarter(liability.TransactionDate);
                    liability.ExplanationDueDate = "Louisville City quarterly withholding payments are always due the last day of the month following the quarter.";
                    FillWithQuarterlyReportingPeriodDates(liability);
                    return true;

                case "Monthly":
                    // Day 15 is passed to DTGetDayOfNextMonth for every month, with no quarter-end
                    // adjustment.
                    liability.DueDate = DTGetDayOfNextMonth(liability.TransactionDate, 15);
                    liability.ExplanationDueDate = "Louisville City monthly payments are always due the 15th of the next month.";
                    FillWithMonthlyReportingPeriodDates(liability);
                    return true;

                // Unrecognised frequencies return false.
                default:
                    return false;
            }
        }
    }
}
