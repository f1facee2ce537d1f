/*
 * Runs GOSync.Program.Main end to end for the Dynamics GP and Dynamics SL connectors against
 * databases that scripts fill on SqlServerStandIn. It then reads the zipped files that land in the
 * Uploads folder of SyvetixServicesStandIn. Sync passes the connector, sync ID, company and
 * database, with fixed values for the other arguments. Uploads maps each file of a sync ID to its
 * rows and asserts each file's shape on the way. Main returns 0 on success and a non-zero value
 * when the server or connector can't be used, writing the reason to standard error.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Text;
using Syvetix.Utils;
using Xunit;

namespace Syvetix.Tests
{
    /// <summary>
    /// GOSync.exe's start (Program.Main) runs a connector against the SQL stand-in and uploads to the web-services stand-in.
    /// </summary>
    [Collection(SyvetixServicesStandIn.Collection)]
    public class GOSyncTests : IClassFixture<SqlServerStandIn>
    {
        readonly SyvetixServicesStandIn services;
        readonly SqlServerStandIn sql;

        public GOSyncTests(SyvetixServicesStandIn services, SqlServerStandIn sql)
        {
            this.services = services;
            this.sql = sql;
        }

        int Sync(string connector, string syncID, string company, string database)
        {
            // Arguments in order: connector, a fixed 7, sync ID, company, year, server, database,
            // then login and password.
            return GOSync.Program.Main(new[] { connector, "7", syncID, company, "2025", sql.Server, database, "sa", "stand-in" });
        }

        /// <summary>The rows of each file uploaded for the sync, by file name; each file holds one entry, named after its destination.</summary>
        Dictionary<string, string[]> Uploads(string syncID)
        {
            // Upload files are named syncID_destination_segment.dat, so the sync ID prefix selects
            // one run's files.
            return Directory.GetFiles(Path.Combine(services.StoreFolder, "Uploads"), syncID + "_*").ToDictionary(Path.GetFileName, file =>
            {
                var entry = Assert.Single(ZipUtils.UnzipFiles(File.ReadAllBytes(file)));
                // The second underscore-separated part of the file name must equal the name of the
                // zip entry.
                Assert.Equal(Path.GetFileName(file).Split('_')[1], entry.Key);
                string[] rows = Encoding.UTF8.GetString(entry.Value).Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
                // Every row begins with the sync ID as its first column.
                Assert.All(rows, row => Assert.StartsWith(syncID + "\t", row));
                return rows;
            });
        }

        [Fact]
        public void GreatPlainsCompanyReachesGOInSegments()
        {
            sql.RunScript("Data/GOSyncGP.sql", "TWO");

            Assert.Equal(0, Sync("Dynamics GP", "42", "TWO", "TWO"));

            var uploads = Uploads("42");
            var others = new[] { "Employees", "Benefits", "Locations", "Deductions", "EmployeeAddresses", "PayCodes", "TaxDetailBase",
                "EarningsDetailBase", "BenefitDetailBase", "DeductionDetailBase", "EmployeeDirectDepositHistory", "EmployeeInternetInformation",
                "TimeOffCodes", "TimeOffValues", "Departments", "Positions", "StateExemptions", "EmployeePayCodes" };
            // Only PayRecordsBase is split into three segments; every other destination is a
            // single segment numbered 0.
            Assert.Equal(others.Select(d => "42_" + d + "_0.dat").Concat(new[] { "42_PayRecordsBase_0.dat", "42_PayRecordsBase_1.dat", "42_PayRecordsBase_2.dat" })
                .OrderBy(n => n), uploads.Keys.OrderBy(n => n));
            // Segments hold RowNum 1-10000, 10001-20000 and 20001-25000 of the year's checks, each check once; RowNum is not written.
            string[][] segments = Enumerable.Range(0, 3).Select(i => uploads["42_PayRecordsBase_" + i + ".dat"]).ToArray();
            Assert.Equal(new[] { 10000, 10000, 5000 }, segments.Select(s => s.Length));
            // Column 4 is unique across all 25000 rows, so no check is repeated or lost between
            // segments.
            Assert.Equal(25000, segments.SelectMany(s => s).Select(row => row.Split('\t')[4]).Distinct().Count());
            Assert.Equal(new[] { "42", "1", "TWO", "ADAMS" }, segments[0][0].Split('\t').Take(4));
            // Nine columns, because the query's RowNum is not written.
            Assert.Equal(9, segments[0][0].Split('\t').Length);
            Assert.Equal(new[] { "42\tVAC\tVacation", "42\tSICK\tSick" }, uploads["42_TimeOffCodes_0.dat"]);
            Assert.StartsWith("42\tADAMS\tVAC\t", Assert.Single(uploads["42_TimeOffValues_0.dat"]));
            Assert.Equal("42\t1\tADAMS\tann@example.com", Assert.Single(uploads["42_EmployeeInternetInformation_0.dat"]));

            using (var con = new SqlConnection(sql.ConnectionString("TWO")))
            {
                con.Open();
                var extras = new Dictionary<string, string>();
                using (var reader = new SqlCommand("SELECT Name, Value FROM GO_Extras", con).ExecuteReader())
                    while (reader.Read())
                        extras.Add(reader.GetString(0), reader.GetString(1));
                // The sync records its year and company in GO_Extras in the source database.
                Assert.Equal(new Dictionary<string, string> { { "W2Year", "2025" }, { "CompanyID", "TWO" } }, extras);
            }
        }

        [Fact]
        public void SolomonCompanyIsFilledAndReachesGO()
        {
            sql.RunScript("Data/GOSyncSL.sql", "SLAPP");

            Assert.Equal(0, Sync("Dynamics SL", "43", "ACME", "SLAPP"));

            var uploads = Uploads("43");
            Assert.Equal(14, uploads.Count);
            // The fill procedures copied ACME's checks and transactions, and the refresh its employees' accounts.
            Assert.Equal(new[] { "1001", "1002" }, uploads["43_PayRecordsBase_0.dat"].Select(row => row.Split('\t')[4]));
            Assert.Equal("43\t2\tOHSWT\tS\tACME\tE1\t1001\t30", Assert.Single(uploads["43_TaxDetailBase_0.dat"]));
            Assert.Single(uploads["43_DeductionDetailBase_0.dat"]);
            Assert.Single(uploads["43_EarningsDetailBase_0.dat"]);
            Assert.Single(uploads["43_BenefitDetailBase_0.dat"]);
            Assert.Equal("43\t1\tE1\t041000124\t555666777", Assert.Single(uploads["43_EmployeeDirectDepositHistory_0.dat"]));
            Assert.Equal("43\tE1\tOH\t1", Assert.Single(uploads["43_StateExemptions_0.dat"]));

            // OTHER, synced next from the same database, sends only its own pay run and lines; ACME again only its own.
            Assert.Equal(0, Sync("Dynamics SL", "45", "OTHER", "SLAPP"));
            uploads = Uploads("45");
            Assert.Equal("9001", Assert.Single(uploads["45_PayRecordsBase_0.dat"]).Split('\t')[4]);
            Assert.Contains("\tE9\t9001\t", Assert.Single(uploads["45_EarningsDetailBase_0.dat"]));
            // OTHER has no tax lines, so its TaxDetailBase file exists but is empty.
            Assert.Empty(uploads["45_TaxDetailBase_0.dat"]);
            Assert.Equal(0, Sync("Dynamics SL", "46", "ACME", "SLAPP"));
            // A second ACME sync after OTHER still sends exactly ACME's two checks.
            Assert.Equal(new[] { "1001", "1002" }, Uploads("46")["46_PayRecordsBase_0.dat"].Select(row => row.Split('\t')[4]));
        }

        // A Dynamics SL sync that can't reach its server tells its caller so.
        [Fact]
        public void SolomonSyncWithoutItsServerFails()
        {
            var errors = new StringWriter();
            TextWriter saved = Console.Error;
            // Standard error is redirected so the failure message does not reach the test output,
            // and it is restored in finally.
            Console.SetError(errors);
            try
            {
                // No SQL Server listens on port 1 of the loopback address, so Main returns 1.
                Assert.Equal(1, GOSync.Program.Main(new[] { "Dynamics SL", "7", "47", "ACME", "2025", "127.0.0.1,1", "SLAPP", "sa", "stand-in" }));
            }
            finally
            {
                Console.SetError(saved);
            }
        }

        [Fact]
        public void UnknownConnectorIsRefused()
        {
            var errors = new StringWriter();
            TextWriter saved = Console.Error;
            Console.SetError(errors);
            try
            {
                // Standard error is captured here so the refusal message can be checked after it
                // is restored.
                Assert.NotEqual(0, Sync("Dynamics AX", "44", "TWO", "TWO"));
            }
            finally
            {
                Console.SetError(saved);
            }
            // Main names the unknown connector on standard error.
            Assert.Contains("No GO connector is named \"Dynamics AX\"", errors.ToString());
        }
    }
}
