using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using Xunit;

namespace Syvetix.Tests
{
    /// <summary>
    /// Dynamics GP in the SQL stand-in: DYNAMICS and the companies TWO and THREE (the same data; THREE's options combine
    /// both into TWO), made from the product's schema (Syvetix/Sql) and the test data (Data/GP).
    /// </summary>
    public sealed class GreatPlainsData : IDisposable
    {
        public readonly SqlServerStandIn Sql = SqlServerStandIn.StartWithLogin();

        public GreatPlainsData()
        {
            Sql.RunScript("Sql/GreatPlainsSystem.sql", "DYNAMICS");
            Sql.RunScript("Data/GP/DYNAMICS.sql", "DYNAMICS");
            foreach (string company in new[] { "TWO", "THREE" })
            {
                Sql.RunScript("Sql/GreatPlainsCompany.sql", company);
                Sql.RunScript("Data/GP/Company.sql", company);
            }
            Sql.RunScript("INSERT INTO GSHASH VALUES ('CombineCompanies', 'True'), ('CombineToOneCompany', 'True')", "THREE");
        }

        /// <summary>The Filing Center's extract of a company, in this process.</summary>
        public MagDataSet Extract(string company)
        {
            var integration = new GreatPlainsIntegration();
            integration.Init(new[] { Sql.Server, "sa", "stand-in", company, "Professional" });
            return integration.Extract(null, null, null);
        }

        public void Dispose() { Sql.Dispose(); }
    }

    [Collection(SyvetixServicesStandIn.Collection)]
    public class GreatPlainsTests : IClassFixture<GreatPlainsData>
    {
        static readonly string Bin = Path.GetDirectoryName(typeof(GreatPlainsTests).Assembly.Location);
        static MagDataSet two;
        readonly GreatPlainsData gp;
        readonly SyvetixServicesStandIn services;

        public GreatPlainsTests(GreatPlainsData gp, SyvetixServicesStandIn services)
        {
            this.gp = gp;
            this.services = services;
        }

        /// <summary>TWO's extract, made once for the rule tests.</summary>
        MagDataSet Two { get { return two ?? (two = gp.Extract("TWO")); } }

        static string Value(DataSet ds, string table, string filter, string column)
        {
            DataRow[] rows = ds.Tables[table].Select(filter);
            Assert.True(rows.Length == 1, table + " has " + rows.Length + " rows where " + filter);
            return rows[0][column].ToString();
        }

        /// <summary>
        /// Runs SyvetixCenter.exe extract for the "Dynamics GP" integration with the web services' URLs in its .config;
        /// returns its exit code.
        /// </summary>
        int RunCenter(string output, string password, out string errors)
        {
            SyvetixServicesStandIn.WriteAppSettings(new[] { "GSServiceUrl", "Form94xWebServiceUrl" }
                .ToDictionary(key => key, key => $"http://127.0.0.1:{services.Port}/{key.Substring(0, key.Length - 3)}"), Path.Combine(Bin, "SyvetixCenter.exe.config"));
            return SyvetixCenterTests.Run(out errors, "extract", "Dynamics GP", output, gp.Sql.Server, "sa", password, "TWO", "Professional");
        }

        [Fact]
        public void SyvetixCenterExtractsTheGreatPlainsCompany()
        {
            string output = Path.Combine(Path.GetTempPath(), "gp-" + Guid.NewGuid().ToString("N") + ".xml");
            string errors;
            Assert.True(RunCenter(output, "stand-in", out errors) == 0, errors);

            var ds = new DataSet();
            ds.ReadXml(output);
            File.Delete(output);
            const string two = "CompanyID = 'TWO'", able = two + " AND EmployeeID = 'ABLE'";
            Assert.Equal("Two Rivers Supply Co.", Value(ds, "CompanyInfo", two, "CompanyName"));
            Assert.Equal("14150.00", Value(ds, "Company941Info", two, "Total941Wages"));
            Assert.Equal("21.00", Value(ds, "Company940StateCreditReductions", two + " AND State = 'CA'", "CreditReduction"));
            Assert.Equal(3, ds.Tables["EmployeeInfo"].Rows.Count);
            Assert.Equal("6550.00000", Value(ds, "EmployeeSutaInfo", able + " AND State = 'OH'", "QuarterlySutaWages"));
            Assert.Equal("6550.00000", Value(ds, "EmployeeFederalW2Info", able, "FederalWages"));
            Assert.Equal("225.00000", Value(ds, "EmployeeFederalW2Info", able, "Box12D"));
            Assert.Equal("6550.00000", Value(ds, "EmployeeStateW2Info", able + " AND State = 'OH'", "AnnualStateWages"));
            Assert.Equal("6550.00000", Value(ds, "EmployeeLocalW2Info", able + " AND LocalCode = 'COLUMBUS'", "AnnualLocalWages"));
            Assert.Equal("CBUS-0042", Value(ds, "CompanyLocalW2Info", two + " AND LocalCode = 'COLUMBUS'", "LocalW2ID"));
            Assert.Equal("124.00000", Value(ds, "PayrollTaxInfo", two + " AND State = 'OH'", "AmountDeposited"));
            Assert.Equal("900.00000", Value(ds, "Vendor1099Info", two + " AND VendorID = 'ACME'", "PaymentAmount7"));
        }

        [Fact]
        public void SyvetixCenterExtractWithAWrongPasswordFailsInInitAndWritesNothing()
        {
            string output = Path.Combine(Path.GetTempPath(), "gp-" + Guid.NewGuid().ToString("N") + ".xml");
            string errors;
            Assert.Equal(1, RunCenter(output, "wrong", out errors));
            Assert.True(errors.Contains("did not allow the integration to connect to the database. (Inner Exception: Login failed for user 'sa'."), errors);
            Assert.False(File.Exists(output));
        }

        [Fact]
        public void DynamicsGpIntegrationExtractsOneStateFiling()
        {
            MagDataSet mds = new DynamicsGpIntegration(gp.Sql.Server, "TWO", "sa", "stand-in")
                .Extract("US-OH", "Unemployment", "Filing", new DateTime(2022, 10, 1), new DateTime(2022, 12, 31));

            Assert.Equal("31-2222222", Value(mds, "CompanyInfo", "CompanyID = 'TWO'", "EIN"));
            Assert.Equal("OH-12345", Value(mds, "CompanySutaInfo", "State = 'OH'", "StateSutaID"));
            Assert.Equal("0.027", Value(mds, "CompanySutaInfo", "State = 'OH'", "SutaTaxRate"));
            Assert.Equal("OH-55555", Value(mds, "CompanyStateW2Info", "State = 'OH'", "StateW2ID"));
            Assert.Equal(new[] { "43.20000", "90.45000" }, mds.Liabilities.Select("", "LiabilityDate").Select(r => r["LiabilityAmount"].ToString()));
            Assert.Empty(mds.Payments.Rows);
            Func<string, string> total = name => Value(mds, "TotalInfo", "TotalName = '" + name + "'", "TotalValue");
            Assert.Equal("9750.00000", total("QuarterlySutaWages"));
            Assert.Equal("14.00000", total("WeeksWorked"));
            Assert.Equal(new[] { "1", "1", "2" }, new[] { total("WorkedOn12th1"), total("WorkedOn12th2"), total("WorkedOn12th3") });
        }

        // February of a year that is not a leap year is a month: its wages are the period's, not the quarter's.
        [Fact]
        public void DynamicsGpIntegrationTakesFebruaryAsAMonth()
        {
            gp.Sql.RunScript("INSERT INTO GSSUTACAPTURE VALUES ('COLE', '333445555', 'OH', 1200, 1200, 32.40, 1200, 1200, 400, 16000, 270000, 9000, '2023-02-01', '2023-02-28', '2023-03-10')", "TWO");
            MagDataSet mds = new DynamicsGpIntegration(gp.Sql.Server, "TWO", "sa", "stand-in")
                .Extract("US-OH", "Unemployment", "Filing", new DateTime(2023, 2, 1), new DateTime(2023, 2, 28));

            Assert.Equal("1200.00000", Value(mds, "TotalInfo", "TotalName = 'PeriodSutaWages'", "TotalValue"));
        }

        [Fact]
        public void GetLastPayPeriodReadsTheLatestTransactionDates()
        {
            SyvetixCenter.GPUtils.SetConnectionInfo(gp.Sql.Server, "TWO", "sa", "stand-in");
            DateTime begin, end;
            SyvetixCenter.GPUtils.GetLastPayPeriod(out begin, out end);
            Assert.Equal(new DateTime(2023, 1, 1), begin);
            Assert.Equal(new DateTime(2023, 1, 14), end);
        }

        // The state and local wages of the quarter are its months' columns of the monthly history (Able's March wages stay
        // out); the year's run to the reporting month: annual CA state wages, where no year-end row replaces them.
        [Fact]
        public void QuarterAndYearWagesAreSumsOfTheirMonths()
        {
            const string able = "CompanyID = 'TWO' AND EmployeeID = 'ABLE'", baker = "CompanyID = 'TWO' AND EmployeeID = 'BAKER' AND State = 'CA'";
            Assert.Equal("4950.00", Value(Two, "EmployeeStateW2Info", able + " AND State = 'OH'", "QuarterlyStateWages"));
            Assert.Equal("124.00", Value(Two, "EmployeeStateW2Info", able + " AND State = 'OH'", "QuarterlyStateTaxWithheld"));
            Assert.Equal("123.75", Value(Two, "EmployeeLocalW2Info", able + " AND LocalCode = 'COLUMBUS'", "QuarterlyLocalTaxWithheld"));
            Assert.Equal("6000.00", Value(Two, "EmployeeStateW2Info", baker, "QuarterlyStateWages"));
            Assert.Equal("12000.00", Value(Two, "EmployeeStateW2Info", baker, "AnnualStateWages"));
            Assert.Equal("600.00", Value(Two, "EmployeeStateW2Info", baker, "AnnualStateTaxWithheld"));
        }

        // Weeks: each check of the quarter's work once, whatever its rows (Able's overtime), also when paid after the
        // quarter (Able's check of January 6); the 12th of each month (Nov 12, 2022 a Saturday: Nov 11) counts when a
        // paid period covers it.
        [Theory]
        [InlineData("ABLE", "OH", "8", "True", "True", "True")]
        [InlineData("BAKER", "CA", "6", "True", "False", "True")]
        [InlineData("COLE", "OH", "4", "False", "False", "True")]
        public void WeeksWorkedAndWorkedOn12thComeFromThePaidPeriods(string employee, string state, string weeks, string first, string second, string third)
        {
            string filter = "CompanyID = 'TWO' AND EmployeeID = '" + employee + "' AND State = '" + state + "'";
            Assert.Equal(new[] { weeks, first, second, third },
                new[] { "WeeksWorked", "WorkedOn12th1", "WorkedOn12th2", "WorkedOn12th3" }.Select(c => Value(Two, "EmployeeSutaInfo", filter, c)));
        }

        // 401k: the range RangeBegin to RangeEnd and the year to RangeEnd hold the rows whose paid period ends in them
        // (check 1401, paid January 6, 2023, counts); check 1201's flat amount with negative units counts in its check's
        // period, not its own of 2023.
        [Fact]
        public void ContributionsCountInThePeriodTheyPayFor()
        {
            const string able = "CompanyID = 'TWO' AND EmployeeID = 'ABLE' AND Type = 'Fidelity'";
            Assert.Equal(new[] { "225.00000", "275.00000", "6550.00000", "8150.00000", "325.00000", "5" },
                new[] { "ContributionAmount1", "ContributionAmount1YTD", "GrossCompensation", "GrossCompensationYTD", "HoursPaid", "ContributionPercentage1" }
                    .Select(c => Value(Two, "EmployeeContribution401k", able, c)));
            Assert.Equal(new DateTime(2022, 3, 25), DateTime.Parse(Value(Two, "EmployeeContribution401k", able, "FirstEligibleDate")));
            Assert.Equal("FID-001", Value(Two, "CompanyContribution401k", "CompanyID = 'TWO'", "PlanNumber"));
        }

        // THREE's options combine the GSCOMBINE companies: THREE's rows (a copy of TWO's) add into the submitter TWO's.
        [Fact]
        public void CombinedCompaniesAddIntoTheSubmitter()
        {
            MagDataSet mds = gp.Extract("THREE");
            Assert.Equal(new[] { "TWO" }, mds.CompanyInfoTable.Select().Select(r => r["CompanyID"].ToString()));
            Assert.Equal("13100.00000", Value(mds, "EmployeeSutaInfo", "CompanyID = 'TWO' AND EmployeeID = 'ABLE' AND State = 'OH'", "QuarterlySutaWages"));
            Assert.Equal("13100.00000", Value(mds, "EmployeeFederalW2Info", "CompanyID = 'TWO' AND EmployeeID = 'ABLE'", "FederalWages"));
        }

        // The plug-in's one-state extract reads that state's and the federal (FED) row of the tax setup.
        [Fact]
        public void TheOneStateExtractReadsTheStateAndTheFederalRows()
        {
            var integration = new GreatPlainsIntegration();
            integration.Init(new[] { gp.Sql.Server, "sa", "stand-in", "TWO", "Professional" });
            MagDataSet mds = integration.Extract("US-OH", "Unemployment", "Filing", new DateTime(2022, 10, 1), new DateTime(2022, 12, 31));
            Assert.Equal("31-2222222", Value(mds, "CompanyInfo", "CompanyID = 'TWO'", "EIN"));
            Assert.Equal(new[] { "OH" }, mds.CompanySutaTable.Select().Select(r => r["State"].ToString()));
            Assert.Equal(2, mds.Liabilities.Rows.Count);
        }

        // Without the Act 32 mappings of the GS service the extract goes on and maps the local taxes of GSLOCALMAP.
        [Fact]
        public void AnUnreachableGSServiceOnlyLosesItsMappings()
        {
            var url = new Dictionary<string, string> { { "GSServiceUrl", "http://127.0.0.1:1/GSService" } };
            SyvetixServicesStandIn.WriteAppSettings(url);
            try
            {
                MagDataSet mds = gp.Extract("TWO");
                Assert.Contains(GreatPlainsIntegration.IntegrationErrors.Cast<string>(), e => e.Contains("Act 32 local tax code mappings"));
                Assert.Equal("4950.00", Value(mds, "EmployeeLocalW2Info", "EmployeeID = 'ABLE' AND LocalCode = 'COLUMBUS'", "QuarterlyLocalWages"));
            }
            finally
            {
                url["GSServiceUrl"] = $"http://127.0.0.1:{services.Port}/GSService";
                SyvetixServicesStandIn.WriteAppSettings(url);
            }
        }
    }
}
