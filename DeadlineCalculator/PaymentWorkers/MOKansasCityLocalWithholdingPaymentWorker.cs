/*
 * Sets Kansas City, Missouri withholding to Monthly and computes due dates for three frequency
 * strings. Monthly is due on the 15th of the next month, moved to DTGetLastDayOfNextMonth when the
 * reporting period ends in a quarter-end month. Quarter-Monthly splits each month into four fixed
 * day ranges and is due three days after the range ends. Quarterly uses the month-after-quarter
 * helper. Any other string returns false.
 */
using System;





namespace Syvetix.EFP.DeadlineCalculator.PaymentWorkers
{
    /// <summary>
    /// Frequency is read as a plain string, so case and spelling must match the switch labels
    /// exactly.
    /// </summary>
    public class MOKansasCityLocalWithholdingPaymentWorker : PaymentWorker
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
            return tj == new TypeJur("Withholding", "US-MO-KansasCity");
        }

        public override void DetermineFrequencyForLiability(TaxWithheldTransaction liability)
        {
            // Only Monthly is written here, so the Quarterly and Quarter-Monthly cases run only
            // when Frequency carries those values by other means.
            liability.Frequency = "Monthly";
            liability.ExplanationFrequency = "The default withholding payments frequency is monthly";
        }

        protected override bool CalculateActualDueDate(TaxWithheldTransaction liability)
        {
            switch (liability.Frequency)
            {
                case "Quarterly":
                    // The period dates are filled first, but the due date depends on
                    // TransactionDate alone.
                    FillWithQuarterlyReportingPeriodDates(liability);
                    liability.DueDate = DTGetLastDayOfMonthAfterQuarter(liability.TransactionDate);
                    liability.ExplanationDueDate = "Kansas City quarterly withholding payments are due at the end of the month after the quarter";
                    return true;

                case "Monthly":
                    // This fill call has to stay ahead of the test below, which reads
                    // ReportingPeriodEndDate rather than TransactionDate.
                    FillWithMonthlyReportingPeriodDates(liability);
                    liability.DueDate = DTGetDayOfNextMonth(liability.TransactionDate, 15);
                    // Months 3, 6, 9 and 12 leave remainder 0. A period ending in March replaces
                    // the 15th with DTGetLastDayOfNextMonth, while one ending in February keeps
                    // the 15th.
                    if (liability.ReportingPeriodEndDate.Month % 3 == 0)
                    {
                        liability.DueDate = DTGetLastDayOfNextMonth(liability.TransactionDate);
                    }
                    liability.ExplanationDueDate = "Kansas City monthly withholding payments are due on the 15th day of the following month for the first two months of the quarter.   Payments are due on the last day of the following month for the last month of the quarter.";
                    return true;

                // The period dates are built here from TransactionDate directly, not through a
                // shared fill helper.
                case "Quarter-Monthly":
                    // The ranges 1-7, 8-15, 16-22 and 23 to month end cover every possible day, so
                    // exactly one branch sets both period dates.
                    if (liability.TransactionDate.Day >= 1 && liability.TransactionDate.Day <= 7)
                    {
                        liability.ReportingPeriodStartDate = new DateTime(liability.TransactionDate.Year, liability.TransactionDate.Month, 1);
                        liability.ReportingPeriodEndDate = new DateTime(liability.TransactionDate.Year, liability.TransactionDate.Month, 7);
                    }
                    else if (liability.TransactionDate.Day >= 8 && liability.TransactionDate.Day <= 15)
                    {
                        liability.ReportingPeriodStartDate = new DateTime(liability.TransactionDate.Year, liability.TransactionDate.Month, 8);
                        liability.ReportingPeriodEndDate = new DateTime(liability.TransactionDate.Year, liability.TransactionDate.Month, 15);
                    }
                    else if (liability.TransactionDate.Day >= 16 && liability.TransactionDate.Day <= 22)
                    {
                        liability.ReportingPeriodStartDate = new DateTime(liability.TransactionDate.Year, liability.TransactionDate.Month, 16);
                        liability.ReportingPeriodEndDate = new DateTime(liability.TransactionDate.Year, liability.TransactionDate.Month, 22);
                    }
                    else if (liability.TransactionDate.Day >= 23)
                    {
                        // The last slice ends on DaysInMonth. That is day 28 or 29 in February and
                        // day 31 in January, so the slice runs 6 to 9 days.
                        liability.ReportingPeriodStartDate = new DateTime(liability.TransactionDate.Year, liability.TransactionDate.Month, 23);
                        liability.ReportingPeriodEndDate = new DateTime(liability.TransactionDate.Year, liability.TransactionDate.Month, DateTime.DaysInMonth(liability.TransactionDate.Year, liability.TransactionDate.Month));
                    }
                    // This is counted from ReportingPeriodEndDate, not from TransactionDate. A
                    // transaction on the 10th is due on the 18th, and the date rolls into the next
                    // month near month end.
                    liability.DueDate = liability.ReportingPeriodEndDate.AddDays(3);
                    liability.ExplanationDueDate = "Kansas City quarter-montly withholding payments are due 3 days after the end of the period.";
                    return true;

                // Unrecognised frequencies return false with no dates set.
                default:
                    return false;
            }
        }
    }
}
