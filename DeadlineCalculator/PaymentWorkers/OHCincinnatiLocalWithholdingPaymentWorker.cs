/*
 * Chooses Monthly or Quarterly for Cincinnati city withholding from a combined local and Ohio
 * state liability. Both are measured against June 30 of the year before the transaction.
 * CalculateActualDueDate then sets the due date and reporting period for that frequency. Any other
 * string returns false.
 */
using System;





namespace Syvetix.EFP.DeadlineCalculator.PaymentWorkers
{
    public class OHCincinnatiLocalWithholdingPaymentWorker : PaymentWorker
    {
        /// <summary>
        /// Write-only; the viewer goes into the inherited payrollViewer field.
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
            return tj == new TypeJur("Withholding", "US-OH-CincinnatiCity");
        }

        public override void DetermineFrequencyForLiability(TaxWithheldTransaction liability)
        {
            // Built from TransactionDate.Year - 1 only. A transaction in January and one in
            // December of the same year share the same reference date.
            DateTime startOfPeriodToCheck = new DateTime(liability.TransactionDate.Year - 1, 6, 30);
            decimal liabilityLast12Months = GetLast12MonthLiability(startOfPeriodToCheck, liability.TJ);
            // The same reference date is reused with the fixed US-OH TypeJur, so both figures
            // cover one window.
            decimal stateLiabilityLast12Months = GetLast12MonthLiability(startOfPeriodToCheck, new TypeJur("Withholding", "US-OH"));
            decimal totalLiability = liabilityLast12Months + stateLiabilityLast12Months;
            // A combined 2,000.00 is still Quarterly, and 2,000.01 is Monthly. The explanation
            // prints the total in current-culture currency.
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
                    // Quarterly due dates derive from TransactionDate before the period fill.
                    liability.DueDate = DTGetLastDayOfMonthAfterQuarter(liability.TransactionDate);
                    liability.ExplanationDueDate = "OH local jurisdiction quarterly withholding payments are always due the last day of the month following the quarter.";
                    FillWithQuarterlyReportingPeriodDates(liability);
                    return true;

                case "Monthly":
                    // Every monthly liability uses day 15 through DTGetDayOfNextMonth. Unlike
                    // Columbus, there is no quarter-end branch.
                    liability.DueDate = DTGetDayOfNextMonth(liability.TransactionDate, 15);
                    liability.ExplanationDueDate = "Monthly payments are always due the 15th day of the next month.";
                    FillWithMonthlyReportingPeriodDates(liability);
                    return true;

                // Any other Frequency returns false with no due date set.
                default:
                    return false;
            }
        }
    }
}
