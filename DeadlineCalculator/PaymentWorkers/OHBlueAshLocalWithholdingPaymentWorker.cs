/*
 * Decides Monthly or Quarterly for Blue Ash city, Ohio withholding from the local liability plus
 * the Ohio state liability. Both liabilities are measured against June 30 of the year before the
 * transaction. CalculateActualDueDate then sets the due date and reporting period for that
 * Frequency string and returns false for any other.
 */
using System;





namespace Syvetix.EFP.DeadlineCalculator.PaymentWorkers
{
    public class OHBlueAshLocalWithholdingPaymentWorker : PaymentWorker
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
            return tj == new TypeJur("Withholding", "US-OH-BlueAshCity");
        }

        public override void DetermineFrequencyForLiability(TaxWithheldTransaction liability)
        {
            // The reference date depends only on the transaction year. Any transaction in year Y
            // uses June 30 of year Y-1, whatever its month.
            DateTime startOfPeriodToCheck = new DateTime(liability.TransactionDate.Year - 1, 6, 30);
            decimal liabilityLast12Months = GetLast12MonthLiability(startOfPeriodToCheck, liability.TJ);
            // The state liability comes from the fixed US-OH TypeJur, measured against the same
            // reference date as the local one.
            decimal stateLiabilityLast12Months = GetLast12MonthLiability(startOfPeriodToCheck, new TypeJur("Withholding", "US-OH"));
            decimal totalLiability = liabilityLast12Months + stateLiabilityLast12Months;
            // Inclusive limit on the sum: local 500.00 plus state 1,500.00 equals 2,000.00 and
            // gives Quarterly, while one cent more gives Monthly.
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
                    // The due date comes from TransactionDate. The quarterly period is filled
                    // afterwards.
                    liability.DueDate = DTGetLastDayOfMonthAfterQuarter(liability.TransactionDate);
                    liability.ExplanationDueDate = "OH local jurisdiction quarterly withholding filings are always due the last day of the month following the quarter.";
                    FillWithQuarterlyReportingPeriodDates(liability);
                    return true;

                case "Monthly":
                    // Day 15 is passed to DTGetDayOfNextMonth for every month, with no quarter-end
                    // change.
                    liability.DueDate = DTGetDayOfNextMonth(liability.TransactionDate, 15);
                    liability.ExplanationDueDate = "Filings are always due the 15th day of the next month.";
                    FillWithMonthlyReportingPeriodDates(liability);
                    return true;

                // Unrecognised frequencies return false.
                default:
                    return false;
            }
        }
    }
}
