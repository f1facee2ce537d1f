using System;
using System.IO;
using System.Linq;
using Syvetix.EFP.DeadlineCalculator;
using Xunit;

namespace Syvetix.Tests
{
    /// <summary>
    /// A GP company in the SQL stand-in with 14 months of local withholding liabilities (Data/GP/Deadlines.sql).
    /// </summary>
    public sealed class DeadlineData : IDisposable
    {
        public readonly SqlServerStandIn Sql = new SqlServerStandIn();

        public DeadlineData()
        {
            Sql.RunScript("Sql/GreatPlainsCompany.sql", "TWO");
            Sql.RunScript("Data/GP/Deadlines.sql", "TWO");
        }

        /// <summary>DeadlineCalculator.exe's output for the company and the remaining arguments.</summary>
        public string Run(params string[] args)
        {
            var output = new StringWriter();
            Assert.Equal(0, Main.Run(new[] { Sql.Server, "TWO", "sa", "stand-in" }.Concat(args).ToArray(), output));
            return output.ToString();
        }

        public void Dispose() { Sql.Dispose(); }
    }

    /// <summary>
    /// The filing workers ask the web-services stand-in's filing catalogue, which has Dublin semi-monthly only.
    /// </summary>
    [Collection(SyvetixServicesStandIn.Collection)]
    public class DeadlineCalculatorTests : IClassFixture<DeadlineData>
    {
        readonly DeadlineData company;

        public DeadlineCalculatorTests(DeadlineData company, SyvetixServicesStandIn services) { this.company = company; }

        // Checked by hand: Columbus and Blue Ash quarterly while the year before has no liability, Columbus monthly in 2023
        // (2250 over the 12 months to June 30, 2022), the month after a quarter's end due at its end; Detroit monthly
        // once June 2022 (150) is among the 12 months before; the state TJ has no worker.
        [Fact]
        public void PaymentDueDates()
        {
            string[] lines = Lines(company.Run("2022-02-01", "2023-03-31"));
            Assert.Equal(4 * 14 + 1, lines.Count(line => line.Contains(", check date ")));
            foreach (string line in new[] {
                "US-OH-ColumbusCollection Withholding, check date 2022-12-15: Quarterly, due 2023-01-31",
                "US-OH-ColumbusCollection Withholding, check date 2023-02-15: Monthly, due 2023-03-15",
                "US-OH-ColumbusCollection Withholding, check date 2023-03-15: Monthly, due 2023-04-30",
                "US-OH-BlueAshCity Withholding, check date 2023-01-13: Quarterly, due 2023-04-30",
                "US-MO-KansasCity Withholding, check date 2022-05-13: Monthly, due 2022-06-15",
                "US-MO-KansasCity Withholding, check date 2022-06-15: Monthly, due 2022-07-31",
                "US-MI-Detriot Withholding, check date 2022-06-30: Quarterly, due 2022-07-31",
                "US-MI-Detriot Withholding, check date 2022-07-15: Monthly, due 2022-08-31",
                "US-OH Withholding: not handled" })
                Assert.Contains(line, lines);
        }

        // The second half of January filed: the next half-month is February's first.
        [Fact]
        public void NextReturnAfterAFiledOne()
        {
            Assert.Equal(new[] { "US-OH-DublinCity Withholding, next Semi-Monthly return (Semi-Monthly): 2023-02-01 to 2023-02-15, due 2023-02-15" },
                Lines(company.Run("2023-03-01", "2023-03-31", "US-OH-DublinCity", "2023-01-31")).Where(line => line.StartsWith("US-OH-DublinCity")));
        }

        static string[] Lines(string output) { return output.Split('\n').Select(line => line.TrimEnd()).ToArray(); }
    }
}
