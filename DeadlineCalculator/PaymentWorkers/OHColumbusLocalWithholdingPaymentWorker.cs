/*
 * Assigns Columbus withholding Monthly or Quarterly from the local plus Ohio state liability, both
 * measured against June 30 of the year before the transaction. It then computes due dates for
 * Quarterly, Monthly or Semi-Monthly. Monthly starts on the 15th of the next month. It moves to
 * DTGetLastDayOfNextMonth when the reporting period ends in a quarter-end month. Semi-Monthly adds
 * five banking days through DTAddBankingDays. Any other string returns false.
 */
using System;





namespace Syvetix.EFP.DeadlineCalculator.PaymentWorkers
{
    public class OHColumbusLocalWithholdingPaymentWorker : PaymentWorker
    {
        /// <summary>
        /// Write-only; the viewer is kept in the inherited payrollViewer field.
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
            return tj == new TypeJur("Withholding", "US-OH-ColumbusCollection");
        }

        public override void DetermineFrequencyForLiability(TaxWithheldTransaction liability)
        {
            // Any transaction in year Y uses June 30 of year Y-1 as the reference date for both
            // liability lookups.
            DateTime startOfPeriodToCheck = new DateTime(liability.TransactionDate.Year - 1, 6, 30);
            decimal liabilityLast12Months = GetLast12MonthLiability(startOfPeriodToCheck, liability.TJ);
            // The state figure always comes from the fixed US-OH TypeJur, whatever liability.TJ
            // holds.
            decimal stateLiabilityLast12Months = GetLast12MonthLiability(startOfPeriodToCheck, new TypeJur("Withholding", "US-OH"));
            decimal totalLiability = liabilityLast12Months + stateLiabilityLast12Months;
            // Inclusive limit on the sum: exactly 2,000.00 gives Quarterly and 2,000.01 gives
            // Monthly.
            if (totalLiability <= 2000.00M)
            {
                liability.Frequency = "Quarterly";
                liability.ExplanationFrequency = "OH local jurisdictions are quarterly if the sum of the local tax liability and the state tax liability over the 12 month period ending on June 30th of the preceding calendar year does not exceed $2000.  The combined tax liability for that period was " + totalLiability.ToString("c") + ".";
            }
            else
            {
                liability.Frequency = "Monthly";
                liability.ExplanationFrequency = "OH local jurisdictions are monthly if the sum of the local tax liability and the state tax liability over the 12 month period ending on June 30th of the preceding calendar year does not exceed $2000.  The combined tax liability for that period was " + totalLiability.ToString("c") + ".";
            }
        }

        protected override bool CalculateActualDueDate(TaxWithheldTransaction liability)
        {
            switch (liability.Frequency)
            {
                case "Quarterly":
                    liability.DueDate = DTGetLastDayOfMonthAfterQuarter(liability.TransactionDate);
                    liability.ExplanationDueDate = "Quarterly withholding payments are due the last day of the month following the quarter.";
                    FillWithQuarterlyReportingPeriodDates(liability);
                    return true;

                case "Monthly":
                    // The explanation is set first because neither date branch below changes it.
                    liability.ExplanationDueDate = "Monthly payments are due the 15th day of the next month for the first two months of the quarter.  Payments are due the last day of the next month on the third month of the quarter.";
                    // This fill has to come before the quarter-end test, which reads
                    // ReportingPeriodEndDate.
                    FillWithMonthlyReportingPeriodDates(liability);
                    liability.DueDate = DTGetDayOfNextMonth(liability.TransactionDate, 15);
                    // A September period gives 9 % 3 == 0 and switches to DTGetLastDayOfNextMonth.
                    // An August period keeps the 15th.
                    if (liability.ReportingPeriodEndDate.Month % 3 == 0)
                    {
                        liability.DueDate = DTGetLastDayOfNextMonth(liability.TransactionDate);
                    }
                    return true;

                // DetermineFrequencyForLiability here never writes Semi-Monthly, so this case runs
                // only when Frequency is set that way by other means.
                case "Semi-Monthly":
                    liability.ExplanationDueDate = "Semi-Monthly payments are due the 5 banking days after the end of the semi-monthly period.";
                    FillWithSemiMonthlyReportingPeriodDates(liability);
                    // Counts five banking days from TransactionDate, not from the period end.
                    // liability.TJ goes to DTAddBankingDays with it.
                    liability.DueDate = DTAddBankingDays(liability.TransactionDate, 5, liability.TJ);
                    return true;

                // Unrecognised frequencies return false with no due date set.
                default:
                    return false;
            }
        }
    }
}
