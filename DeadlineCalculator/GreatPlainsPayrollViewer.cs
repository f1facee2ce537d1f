/*
 * Reads a Great Plains company's payroll over SQL Server for the deadline calculator: liability
 * totals and per-date groups from the EFP_LiabilitiesWithSubTypes view, hire dates from UPR00100,
 * and the company's country and state from SY01500 in the DYNAMICS system database. Every query
 * goes through Run, which opens a fresh connection with the constructor's credentials, binds name
 * and value pairs as parameters and clamps dates to SQL Server's datetime range. The federal
 * frequency and next-due-amount methods are built on the liability queries for one fixed federal
 * pair, and the frequency is judged from today's date. Queries that match no row give null,
 * DateTime.MinValue or DateTime.MaxValue rather than throwing.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using Syvetix.GSUtils;

namespace Syvetix.EFP.DeadlineCalculator
{
    /// <summary>
    /// The payroll of a Great Plains company: liabilities from its EFP_LiabilitiesWithSubTypes view, hire
    /// dates from its employee master UPR00100, its address from SY01500 in the system database.
    /// </summary>
    public class GreatPlainsPayrollViewer : IPayrollViewer
    {
        /// <summary>
        /// The pair the federal frequency and due amount look up; its Type and Jurisdiction must
        /// equal the view's column values exactly.
        /// </summary>
        private static readonly TypeJur federalWithholding = new TypeJur("Withholding", "US");
        /// <summary>
        /// The address queries run here, matched on INTERID equal to the company database name.
        /// </summary>
        private const string systemDatabase = "DYNAMICS";
        private string server;
        private string database;
        private string user;
        private string password;

        public GreatPlainsPayrollViewer(string server, string database, string user, string password)
        {
            this.server = server;
            this.database = database;
            this.user = user;
            this.password = password;
        }

        public PayrollSources PayrollViewerID
        {
            get { return PayrollSources.AccountingPackageDirect; }
        }

        public List<TypeJur> GetAllEFPTypeJurs()
        {
            List<TypeJur> tjs = new List<TypeJur>();
            // Values are trimmed before they become TypeJurs; the sort then follows TypeJur's own
            // ordering.
            foreach (DataRow row in Run(database, "select distinct [Type], Jurisdiction from EFP_LiabilitiesWithSubTypes", SqlUtils2.ExecuteToDataTable).Rows)
                tjs.Add(new TypeJur(((string)row[0]).Trim(), ((string)row[1]).Trim()));
            tjs.Sort();
            return tjs;
        }

        public LiabilityAmount GetPaymentLiability(TypeJur pk, DateTime starting, DateTime ending)
        {
            // BETWEEN includes both ends; a sum over no rows is SQL NULL, which comes back as a
            // null LiabilityAmount, not zero.
            decimal? amount = Run(database, "select sum(LiabilityAmount) from EFP_LiabilitiesWithSubTypes where [Type] = @Type and Jurisdiction = @Jurisdiction and [Date] between @BeginDate and @EndDate",
                SqlUtils2.ExecuteScalarDecimalNullable, "@Type", pk.Type, "@Jurisdiction", pk.Jurisdiction, "@BeginDate", starting, "@EndDate", ending);
            return amount == null ? null : new LiabilityAmount(amount.Value);
        }

        public List<BasicLiability> GetPaymentLiabilitiesGroupedByDate(TypeJur pk, DateTime starting, DateTime ending)
        {
            List<BasicLiability> liabilities = new List<BasicLiability>();
            foreach (DataRow row in Run(database, "select [Date], sum(LiabilityAmount), sum(SubjectWages) from EFP_LiabilitiesWithSubTypes where [Type] = @Type and Jurisdiction = @Jurisdiction and [Date] between @BeginDate and @EndDate group by [Date] order by [Date]",
                SqlUtils2.ExecuteToDataTable, "@Type", pk.Type, "@Jurisdiction", pk.Jurisdiction, "@BeginDate", starting, "@EndDate", ending).Rows)
                liabilities.Add(new BasicLiability(pk, (DateTime)row[0], (decimal)row[1], (decimal)row[2]));
            // An empty result is null, not an empty list, so callers must check (Main falls back
            // with ??).
            return liabilities.Count == 0 ? null : liabilities;
        }

        public bool HasEverHadOverXLiabilityInAPayroll(TypeJur pk, decimal xLiability, DateTime minimumTransactionDate)
        {
            // DateTime.MaxValue leaves the range open; Run brings it down to SQL Server's largest
            // datetime.
            List<BasicLiability> payrolls = GetPaymentLiabilitiesGroupedByDate(pk, minimumTransactionDate, DateTime.MaxValue);
            // A payroll exactly equal to xLiability counts, since the test is >=.
            return payrolls != null && payrolls.Exists(payroll => payroll.LiabilityAmount >= xLiability);
        }

        public bool HasEarningsBetween(string jurisdiction, DateTime start, DateTime end)
        {
            // Counts rows of every Type in the jurisdiction, so any positive SubjectWages is
            // enough.
            return Run(database, "select count(*) from EFP_LiabilitiesWithSubTypes where Jurisdiction = @Jurisdiction and [Date] between @BeginDate and @EndDate and SubjectWages > 0",
                SqlUtils2.ExecuteScalarInt, "@Jurisdiction", jurisdiction, "@BeginDate", start, "@EndDate", end) > 0;
        }

        public DateTime GetDateOfFirstNewHireAfterLastReportingDate(DateTime lastReportingDate)
        {
            // Strictly after lastReportingDate; DateTime.MaxValue when nobody was hired since, so
            // it compares later than any date.
            return Run(database, "select min(STRTDATE) from UPR00100 where STRTDATE > @Date",
                SqlUtils2.ExecuteScalarDateTimeNullable, "@Date", lastReportingDate) ?? DateTime.MaxValue;
        }

        public DateTime GetDateOfLastNewHireInFilingPeriod(DateTime reportingStartDate, DateTime filingDueDate)
        {
            // The range is half-open: hires on filingDueDate itself are left out;
            // DateTime.MinValue when none.
            return Run(database, "select max(STRTDATE) from UPR00100 where STRTDATE >= @BeginDate and STRTDATE < @EndDate",
                SqlUtils2.ExecuteScalarDateTimeNullable, "@BeginDate", reportingStartDate, "@EndDate", filingDueDate) ?? DateTime.MinValue;
        }

        public string GetCorporateCountryOfResidency()
        {
            // The null-conditional Trim keeps null when SY01500 has no row for this company.
            return Run(systemDatabase, "select CMPCNTRY from SY01500 where INTERID = @InterID", SqlUtils2.ExecuteScalarString, "@InterID", database)?.Trim();
        }

        public string GetCorporateStateOrProvinceOfResidency()
        {
            return Run(systemDatabase, "select STATE from SY01500 where INTERID = @InterID", SqlUtils2.ExecuteScalarString, "@InterID", database)?.Trim();
        }

        /// <summary>
        /// The IRS schedules: semi-weekly when the lookback period (July 1 two years ago to June 30 last
        /// year) owed more than $50,000, else monthly; quarterly, with the return, when last quarter owed
        /// less than $2,500.
        /// </summary>
        public FederalUSPaymentFrequencies GetFederalUSPaymentFrequency()
        {
            // The first day of today's quarter, e.g. May 10 gives month (5 - 1) / 3 * 3 + 1 = 4,
            // so April 1.
            DateTime quarterStart = new DateTime(DateTime.Today.Year, (DateTime.Today.Month - 1) / 3 * 3 + 1, 1);
            // A company with no federal withholding at all is Unknown before any amount is
            // compared.
            if (GetLatestDateCompanyAccruedLiability(federalWithholding) == DateTime.MinValue)
                return FederalUSPaymentFrequencies.Unknown;
            // The whole previous quarter: from April 1 that is January 1 to March 31. This test
            // comes first, so a small last quarter gives Quarterly even when the lookback is
            // large.
            if (GetPaymentLiability(federalWithholding, quarterStart.AddMonths(-3), quarterStart.AddDays(-1)) < 2500M)
                return FederalUSPaymentFrequencies.Quarterly;
            // Today in 2024 looks back from July 1, 2022 to June 30, 2023.
            if (GetPaymentLiability(federalWithholding, new DateTime(DateTime.Today.Year - 2, 7, 1), new DateTime(DateTime.Today.Year - 1, 6, 30)) > 50000M)
                return FederalUSPaymentFrequencies.Semi_Weekly;
            return FederalUSPaymentFrequencies.Monthly;
        }

        /// <summary>
        /// The liability of the deposit period that holds the latest federal check date: its Wednesday to
        /// Friday or Saturday to Tuesday when semi-weekly, its month, or its quarter.
        /// </summary>
        public decimal GetFederalUSNextDueAmount()
        {
            DateTime latest = GetLatestDateCompanyAccruedLiability(federalWithholding);
            DateTime start;
            switch (GetFederalUSPaymentFrequency())
            {
                case FederalUSPaymentFrequencies.Semi_Weekly:
                    // Wednesday to Friday go back to Wednesday (Friday: Wednesday - Friday = -2).
                    // Saturday to Tuesday go back to Saturday: -((int)DayOfWeek + 1) % 7 gives 0
                    // for Saturday, -1 for Sunday, -2 for Monday and -3 for Tuesday.
                    start = latest.AddDays(latest.DayOfWeek >= DayOfWeek.Wednesday && latest.DayOfWeek <= DayOfWeek.Friday ? DayOfWeek.Wednesday - latest.DayOfWeek : -((int)latest.DayOfWeek + 1) % 7);
                    break;
                case FederalUSPaymentFrequencies.Monthly:
                    start = new DateTime(latest.Year, latest.Month, 1);
                    break;
                case FederalUSPaymentFrequencies.Quarterly:
                    start = new DateTime(latest.Year, (latest.Month - 1) / 3 * 3 + 1, 1);
                    break;
                default:
                    // Unknown, which also covers a pair with no liability, gives 0 without
                    // querying.
                    return 0;
            }
            // The range ends at the latest check date, not at the end of its deposit period.
            return GetPaymentLiability(federalWithholding, start, latest);
        }

        /// <summary>
        /// DateTime.MinValue when the pair has no liability.
        /// </summary>
        public DateTime GetFirstDateCompanyAccruedLiability(TypeJur pk)
        {
            return Run(database, "select min([Date]) from EFP_LiabilitiesWithSubTypes where [Type] = @Type and Jurisdiction = @Jurisdiction",
                SqlUtils2.ExecuteScalarDateTimeNullable, "@Type", pk.Type, "@Jurisdiction", pk.Jurisdiction) ?? DateTime.MinValue;
        }

        /// <summary>
        /// DateTime.MinValue when the pair has no liability.
        /// </summary>
        public DateTime GetLatestDateCompanyAccruedLiability(TypeJur pk)
        {
            return Run(database, "select max([Date]) from EFP_LiabilitiesWithSubTypes where [Type] = @Type and Jurisdiction = @Jurisdiction",
                SqlUtils2.ExecuteScalarDateTimeNullable, "@Type", pk.Type, "@Jurisdiction", pk.Jurisdiction) ?? DateTime.MinValue;
        }

        /// <summary>
        /// Runs sql in the database of that name with the given name and value pairs as parameters. Dates beyond
        /// SQL Server's datetime range (DateTime.MinValue and MaxValue stand for "no limit") are brought to its ends.
        /// </summary>
        private T Run<T>(string databaseName, string sql, Func<SqlCommand, T> read, params object[] namesAndValues)
        {
            // Each call opens and disposes its own connection, so read must finish with the
            // results before it returns.
            using (SqlConnection conn = GreatPlains.GetSqlConnection(server, databaseName, user, password))
            using (SqlCommand cmd = new SqlCommand(sql, conn))
            {
                // namesAndValues must hold pairs: a name at each even index and its value right
                // after.
                for (int i = 0; i < namesAndValues.Length; i += 2)
                {
                    object value = namesAndValues[i + 1];
                    // SQL Server's datetime starts in 1753, so DateTime.MinValue and MaxValue sent
                    // unclamped would not fit the parameter.
                    if (value is DateTime)
                        value = (DateTime)value < SqlDateTime.MinValue.Value ? SqlDateTime.MinValue.Value : (DateTime)value > SqlDateTime.MaxValue.Value ? SqlDateTime.MaxValue.Value : value;
                    cmd.Parameters.AddWithValue((string)namesAndValues[i], value);
                }
                return read(cmd);
            }
        }
    }
}
