/*
 * Builds one SQL snapshot shared by the class. SnapshotFixture runs the ESP schema script on a
 * SqlServerStandIn, takes the JALRARA final XML from SyvetixCenterTests.Extract, adds liabilities,
 * a tax deposit, a 1099-B and a payment-history table through Load, and loads the result with
 * XmlToSqlSnapshot. The tests read the loaded rows directly with SQL through Values, and read the
 * same data through SqlDataProvider's lookups and totals, comparing both with numbers worked by
 * hand from the added rows. Load also accepts another connection string, which one test uses to
 * show that a provider whose first read failed reads again once its database is filled.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using Syvetix.EFP;
using Xunit;

namespace Syvetix.Tests
{
    /// <summary>
    /// The JALRARA final XML (SyvetixCenter's extract), with GA and US liabilities, an NJ tax deposit, a 1099-B and a GA
    /// payment history added, loaded through XmlToSqlSnapshot into the ESP schema
    /// (EFP/ESPSnapshot.sql) on the SQL Server stand-in.
    /// </summary>
    public class SnapshotFixture : IDisposable
    {
        /// <summary>
        /// Internal so a test can run scripts on another database of the same server.
        /// </summary>
        internal readonly SqlServerStandIn server = new SqlServerStandIn();
        readonly string extract;
        public readonly string ConnectionString;
        public readonly int SnapshotID;

        public SnapshotFixture()
        {
            // If any setup step throws, no fixture object exists for xUnit to dispose, so the
            // server process is stopped here before rethrowing.
            try
            {
                ConnectionString = server.ConnectionString("ESP");
                server.RunScript("EFP/ESPSnapshot.sql", "ESP");
                extract = SyvetixCenterTests.Extract();
                SnapshotID = Load(data =>
                {
                    // The three US-GA withholding rows total 500 - 50 - 20 = 430. The two credits
                    // carry labels so they can also be totalled on their own.
                    data.Liabilities.Rows.Add("111111111", "US-GA", "Withholding", "2026-04-15", null, "500", "9000");
                    data.Liabilities.Rows.Add("111111111", "US-GA", "Withholding", "2026-05-15", "Job Tax Credit", "-50");
                    data.Liabilities.Rows.Add("111111111", "US-GA", "Withholding", "2026-06-15", "Film Credit", "-20");
                    // With the liability made from the NJ deposit, this brings the added
                    // liabilities to the five counted in the tests.
                    data.Liabilities.Rows.Add("111111111", "US", "Withholding", "2026-04-15", null, "300");
                    // A deposit of 80 with 75 paid. The load turns it into a US-NJ liability and a
                    // payment.
                    data.PayrollTaxTable.Rows.Add("111111111", "NJ", "2026-05-01", "80", "75");
                    // The only 1099-B row, all for Alpha, so Beta has none and Alpha's column
                    // total is 2500.
                    data.Vendor1099Info.Rows.Add("111111111", "V1", "B", "NJ", null, "15", "2500");
                    // A section the MagDataSet schema lacks.
                    var histories = data.Tables.Add("PaymentHistoryInfo");
                    foreach (string column in new[] { "CompanyID", "Jurisdiction", "Type", "PaymentDate", "LiabilityPaidThroughDate", "PaymentAmount" })
                        histories.Columns.Add(column);
                    // One 500 payment on GA withholding, which TotalPaymentHistory is expected to
                    // report.
                    histories.Rows.Add("111111111", "US-GA", "Withholding", "2026-04-20", "2026-04-15", "500");
                });
            }
            catch
            {
                server.Dispose();
                throw;
            }
        }

        /// <summary>Loads the JALRARA XML, changed, into a new snapshot (of the ESP database, unless another is named).</summary>
        public int Load(Action<MagDataSet> change, string connectionString = null)
        {
            // Each call reads a fresh copy of the extract, so the change of one load never leaks
            // into another.
            var data = new MagDataSet();
            data.ReadXml(extract);
            change(data);
            var xml = new MemoryStream();
            data.WriteXml(xml);
            // AtlasID 7, US, W2, Alpha Co and Filing are stored in ESP_Snapshots, with " (Load
            // From Xml)" appended to the name. The return value is the new SnapshotID, which is 1
            // in an empty database.
            return XmlToSqlSnapshot.LoadXmlToSqlSnapshot(xml.ToArray(), connectionString ?? ConnectionString, 7, "US", "W2", "Alpha Co", "Filing");
        }

        public void Dispose() { server.Dispose(); }
    }

    [Collection(SyvetixServicesStandIn.Collection)]
    public class SqlDataProviderTests : IClassFixture<SnapshotFixture>
    {
        const string Alpha = "111111111", Beta = "222222222", Ann = "123456789";
        readonly SnapshotFixture snapshot;
        readonly SqlDataProvider provider;

        public SqlDataProviderTests(SnapshotFixture snapshot)
        {
            this.snapshot = snapshot;
            // Each test gets its own provider over the same shared snapshot.
            provider = new SqlDataProvider(snapshot.ConnectionString, snapshot.SnapshotID);
        }

        /// <summary>The first row of a query on the snapshot (@id).</summary>
        object[] Values(string sql)
        {
            using (var con = new SqlConnection(snapshot.ConnectionString))
            using (var cmd = new SqlCommand(sql, con))
            {
                con.Open();
                // Every query passed in filters on @id, which is bound here to the fixture's
                // snapshot.
                cmd.Parameters.AddWithValue("@id", snapshot.SnapshotID);
                using (SqlDataReader reader = cmd.ExecuteReader())
                {
                    // A query that matches nothing fails here instead of returning an empty row.
                    Assert.True(reader.Read());
                    var values = new object[reader.FieldCount];
                    reader.GetValues(values);
                    return values;
                }
            }
        }

        [Fact]
        public void LoadingTheXmlFillsASnapshotWithTypedRows()
        {
            Assert.Equal(new object[] { 7, "US", "W2", "Alpha Co (Load From Xml)", "Filing" },
                Values("SELECT AtlasID, Jurisdiction, Type, FriendlyName, FilingPaymentType FROM ESP_Snapshots WHERE SnapshotID = @id"));
            // The five liabilities are the four added rows plus the one made from the NJ tax
            // deposit.
            Assert.Equal(new object[] { 2, 3, 4, 2, 3, 5 }, Values("SELECT (SELECT COUNT(*) FROM ESP_Companies WHERE SnapshotID = @id), " +
                "(SELECT COUNT(*) FROM ESP_Employees WHERE SnapshotID = @id), (SELECT COUNT(*) FROM ESP_StateW2s WHERE SnapshotID = @id), " +
                "(SELECT COUNT(*) FROM ESP_LocalW2s WHERE SnapshotID = @id), (SELECT COUNT(*) FROM ESP_Vendor1099s WHERE SnapshotID = @id), " +
                "(SELECT COUNT(*) FROM ESP_Liabilities WHERE SnapshotID = @id)"));
            Assert.Equal(new object[] { true, new DateTime(2026, 6, 30), 3, 1800m, 1500m, true, 0.027m },
                Values("SELECT c.IsSubmitter, c.ReportingDate, a.Total941Employees, a.Total941Wages, f.FederalWages, f.RetirementPlanIndicator, " +
                    "s.SutaTaxRate FROM ESP_Companies c JOIN ESP_Company941Infos a ON a.SnapshotID = c.SnapshotID AND a.CompanyID = c.CompanyID " +
                    "JOIN ESP_FederalW2s f ON f.SnapshotID = c.SnapshotID AND f.CompanyID = c.CompanyID " +
                    "JOIN ESP_CompanySutaInfos s ON s.SnapshotID = c.SnapshotID AND s.CompanyID = c.CompanyID " +
                    "WHERE c.SnapshotID = @id AND c.CompanyID = '111111111' AND f.EmployeeID = '123456789'"));
            // The tax deposit became a liability and a payment.
            Assert.Equal(new object[] { new DateTime(2026, 5, 1), 80m, 75m }, Values("SELECT l.LiabilityDate, l.LiabilityAmount, p.PaymentAmount " +
                "FROM ESP_Liabilities l JOIN ESP_Payments p ON p.SnapshotID = l.SnapshotID AND p.Jurisdiction = l.Jurisdiction " +
                "WHERE l.SnapshotID = @id AND l.Jurisdiction = 'US-NJ'"));
        }

        [Fact]
        public void ProviderReadsTheSnapshotAndTotalsItAsByHand()
        {
            Assert.Equal(new[] { Alpha, Beta }, provider.Companies.Select(c => c["CompanyID"]));
            Assert.Equal(Alpha, provider.Submitter.Single()["CompanyID"]);
            // Both companies have an NY state W2 ID. The IDs are sorted because their order is not
            // part of the check.
            Assert.Equal(new[] { "NY-W2", "NY-W2B" }, provider.CompaniesForState("NY").Select(c => (string)c["StateW2ID"]).OrderBy(s => s));
            Assert.Equal(new[] { Ann, "987654321" }, provider.EmployeesForState(Alpha, "NJ").Select(e => e["EmployeeID"]));
            Dictionary<string, object> newark = provider.EmployeesForLocal(Alpha, "NJ", "NEWARK").Single();
            Assert.Equal(new object[] { "Ann", 1500m, 1300m, 13m }, new[] { newark["FirstName"], newark["QuarterlySutaWages"], newark["AnnualLocalWages"], newark["AnnualLocalTaxWithheld"] });
            // A null label matches every label, so both credits come back with the base liability.
            Assert.Equal(new object[] { 500m, -50m, -20m }, provider.Liabilities(Alpha, "US-GA", "Withholding", null).Select(l => l["LiabilityAmount"]));

            // NJ: Ann 1500 and Bob 300 of SUTA wages; in NY Ann has state wages (200) but no SUTA wages.
            Assert.Equal(1800m, provider.TotalEmployeesForStateColumn(Alpha, "NJ", "QuarterlySutaWages"));
            // Ann has no NY SUTA wages, so counting that column alone finds nobody.
            Assert.Equal(0, provider.CountEmployeesForStateColumn(Alpha, "NY", "QuarterlySutaWages"));
            // Adding AnnualStateWages makes Ann count, from her 200 of NY state wages.
            Assert.Equal(1, provider.CountEmployeesForStateColumn(Alpha, "NY", "QuarterlySutaWages", "AnnualStateWages"));
            // 500 - 50 - 20 = 430: the credits reduce the total.
            Assert.Equal(430m, provider.TotalLiability(Alpha, "US-GA", "Withholding"));
            Assert.Equal(-50m, provider.TotalLiability(Alpha, "US-GA", "Withholding", "Job Tax Credit"));
            // A range from May 15 to May 15 still takes the Job Tax Credit row, so both ends of
            // the range are inclusive.
            Assert.Equal(-50m, provider.TotalLiabilityBetweenDates(Alpha, "US-GA", "Withholding", null, new DateTime(2026, 5, 15), new DateTime(2026, 5, 15)));
            Assert.Equal(500m, provider.TotalPaymentHistory(Alpha, "US-GA", "Withholding"));

            Assert.Empty(provider.Vendor1099Bs(Beta, null));
            Assert.Equal(2500m, provider.Total1099BColumn(Alpha, null, "PaymentAmount1"));
        }

        [Fact]
        public void ALoadThatFailedIsTriedAgainByTheNextCall()
        {
            // A database that does not hold the snapshot's tables yet, as while its server is being set up.
            string connectionString = snapshot.ConnectionString.Replace("Catalog=ESP;", "Catalog=ESPLate;");
            // Snapshot 1 is named before any snapshot exists in that database.
            var late = new SqlDataProvider(connectionString, 1);
            Assert.Throws<SqlException>(() => late.Total1099BColumn(Alpha, null, "PaymentAmount1"));
            snapshot.server.RunScript("EFP/ESPSnapshot.sql", "ESPLate");
            // The first load into the freshly scripted database gets SnapshotID 1, the one the
            // provider was given.
            Assert.Equal(1, snapshot.Load(data => data.Vendor1099Info.Rows.Add(Alpha, "V1", "B", "NJ", null, "15", "2500"), connectionString));
            // The same provider now returns the total, so the failed first read did not stick.
            Assert.Equal(2500m, late.Total1099BColumn(Alpha, null, "PaymentAmount1"));
        }

        [Fact]
        public void FieldCatalogueNamesColumnsOfTheSnapshotWithTheirTypes()
        {
            List<string> columns = ParentDataMapping.GetAvailableColumnsFor("Employees");
            Assert.Equal(new[] { "EmployeeID", "FirstName", "SSN", "FederalWages" }, columns);
            Dictionary<string, object> ann = provider.Employees(Alpha).First();
            // Every catalogued column must be present in Ann's row with a value whose CLR type
            // name matches the catalogue.
            Assert.All(columns, c => Assert.Equal(ParentDataMapping.GetTypeFor("Employees", c), ann[c].GetType().FullName));
        }

        [Fact]
        public void NullPartsMatchAll()
        {
            // Two set parts give 2 × 2 = 4 ways of keeping or nulling each. With the state already
            // null only 2 remain.
            Assert.Equal(4, new CompanyStateKey(Alpha, "NJ").GenerateAllNullKeyCombinations<CompanyStateKey>().Count);
            Assert.Equal(2, new CompanyStateKey(Alpha, null).GenerateAllNullKeyCombinations<CompanyStateKey>().Count);
            // With company and employee null, every NY employee of both companies is returned.
            Assert.Equal(new[] { Ann, "555555555" }, provider.EmployeeForState(null, null, "NY").Select(e => e["EmployeeID"]).OrderBy(e => e));
            Assert.Equal(new[] { "NJ", "NY" }, provider.EmployeeForState(Alpha, Ann, null).Select(e => e["State"]).OrderBy(s => s));
            // A null jurisdiction takes the withholding liabilities of every jurisdiction, which
            // is five.
            Assert.Equal(5, provider.Liabilities(Alpha, null, "Withholding", null).Count());
            Assert.Equal(2, provider.CompaniesForLocal("NJ").Count());
        }

        [Fact]
        public void CountsTakeTrueBoolsPositiveNumbersAndStringsWithAValue()
        {
            string[] columns = { "WorkedOn12th1", "WorkedOn12th3", "QuarterlySutaWages", "QuarterlySutaExcessWages", "SutaWorksiteID", "Box14Label1" };
            // Expected counts per column: WorkedOn12th1 is true for two NJ employees and
            // WorkedOn12th3 for none, two have SUTA wages and a worksite, none has excess wages,
            // and one has a Box14 label.
            Assert.Equal(new[] { 2, 0, 2, 0, 2, 1 }, columns.Select(c => provider.CountEmployeesForStateColumn(Alpha, "NJ", c)));
        }
    }
}
