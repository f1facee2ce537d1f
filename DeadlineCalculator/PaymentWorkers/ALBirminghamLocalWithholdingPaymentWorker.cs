/*
 * Gives Birmingham, Alabama city withholding liabilities a payment frequency and then a due date
 * with its reporting period. DetermineFrequencyForLiability writes Monthly or Quarterly from a
 * check of monthly liabilities in the last calendar year. CalculateActualDueDate then switches on
 * that Frequency string. Any other value returns false and sets no date.
 */
namespace Syvetix.EFP.DeadlineCalculator.PaymentWorkers
{
    public class ALBirminghamLocalWithholdingPaymentWorker : PaymentWorker
    {
        /// <summary>
        /// Write-only: the value goes into the inherited payrollViewer field and cannot be read
        /// back through this property.
        /// </summary>
        public IPayrollViewer PayrollViewer
        {
            set
            {
                this.payrollViewer = value;
            }
        }

        /// <summary>
        /// The right side is a new TypeJur, so a match depends on TypeJur's == comparing type and
        /// jurisdiction by value.
        /// </summary>
        public override bool SupportsTJ(TypeJur tj)
        {
            return tj == new TypeJur("Withholding", "US-AL-BirminghamCity");
        }

        public override void DetermineFrequencyForLiability(TaxWithheldTransaction liability)
        {
            // The check gets the hard-coded Birmingham TypeJur rather than liability.TJ. False
            // leads to Quarterly and true to Monthly.
            bool hadMonthlyLiabilityOver50 = HasHadAMonthlyLiabilityOver50DollarsDuringLastCalendarYear(liability.TransactionDate, new TypeJur("Withholding", "US-AL-BirminghamCity"));
            if (!hadMonthlyLiabilityOver50)
            {
                liability.Frequency = "Quarterly";
                liability.ExplanationFrequency = "AL Birmingham requires that you make payments quarterly if you did not have a monthly liability over $50 during the last calendar year";
            }
            else
            {
                liability.Frequency = "Monthly";
                liability.ExplanationFrequency = "AL Birmingham requires that you make payments monthly if you had at least one monthly liability over $50 during the last calendar year";
            }
        }

        protected override bool CalculateActualDueDate(TaxWithheldTransaction liability)
        {
            switch (liability.Frequency)
            {
                case "Quarterly":
                    // Takes the date DTGetLastDayOfMonthAfterQuarter gives for TransactionDate and
                    // asks DTGetDayOfMonth for day 20 of it.
                    liability.DueDate = DTGetDayOfMonth(DTGetLastDayOfMonthAfterQuarter(liability.TransactionDate), 20);
                    liability.ExplanationDueDate = "Quarterly withholding filings are always due the 20th day of the month following the quarter.";
                    FillWithQuarterlyReportingPeriodDates(liability);
                    return true;

                case "Monthly":
                    // AddDays(20) counts from whatever date DTGetLastDayOfMonth returns. From
                    // January 31 that is February 20, and from April 30 it is May 20.
                    liability.DueDate = DTGetLastDayOfMonth(liability.TransactionDate).AddDays(20);
                    liability.ExplanationDueDate = "Filings are always due the 20th day of the next month.";
                    FillWithMonthlyReportingPeriodDates(liability);
                    return true;

                default:
                    return false;
            }
        }
    }
}
