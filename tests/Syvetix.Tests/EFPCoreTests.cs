using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Syvetix.EFP;
using Syvetix.EFP.EFPCommon.EFPWebServiceSpace;
using Xunit;

namespace Syvetix.Tests
{
    /// <summary>
    /// Data/EFP/Totalers.xml loaded through XmlToSqlSnapshot into the ESP schema on the SQL Server stand-in, read by a
    /// SqlDataProvider.
    /// </summary>
    public sealed class TotalerSnapshot : IDisposable
    {
        readonly SqlServerStandIn server = new SqlServerStandIn();
        public readonly SqlDataProvider Provider;

        public TotalerSnapshot()
        {
            // If the script or the load throws, xUnit gets no fixture and never calls Dispose, so
            // the constructor disposes the server itself and rethrows.
            try
            {
                string connectionString = server.ConnectionString("ESP");
                server.RunScript("EFP/ESPSnapshot.sql", "ESP");
                // Totalers.xml is read from Data/EFP beside the test assembly, so it must be
                // copied to the build output.
                byte[] xml = File.ReadAllBytes(Path.Combine(Path.GetDirectoryName(typeof(TotalerSnapshot).Assembly.Location), "Data", "EFP", "Totalers.xml"));
                Provider = new SqlDataProvider(connectionString, XmlToSqlSnapshot.LoadXmlToSqlSnapshot(xml, connectionString, 1, "US", "Totalers", "Totalers", "Filing"));
            }
            catch
            {
                server.Dispose();
                throw;
            }
        }

        public void Dispose() { server.Dispose(); }
    }

    public class EFPCoreTests : IClassFixture<TotalerSnapshot>
    {
        /// <summary>
        /// Every Totals and Validate call uses this quarter as its start and end.
        /// </summary>
        static readonly DateTime Start = new DateTime(2026, 4, 1), End = new DateTime(2026, 6, 30);
        readonly IDataProvider provider;
        /// <summary>
        /// Errors build up across every Totals call in one test, so a test that totals more than
        /// once sees them all.
        /// </summary>
        readonly List<EFPError> errors = new List<EFPError>();

        public EFPCoreTests(TotalerSnapshot snapshot) { provider = snapshot.Provider; }

        /// <summary>
        /// The totals of one company by name, from the totaler EFPCore chooses for a quarterly filing. These totalers
        /// read the snapshot only, so the e-file creator's totals are passed as null.
        /// </summary>
        Dictionary<string, object> Totals(SubmissionType submissionType, string atlasType, string jurisdiction, string companyID)
        {
            // A combination with no totaler gives null here, so call this only for combinations
            // that have one. ToDictionary throws if one company has two totals with the same name.
            // A company with no totals gives an empty dictionary, which the Act 32 test relies on.
            return EFPCore.GetTotaler(submissionType, atlasType, jurisdiction)
                .GetTotals(provider, Filing(jurisdiction), Start, End, null, errors, SourceWorkspaceType.MemoryStream)
                .Where(t => t.CompanyID == companyID).ToDictionary(t => t.TotalName, t => t.Value);
        }

        static FilingInfo Filing(string jurisdiction) { return new FilingInfo { Jurisdiction = jurisdiction, DefaultFrequency = "Quarterly" }; }

        /// <summary>
        /// The values come back in the order of the names, and a missing name throws
        /// KeyNotFoundException rather than giving null.
        /// </summary>
        static IEnumerable<object> Values(Dictionary<string, object> totals, params string[] names) { return names.Select(n => totals[n]); }

        List<EFPError> ValidatePaAct32(SubmissionType submissionType, bool validateAfterFileBuild)
        {
            // The errors come back as a list rather than going into the errors field.
            // validateAfterFileBuild chooses between the validators run before the file is built
            // and those run after it.
            return EFPCore.Validate(provider, submissionType, SourceWorkspaceType.MemoryStream, 0, "Withholding", 1, Start, End, Filing("US-PA-Keystone"), null, validateAfterFileBuild);
        }

        [Fact]
        public void OhioSutaTotalsWarnWhenPaymentsDifferFromTheAmountDue()
        {
            Dictionary<string, object> totals = Totals(SubmissionType.Filing, "Unemployment", "US-OH", "310000001");
            // Worked through: 18000 taxable wages at 0.027 is 486 due; less 36 credits gives 450
            // total due.
            Assert.Equal(new object[] { 2, 26, 21000m, 18000m, 0.027m, 486m, 36m, 450m }, Values(totals, "Total Employees", "Weeks Worked",
                "Wages Paid", "Taxable Wages", "Contribution Rate", "Contribution Due", "Credits", "Total Amount Due"));
            // Single also checks that the warning is the only error raised.
            EFPError warning = errors.Single();
            Assert.Equal(new object[] { EFPErrorSeverity.Warning, "Buckeye Co" }, new object[] { warning.Severity, warning.FriendlyWho });
        }

        // The amount due holds a positive late filing fee (CT), a previous underpayment less a credit (ID) and the service
        // capacity upgrade fund (KY), so the quarter's payments of all of it raise no warning.
        [Theory]
        [InlineData("US-CT", "090000001", 555)]
        [InlineData("US-ID", "160000001", 420)]
        [InlineData("US-KY", "210000001", 315)]
        public void SutaAmountDueHoldsEveryLiabilityOfTheQuarter(string jurisdiction, string companyID, int amountDue)
        {
            // Attribute arguments cannot be decimal, so the int is cast, because a boxed int never
            // equals the decimal total.
            Assert.Equal((decimal)amountDue, Totals(SubmissionType.FilingAndPayment, "Unemployment", jurisdiction, companyID)["Total Amount Due"]);
            Assert.Empty(errors);
        }

        // A company with one employee in each of CA, NV and NY counts one in each state's return (CA's, NY's and the
        // generic totaler).
        [Theory]
        [InlineData("US-CA")]
        [InlineData("US-NV")]
        [InlineData("US-NY")]
        public void UnemploymentWithholdingTotalsCountTheStatesEmployeesOnly(string jurisdiction)
        {
            Assert.Equal(1, Totals(SubmissionType.FilingAndPayment, "Unemployment-Withholding", jurisdiction, "060000001")["Total Employees"]);
        }

        [Fact]
        public void UtahWithholdingTotalsTakeTheQuartersPaymentsOnly()
        {
            Assert.Equal(200m, Totals(SubmissionType.Filing, "Withholding", "US-UT", "490000001")["Utah Tax Withheld"]);
            Assert.Empty(errors);
        }

        [Fact]
        public void Federal941Totals()
        {
            Dictionary<string, object> totals = Totals(SubmissionType.IRS, "Withholding", "US", "200000001");
            // Month 2 is not checked; only months 1 and 3 are.
            Assert.Equal(new object[] { 2, 20000m, 2000m, 20000m, 0m, 1900m, 2160m, 0 }, Values(totals, "Total Employees", "Total 941 Wages",
                "Total 941 Income Tax Withheld", "Medicare Wages", "Social Security Tips", "Month 1 Liability", "Month 3 Liability", "Cobra Recipients"));
        }

        [Fact]
        public void FederalW2Totals()
        {
            Dictionary<string, object> totals = Totals(SubmissionType.ELECTRONIC, "Annual Withholding", "US", "200000001");
            // 4960 is 6.2% and 1160 is 1.45% of 80000 wages. The annual withheld total is 8000 +
            // 4960 + 1160 = 14120, and the liability adds 4960 and 1160 again, giving 20240.
            Assert.Equal(new object[] { 2, 80000m, 8000m, 4960m, 1160m, 14120m, 20240m, 20240m }, Values(totals, "Total Employees", "Federal Wages",
                "Federal Tax Withheld", "Social Security Tax Withheld", "Medicare Tax Withheld", "Total Annual Tax Withheld", "Total Annual Tax Liability",
                "Annual Withholding Payments Made"));
        }

        [Fact]
        public void PaAct32LocalTotalsAndAnEmployeeWithoutAWorksite()
        {
            Dictionary<string, object> totals = Totals(SubmissionType.FilingAndPayment, "Withholding", "US-PA-Keystone", "250000001");
            // 150 withheld on 15000 local wages is 1%, and payments equal the amount withheld, so
            // the test expects no error.
            Assert.Equal(new object[] { 2, 15000m, 150m, 150m }, Values(totals, "Total Employees", "Quarterly Local Wages", "Quarterly Local Tax Withheld",
                "Quarterly Local Payments Made"));
            Assert.Empty(errors);
            // A company in two other locals is left out of this local's and Philadelphia's totals, and counted once in a
            // Local Services one.
            Assert.Empty(Totals(SubmissionType.FilingAndPayment, "Withholding", "US-PA-Keystone", "250000002"));
            Assert.Empty(Totals(SubmissionType.FilingAndPayment, "Withholding", "US-PA-Philadelphia", "250000002"));
            Assert.Equal(0, Totals(SubmissionType.FilingAndPayment, "Local Services", "US-PA-Erie", "250000002")["Total Employees"]);
            // Validation finds one error: employee P2 has no WorksiteID. Totals alone do not
            // report it, which is why errors was empty above.
            EFPError error = ValidatePaAct32(SubmissionType.FilingAndPayment, false).Single();
            Assert.Equal(new object[] { EFPErrorSeverity.Error, "250000001", "P2", "Sam Two", "WorksiteID" },
                new object[] { error.Severity, error.CompanyID, error.EmployeeID, error.FriendlyWho, error.DataColumn });
        }

        [Fact]
        public void Ten99MiscTotals()
        {
            Dictionary<string, object> totals = Totals(SubmissionType.Filing, "1099-MISC", "US", "100000001");
            Assert.Equal(new object[] { 2, 1200m, 0m, 900m }, Values(totals, "Total Vendors", "Box 1: Rents", "Box 2: Royalties", "Box 7: Non Employee Compensation"));
        }

        [Fact]
        public void TheLowestPriorityWinsAndTheGenericTotalersTakeWhatNoOtherClaims()
        {
            // The ?. gives a null name when no totaler claims the combination, so the lambda can
            // also check for a null result.
            Func<SubmissionType, string, string, string> chosen = (type, atlasType, jurisdiction) => EFPCore.GetTotaler(type, atlasType, jurisdiction)?.GetType().Name;
            Assert.Equal("NC_WithholdingTotaler", chosen(SubmissionType.Filing, "Withholding", "US-NC"));
            Assert.Equal("_DefaultStateWithholdingTotaler", chosen(SubmissionType.Filing, "Withholding", "US-WY"));
            // Equal priorities: the catch-all comes last.
            Assert.Equal("NYUnemploymentWithholdingTotaler", chosen(SubmissionType.FilingAndReporting, "Unemployment-Withholding", "US-NY"));
            // No totaler takes an IRS unemployment submission for Ohio.
            Assert.Null(chosen(SubmissionType.IRS, "Unemployment", "US-OH"));

            // No totaler names Wyoming's unemployment filing: the generic one hands on the e-file creator's totals.
            var fromCreator = new List<EFPTotal> { new EFPTotal("Wages Paid", 100m, "1", TotalType.WagesPaid) };
            IEFPTotaler totaler = EFPCore.GetTotaler(SubmissionType.Filing, "Unemployment", "US-WY");
            Assert.Equal("UnemploymentFilingTotaler", totaler.GetType().Name);
            // Assert.Same requires the very list the creator passed in, not a copy of it.
            Assert.Same(fromCreator, totaler.GetTotals(provider, Filing("US-WY"), Start, End, fromCreator, errors, SourceWorkspaceType.MemoryStream));
        }

        [Fact]
        public void ValidatorsThatClaimTheFilingRunBeforeAndAfterTheBuild()
        {
            // The missing worksite is found before the build only; after the build nothing is
            // reported, and a Payment submission runs no validator that reports it.
            Assert.Single(ValidatePaAct32(SubmissionType.Filing, false));
            Assert.Empty(ValidatePaAct32(SubmissionType.Filing, true));
            Assert.Empty(ValidatePaAct32(SubmissionType.Payment, false));
        }
    }
}
