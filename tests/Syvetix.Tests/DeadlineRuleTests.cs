/*
 * Exercises the withholding payment workers' due-date calculation through one helper. The helper
 * builds a worker by reflection, gives it an in-memory payroll viewer and asserts that the
 * calculation succeeds on a transaction that carries only a jurisdiction, a check date and an
 * optional frequency. One theory feeds a shared liability history and checks only the frequency
 * the worker settles on. The other feeds an empty history and checks the reporting period and due
 * date.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Syvetix.EFP;
using Syvetix.EFP.DeadlineCalculator;
using Syvetix.EFP.DeadlineCalculator.PaymentWorkers;
using Xunit;

namespace Syvetix.Tests
{
    public class DeadlineRuleTests
    {
        /// <summary>
        /// Liabilities from a list; like the interface says, null for a period without checks.
        /// </summary>
        class ListViewer : IPayrollViewer
        {
            readonly BasicLiability[] rows;
            public ListViewer(BasicLiability[] rows) { this.rows = rows; }

            public LiabilityAmount GetPaymentLiability(TypeJur pk, DateTime starting, DateTime ending)
            {
                // Both ends of the range are inclusive and the TypeJur must match exactly. A row
                // dated on a window's first or last day counts, while a row under another TypeJur,
                // such as the state-level US-OH rows, is seen only when the worker asks for that
                // TypeJur.
                var found = rows.Where(r => r.PK == pk && r.CheckDate >= starting && r.CheckDate <= ending).ToList();
                // An empty match returns null rather than a zero amount, so a worker can tell a
                // period without checks from one whose checks sum to zero; otherwise the
                // LiabilityAmount values are summed.
                return found.Count == 0 ? null : new LiabilityAmount(found.Sum(r => r.LiabilityAmount));
            }

            /// <summary>
            /// Every other member throws NotSupportedException, so a worker that reaches for any
            /// other viewer data fails the test instead of getting an invented answer.
            /// </summary>
            public PayrollSources PayrollViewerID => throw new NotSupportedException();
            public List<TypeJur> GetAllEFPTypeJurs() => throw new NotSupportedException();
            public List<BasicLiability> GetPaymentLiabilitiesGroupedByDate(TypeJur pk, DateTime starting, DateTime ending) => throw new NotSupportedException();
            public bool HasEverHadOverXLiabilityInAPayroll(TypeJur pk, decimal xLiability, DateTime minimumTransactionDate) => throw new NotSupportedException();
            public bool HasEarningsBetween(string jurisdiction, DateTime start, DateTime end) => throw new NotSupportedException();
            public DateTime GetDateOfFirstNewHireAfterLastReportingDate(DateTime lastReportingDate) => throw new NotSupportedException();
            public DateTime GetDateOfLastNewHireInFilingPeriod(DateTime reportingStartDate, DateTime filingDueDate) => throw new NotSupportedException();
            public string GetCorporateCountryOfResidency() => throw new NotSupportedException();
            public string GetCorporateStateOrProvinceOfResidency() => throw new NotSupportedException();
            public FederalUSPaymentFrequencies GetFederalUSPaymentFrequency() => throw new NotSupportedException();
            public decimal GetFederalUSNextDueAmount() => throw new NotSupportedException();
            public DateTime GetFirstDateCompanyAccruedLiability(TypeJur pk) => throw new NotSupportedException();
            public DateTime GetLatestDateCompanyAccruedLiability(TypeJur pk) => throw new NotSupportedException();
        }

        static BasicLiability Row(string jurisdiction, string date, decimal amount)
        {
            // Every row is of the Withholding type, and its last constructor argument is always
            // fifty times the amount.
            return new BasicLiability(new TypeJur("Withholding", jurisdiction), DateTime.Parse(date), amount, amount * 50);
        }

        static IEnumerable<BasicLiability> EachMonth(string jurisdiction, decimal amount)
        {
            // Yields twelve rows, on the 5th of each month from March 2023 through February 2024.
            // The loop stops before 2024-03-01, so the monthly rows fill exactly the window a
            // March 2024 check looks back over.
            for (DateTime month = new DateTime(2023, 3, 5); month < new DateTime(2024, 3, 1); month = month.AddMonths(1))
                yield return new BasicLiability(new TypeJur("Withholding", jurisdiction), month, amount, amount * 50);
        }

        // Each TJ has a large liability just before its lookback window and one just after it.
        static readonly BasicLiability[] History = EachMonth("US-KY-LexingtonFayetteUrban", 300M).Concat(EachMonth("US-MI-Detriot", 100M)).Concat(new[] {
            Row("US-KY-LexingtonFayetteUrban", "2023-02-28", 5000M), Row("US-KY-LexingtonFayetteUrban", "2024-03-01", 5000M),
            Row("US-MI-Detriot", "2023-02-28", 5000M), Row("US-MI-Detriot", "2024-03-01", 5000M),
            Row("US-KY-LouisvilleCity", "2023-03-31", 50000M), Row("US-KY-LouisvilleCity", "2023-05-15", 2000M), Row("US-KY-LouisvilleCity", "2023-08-15", 3000M),
            Row("US-KY-LouisvilleCity", "2023-11-15", 3500M), Row("US-KY-LouisvilleCity", "2024-02-15", 3496M), Row("US-KY-LouisvilleCity", "2024-04-01", 50000M),
            Row("US-KY-CovigntonCity", "2023-03-31", 50000M), Row("US-KY-CovigntonCity", "2023-05-15", 100M), Row("US-KY-CovigntonCity", "2023-08-15", 450M),
            Row("US-KY-CovigntonCity", "2023-11-15", 50M), Row("US-KY-CovigntonCity", "2024-04-05", 1000M),
            Row("US-OH-BlueAshCity", "2022-06-30", 5000M), Row("US-OH-BlueAshCity", "2022-07-01", 1000M), Row("US-OH", "2023-06-30", 1000M), Row("US-OH", "2023-07-01", 5000M),
            Row("US-AL-BirminghamCity", "2023-07-15", 30M), Row("US-AL-BirminghamCity", "2023-07-25", 20M),
            Row("US-AL-BirminghamCity", "2024-07-15", 30M), Row("US-AL-BirminghamCity", "2024-07-25", 21M) }).ToArray();

        /// <summary>
        /// Any worker type passed here needs a public parameterless constructor for
        /// Activator.CreateInstance and a public settable PayrollViewer property; without that
        /// property GetProperty returns null and the SetValue call throws.
        /// </summary>
        static TaxWithheldTransaction CalculateDueDate(Type worker, string jurisdiction, string frequency, string checkDate, BasicLiability[] history)
        {
            PaymentWorker paymentWorker = (PaymentWorker)Activator.CreateInstance(worker);
            worker.GetProperty("PayrollViewer").SetValue(paymentWorker, new ListViewer(history), null);
            // A null frequency leaves the worker to choose one, and every other field holds
            // whatever the calculation writes.
            TaxWithheldTransaction liability = new TaxWithheldTransaction { TJ = new TypeJur("Withholding", jurisdiction), TransactionDate = DateTime.Parse(checkDate), Frequency = frequency };
            // The calculation must report success, and its results land in the same transaction
            // object, which is returned for the assertions to read.
            Assert.True(paymentWorker.CalculateDueDate(liability));
            return liability;
        }

        // 12-month averages and maxima over the whole months or quarters before the check's, the Ohio
        // local plus state total of the 12 months ending June 30 of the year before, and Birmingham's
        // month over $50 in the last calendar year.
        [Theory]
        [InlineData(typeof(KYLexingtonLocalWithholdingPaymentWorker), "US-KY-LexingtonFayetteUrban", "2024-03-10", "Quarterly")]
        [InlineData(typeof(KYLexingtonLocalWithholdingPaymentWorker), "US-KY-LexingtonFayetteUrban", "2024-04-10", "Monthly")]
        [InlineData(typeof(MIDetroitLocalWithholdingPaymentWorker), "US-MI-Detriot", "2024-03-10", "Quarterly")]
        [InlineData(typeof(MIDetroitLocalWithholdingPaymentWorker), "US-MI-Detriot", "2024-04-10", "Monthly")]
        [InlineData(typeof(KYLouisvilleLocalWithholdingPaymentWorker), "US-KY-LouisvilleCity", "2024-05-10", "Quarterly")]
        [InlineData(typeof(KYLouisvilleLocalWithholdingPaymentWorker), "US-KY-LouisvilleCity", "2024-07-10", "Monthly")]
        [InlineData(typeof(KYCovingtonLocalWithholdingPaymentWorker), "US-KY-CovigntonCity", "2024-05-10", "Quarterly")]
        [InlineData(typeof(KYCovingtonLocalWithholdingPaymentWorker), "US-KY-CovigntonCity", "2024-07-10", "Monthly")]
        [InlineData(typeof(OHBlueAshLocalWithholdingPaymentWorker), "US-OH-BlueAshCity", "2024-02-10", "Quarterly")]
        [InlineData(typeof(OHBlueAshLocalWithholdingPaymentWorker), "US-OH-BlueAshCity", "2025-02-10", "Monthly")]
        [InlineData(typeof(ALBirminghamLocalWithholdingPaymentWorker), "US-AL-BirminghamCity", "2024-03-10", "Quarterly")]
        [InlineData(typeof(ALBirminghamLocalWithholdingPaymentWorker), "US-AL-BirminghamCity", "2025-03-10", "Monthly")]
        public void LookbacksChooseTheFrequency(Type worker, string jurisdiction, string checkDate, string frequency)
        {
            // Frequency is passed as null, so the worker must choose it from History. For
            // Lexington, a 2024-03-10 check looks back over March 2023 to February 2024, twelve
            // rows of 300, and expects Quarterly; a 2024-04-10 check pulls in the 5000 row of
            // 2024-03-01 and expects Monthly. Louisville's quarters Q2 2023 to Q1 2024 sum to
            // 11996, while Q3 2023 to Q2 2024 take in the 50000 of 2024-04-01. Birmingham's July
            // 2023 totals exactly 50 and stays Quarterly, while July 2024's 51 turns Monthly.
            Assert.Equal(frequency, CalculateDueDate(worker, jurisdiction, null, checkDate, History).Frequency);
        }

        // Month and quarter ends, Columbus's 5 banking days (weekends, Memorial Day, Juneteenth, Christmas and
        // New Year's Day kept on Monday), Kansas City's quarter-monthly periods; Mason with no history at all.
        [Theory]
        [InlineData(typeof(MOKansasCityLocalWithholdingPaymentWorker), "US-MO-KansasCity", null, "2024-02-20", "2024-02-01", "2024-02-29", "2024-03-15")]
        [InlineData(typeof(MOKansasCityLocalWithholdingPaymentWorker), "US-MO-KansasCity", null, "2024-03-20", "2024-03-01", "2024-03-31", "2024-04-30")]
        [InlineData(typeof(KYLexingtonLocalWithholdingPaymentWorker), "US-KY-LexingtonFayetteUrban", "Monthly", "2024-02-20", "2024-02-01", "2024-02-29", "2024-03-15")]
        [InlineData(typeof(KYLexingtonLocalWithholdingPaymentWorker), "US-KY-LexingtonFayetteUrban", "Monthly", "2024-03-20", "2024-03-01", "2024-03-31", "2024-04-30")]
        [InlineData(typeof(CODenverLocalWithholdingPaymentWorker), "US-CO-Denver", null, "2024-01-31", "2024-01-01", "2024-01-31", "2024-02-29")]
        [InlineData(typeof(MIDetroitLocalWithholdingPaymentWorker), "US-MI-Detriot", "Quarterly", "2024-11-05", "2024-10-01", "2024-12-31", "2025-01-31")]
        [InlineData(typeof(KYCovingtonLocalWithholdingPaymentWorker), "US-KY-CovigntonCity", "Monthly", "2024-12-05", "2024-12-01", "2024-12-31", "2025-01-15")]
        [InlineData(typeof(KYCovingtonLocalWithholdingPaymentWorker), "US-KY-CovigntonCity", "Quarterly", "2024-05-10", "2024-04-01", "2024-06-30", "2024-07-15")]
        [InlineData(typeof(ALBirminghamLocalWithholdingPaymentWorker), "US-AL-BirminghamCity", "Monthly", "2024-02-10", "2024-02-01", "2024-02-29", "2024-03-20")]
        [InlineData(typeof(OHCMasonLocalWithholdingPaymentWorker), "US-OH-MasonCity", null, "2024-02-10", "2024-01-01", "2024-03-31", "2024-04-15")]
        [InlineData(typeof(OHColumbusLocalWithholdingPaymentWorker), "US-OH-ColumbusCollection", "Semi-Monthly", "2024-05-22", "2024-05-16", "2024-05-31", "2024-05-30")]
        [InlineData(typeof(OHColumbusLocalWithholdingPaymentWorker), "US-OH-ColumbusCollection", "Semi-Monthly", "2024-06-14", "2024-06-01", "2024-06-15", "2024-06-24")]
        [InlineData(typeof(OHColumbusLocalWithholdingPaymentWorker), "US-OH-ColumbusCollection", "Semi-Monthly", "2022-12-23", "2022-12-16", "2022-12-31", "2023-01-03")]
        [InlineData(typeof(MOKansasCityLocalWithholdingPaymentWorker), "US-MO-KansasCity", "Quarter-Monthly", "2024-02-07", "2024-02-01", "2024-02-07", "2024-02-10")]
        [InlineData(typeof(MOKansasCityLocalWithholdingPaymentWorker), "US-MO-KansasCity", "Quarter-Monthly", "2024-02-08", "2024-02-08", "2024-02-15", "2024-02-18")]
        [InlineData(typeof(MOKansasCityLocalWithholdingPaymentWorker), "US-MO-KansasCity", "Quarter-Monthly", "2024-02-22", "2024-02-16", "2024-02-22", "2024-02-25")]
        [InlineData(typeof(MOKansasCityLocalWithholdingPaymentWorker), "US-MO-KansasCity", "Quarter-Monthly", "2024-02-29", "2024-02-23", "2024-02-29", "2024-03-03")]
        public void DueDatesAndReportingPeriods(Type worker, string jurisdiction, string frequency, string checkDate, string periodStart, string periodEnd, string dueDate)
        {
            // With an empty history every GetPaymentLiability call answers null, so the
            // null-frequency cases show each worker's choice when there are no checks at all.
            TaxWithheldTransaction liability = CalculateDueDate(worker, jurisdiction, frequency, checkDate, new BasicLiability[0]);
            // Dates are compared as yyyy-MM-dd strings in the order start, end, due. Each Columbus
            // due date is 5 banking days after the check date: from Wednesday 2024-05-22 the count
            // is 23, 24, then Memorial Day on the 27th is skipped, then 28, 29, 30, so the due
            // date falls before the period ends on May 31. Kansas City's quarter-monthly periods
            // end on the 7th, 15th, 22nd and the month's last day, each due three days later.
            Assert.Equal(new[] { periodStart, periodEnd, dueDate },
                new[] { liability.ReportingPeriodStartDate, liability.ReportingPeriodEndDate, liability.DueDate }.Select(date => date.ToString("yyyy-MM-dd")));
        }
    }
}
