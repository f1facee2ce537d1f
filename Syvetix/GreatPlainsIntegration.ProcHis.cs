using System;
using System.Collections;
using Syvetix.GSUtils;
using PayType = Syvetix.DynamicsGpIntegration.PayType;
using PayTypeKey = Syvetix.DynamicsGpIntegration.PayTypeKey;

namespace Syvetix
{
    public partial class GreatPlainsIntegration
    {
        /// <summary>
        /// One employee's transaction history (UPR30300 rows) summed for the SUTA quarter and the
        /// 401k report. A row belongs to a period by the last day of the work it pays for
        /// (TRXENDDT); a row with negative units is given the range of its check's first row
        /// instead. The 401k figures cover the range RangeBegin to RangeEnd (DR) and the year to
        /// RangeEnd (YTD); the state figures cover the quarter of the reporting date.
        /// </summary>
        private class ProcHis
        {
            public static DateTime ReportingDate, BeginDateRange, EndDateRange, FirstOfQuarter, EndOfQuarter;
            // Hours paid per salary period when CalculateSalaryHours is set, by GP's unit period
            // (weekly, biweekly, semimonthly, monthly, quarterly).
            static readonly decimal[] SalaryHours = { 40M, 80M, 86M, 172M, 688M };

            public static void SetDates(DateTime reportingDate, DateTime rangeBegin, DateTime rangeEnd)
            {
                ReportingDate = reportingDate;
                FirstOfQuarter = new DateTime(reportingDate.Year, (reportingDate.Month - 1) / 3 * 3 + 1, 1);
                EndOfQuarter = FirstOfQuarter.AddMonths(3).AddDays(-1);
                BeginDateRange = rangeBegin;
                EndDateRange = rangeEnd;
            }

            private readonly bool calculateSalaryHours;
            public Hashtable States = new Hashtable();
            public decimal WagesDR, WagesYTD, ExcludedDR, ExcludedYTD, HoursDR, HoursYTD;
            public decimal EligibleDR { get { return WagesDR - ExcludedDR; } }
            public decimal EligibleYTD { get { return WagesYTD - ExcludedYTD; } }
            public DateTime FirstDeduction = DateTime.MaxValue;
            // Amounts by payroll code, with an entry for every mapped code.
            public Hashtable D401kDR = new Hashtable(), D401kYTD = new Hashtable(), B401kDR = new Hashtable(), B401kYTD = new Hashtable();

            public ProcHis(Hashtable mapD401k, Hashtable mapB401k, bool calculateSalaryHours)
            {
                this.calculateSalaryHours = calculateSalaryHours;
                foreach (object code in mapD401k.Keys)
                    D401kDR[code] = D401kYTD[code] = 0M;
                foreach (object code in mapB401k.Keys)
                    B401kDR[code] = B401kYTD[code] = 0M;
            }

            /// <summary>
            /// Pay rows (type 1) add wages and hours, and, when subject to SUTA, the state figures;
            /// pay before firstEligibleDate is excluded compensation. Mapped deductions (2) and
            /// benefits (3) add to their codes' 401k amounts.
            /// </summary>
            public void AddHistoryRow(GSSqlDataReader dr, string companyId, Hashtable paytypes, DateRange negativeRange, DateTime firstEligibleDate)
            {
                DateRange work = negativeRange ?? new DateRange(dr.GetDate("TRXBEGDT"), dr.GetDate("TRXENDDT"));
                bool inYear = work.End >= new DateTime(BeginDateRange.Year, 1, 1) && work.End <= EndDateRange;
                bool inRange = inYear && work.End >= BeginDateRange;
                string code = dr.GetString("PAYROLCD");
                decimal amount = dr.GetDecimal("UPRTRXAM");
                int type = dr.GetInt("PYRLRTYP");
                if (type == 1)
                {
                    PayType pay = (PayType)paytypes[new PayTypeKey(companyId, dr.GetString("EMPLOYID"), code)];
                    decimal hours = Hours(pay, dr.GetDecimal("UNTSTOPY"));
                    decimal excluded = work.End < firstEligibleDate ? amount : 0M;
                    if (inYear) { WagesYTD += amount; ExcludedYTD += excluded; HoursYTD += hours; }
                    if (inRange) { WagesDR += amount; ExcludedDR += excluded; HoursDR += hours; }
                    if (pay != null && pay.SubjectToSuta && dr.GetString("SUTASTAT").Length > 0)
                        AddState(dr, work, hours, amount);
                }
                else if ((type == 2 && D401kDR.Contains(code)) || (type == 3 && B401kDR.Contains(code)))
                {
                    Hashtable rangeAmounts = type == 2 ? D401kDR : B401kDR, yearAmounts = type == 2 ? D401kYTD : B401kYTD;
                    if (inYear) yearAmounts[code] = (decimal)yearAmounts[code] + amount;
                    if (inRange) rangeAmounts[code] = (decimal)rangeAmounts[code] + amount;
                    if (type == 2 && amount > 0 && dr.GetDate("CHEKDATE") < FirstDeduction)
                        FirstDeduction = dr.GetDate("CHEKDATE");
                }
            }

            /// <summary>
            /// Hours of hourly, salary, overtime and double-time pay; a salary period counts as its
            /// fixed hours when CalculateSalaryHours is set.
            /// </summary>
            private decimal Hours(PayType pay, decimal units)
            {
                if (pay == null || (pay.PayTypeID > 2 && pay.PayTypeID != 6 && pay.PayTypeID != 7))
                    return 0M;
                if (pay.PayTypeID == 2 && calculateSalaryHours)
                    return pay.PayUnitPeriod >= 1 && pay.PayUnitPeriod <= 5 ? SalaryHours[pay.PayUnitPeriod - 1] : 0M;
                return units;
            }

            private void AddState(GSSqlDataReader dr, DateRange work, decimal hours, decimal amount)
            {
                StateHis his = (StateHis)States[dr.GetString("SUTASTAT")];
                if (his == null)
                    States.Add(dr.GetString("SUTASTAT"), his = new StateHis());
                if (work.End >= FirstOfQuarter && work.End <= EndOfQuarter)
                {
                    his.Hours += hours;
                    string check = dr.GetString("CHEKNMBR");
                    his.Weeks[check] = Math.Max(his.Weeks.Contains(check) ? (int)his.Weeks[check] : 0, dr.GetInt("WKSWRKD"));
                }
                if (amount <= 0)
                    return;
                DynamicsGpIntegration.PayRunDates run = new DynamicsGpIntegration.PayRunDates(dr.GetDate("CHEKDATE"), work.Begin, work.End);
                DynamicsGpIntegration.WorkedOn12thDates twelfths = new DynamicsGpIntegration.WorkedOn12thDates(FirstOfQuarter);
                his.WorkedOn12th1 |= run.PayRunIncludes(twelfths.FirstMonth12thDate);
                his.WorkedOn12th2 |= run.PayRunIncludes(twelfths.SecondMonth12thDate);
                his.WorkedOn12th3 |= run.PayRunIncludes(twelfths.ThirdMonth12thDate);
            }

            /// <summary>
            /// An employee's quarter in one SUTA state: hours, weeks worked (each check's weeks
            /// counted once) and whether a paid period covered the 12th of each month.
            /// </summary>
            public class StateHis
            {
                public decimal Hours;
                public bool WorkedOn12th1, WorkedOn12th2, WorkedOn12th3;
                public Hashtable Weeks = new Hashtable();

                public int WeeksWorked
                {
                    get
                    {
                        int weeks = 0;
                        foreach (int w in Weeks.Values)
                            weeks += w;
                        return weeks;
                    }
                }
            }
        }

        private partial class ProcHisHead
        {
            /// <summary>
            /// The sum of a UPR30301 monthly column (column_1 to column_12) over months first to
            /// last, each month rounded to cents.
            /// </summary>
            static decimal Months(GSSqlDataReader dr, string column, int first, int last)
            {
                decimal sum = 0M;
                for (int month = first; month <= last; month++)
                    sum += Math.Round(dr.GetDecimal(column + "_" + month), 2);
                return sum;
            }

            static int QuarterStart { get { return ProcHis.FirstOfQuarter.Month; } }
            static int ReportingMonth { get { return ProcHis.ReportingDate.Month; } }

            /// <summary>
            /// A state tax row (type 4): STXBLWGS holds the state wages, MTDWAGES the tax withheld.
            /// The quarter is the reporting date's, the year runs to its month.
            /// </summary>
            public class StateHisHead
            {
                public decimal QuarterlyWages { get; set; }
                public decimal QuarterlyTaxWithheld, AnnualWages, AnnualTaxWithheld;

                public StateHisHead(GSSqlDataReader dr)
                {
                    if (dr == null)
                        return;
                    QuarterlyWages = Months(dr, "STXBLWGS", QuarterStart, QuarterStart + 2);
                    QuarterlyTaxWithheld = Months(dr, "MTDWAGES", QuarterStart, QuarterStart + 2);
                    AnnualWages = Months(dr, "STXBLWGS", 1, ReportingMonth);
                    AnnualTaxWithheld = Months(dr, "MTDWAGES", 1, ReportingMonth);
                }
            }

            /// <summary>
            /// Local tax rows (type 5): LCTXBLWG holds the local wages, MTDWAGES the tax withheld.
            /// </summary>
            public partial class LocalHisHead
            {
                private decimal monthwages;
                private decimal monthtax;

                public void AddLocalRow(GSSqlDataReader dr)
                {
                    monthwages += Months(dr, "LCTXBLWG", ReportingMonth, ReportingMonth);
                    monthtax += Months(dr, "MTDWAGES", ReportingMonth, ReportingMonth);
                    qtrwages += Months(dr, "LCTXBLWG", QuarterStart, QuarterStart + 2);
                    qtrtax += Months(dr, "MTDWAGES", QuarterStart, QuarterStart + 2);
                    annualwages += Months(dr, "LCTXBLWG", 1, ReportingMonth);
                    annualtax += Months(dr, "MTDWAGES", 1, ReportingMonth);
                }

                public decimal MonthlyWages { get { return monthwages; } }
                public decimal MonthlyTaxWithheld { get { return monthtax; } }
                public decimal QuarterlyWages { get { return qtrwages; } }
                public decimal QuarterlyTaxWithheld { get { return qtrtax; } }
                public decimal AnnualWages { get { return annualwages; } }
                public decimal AnnualTaxWithheld { get { return annualtax; } }
            }

            /// <summary>
            /// A deduction row (type 2) mapped in GSOTHERDEDMAP: MTDWAGES holds the amount deducted.
            /// </summary>
            public class OtherDedHisHead
            {
                public readonly string Type, OtherDed, MunicipalityCode, DeductionAmount;
                public readonly decimal QuarterlyDeduction, AnnualDeduction;

                public OtherDedHisHead(GSSqlDataReader dr, OtherDedMap map)
                {
                    Type = map.Type;
                    OtherDed = map.GSCode;
                    MunicipalityCode = map.MunicipalityCode;
                    DeductionAmount = map.DeductionAmount;
                    QuarterlyDeduction = Months(dr, "MTDWAGES", QuarterStart, QuarterStart + 2);
                    AnnualDeduction = Months(dr, "MTDWAGES", 1, ReportingMonth);
                }
            }
        }
    }
}
