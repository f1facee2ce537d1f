using System;

namespace Syvetix.EFP.DeadlineCalculator
{
    /// <summary>
    /// What payment and filing workers share: the payroll source they read, the TJ they claim, and
    /// their date arithmetic.
    /// </summary>
    public abstract class DeadlineWorker
    {
        protected IPayrollViewer payrollViewer;

        public abstract bool SupportsTJ(TypeJur tj);

        protected static DateTime DTGetFirstDayOfMonth(DateTime date)
        {
            return new DateTime(date.Year, date.Month, 1);
        }

        protected static DateTime DTGetFirstDayOfNextMonth(DateTime date)
        {
            return DTGetFirstDayOfMonth(date).AddMonths(1);
        }

        protected static DateTime DTGetDayOfMonth(DateTime date, int day)
        {
            return new DateTime(date.Year, date.Month, day);
        }

        protected static DateTime DTGetDayOfNextMonth(DateTime date, int day)
        {
            return DTGetDayOfMonth(DTGetFirstDayOfNextMonth(date), day);
        }

        protected static DateTime DTGetLastDayOfMonth(DateTime date)
        {
            return DTGetDayOfMonth(date, DateTime.DaysInMonth(date.Year, date.Month));
        }

        protected static DateTime DTGetLastDayOfNextMonth(DateTime date)
        {
            return DTGetLastDayOfMonth(DTGetFirstDayOfNextMonth(date));
        }

        protected static DateTime DTGetFirstDayOfQuarter(DateTime date)
        {
            return new DateTime(date.Year, (date.Month - 1) / 3 * 3 + 1, 1);
        }

        protected static DateTime DTGetFirstDayOfNextQuarter(DateTime date)
        {
            return DTGetFirstDayOfQuarter(date).AddMonths(3);
        }

        protected static DateTime DTGetLastDayOfQuarter(DateTime date)
        {
            return DTGetFirstDayOfNextQuarter(date).AddDays(-1);
        }

        /// <summary>
        /// September 5 gives October 31; November 5 gives January 31 of the next year.
        /// </summary>
        protected static DateTime DTGetLastDayOfMonthAfterQuarter(DateTime date)
        {
            return DTGetFirstDayOfNextQuarter(date).AddMonths(1).AddDays(-1);
        }

        /// <summary>
        /// "1st Quarter 2010" for any date from January to March 2010.
        /// </summary>
        protected static string DTGetQuarterNameWithSuffixAndYear(DateTime date)
        {
            int quarter = (date.Month - 1) / 3 + 1;
            return quarter + new[] { "st", "nd", "rd", "th" }[quarter - 1] + " Quarter " + date.Year;
        }

        /// <summary>
        /// Counts the days after date that banks of the TJ are open: weekends and bank holidays are
        /// skipped. Banks in every US jurisdiction keep the Federal Reserve holidays.
        /// </summary>
        protected static DateTime DTAddBankingDays(DateTime date, int days, TypeJur tj)
        {
            while (days > 0)
            {
                date = date.AddDays(1);
                if (date.DayOfWeek != DayOfWeek.Saturday && date.DayOfWeek != DayOfWeek.Sunday && !IsBankHoliday(date))
                    days--;
            }
            return date;
        }

        /// <summary>
        /// A holiday on a fixed date that falls on a Sunday is kept the Monday after; one on a
        /// Saturday is not moved.
        /// </summary>
        private static bool IsBankHoliday(DateTime date)
        {
            int weekOfMonth = (date.Day + 6) / 7;
            if (date.DayOfWeek == DayOfWeek.Monday && ((date.Month == 1 || date.Month == 2) && weekOfMonth == 3
                || date.Month == 5 && date.AddDays(7).Month == 6 || date.Month == 9 && weekOfMonth == 1 || date.Month == 10 && weekOfMonth == 2))
                return true;
            if (date.DayOfWeek == DayOfWeek.Thursday && date.Month == 11 && weekOfMonth == 4)
                return true;
            return IsFixedDateHoliday(date) || date.DayOfWeek == DayOfWeek.Monday && IsFixedDateHoliday(date.AddDays(-1));
        }

        private static bool IsFixedDateHoliday(DateTime date)
        {
            return date.Month == 1 && date.Day == 1 || date.Month == 6 && date.Day == 19 && date.Year >= 2022 || date.Month == 7 && date.Day == 4
                || date.Month == 11 && date.Day == 11 || date.Month == 12 && date.Day == 25;
        }
    }
}
