/*
 * Runs SyvetixCenter.exe under mono as a separate process and checks what it does with its
 * command-line arguments. Extract copies two locality lookup files into the program's folder and
 * runs the layout-6 extract into a new temp folder. It holds a lock so concurrent runs cannot
 * overwrite those copies under each other, and the path it returns is also what SnapshotFixture
 * loads. One test reads that XML into a DataSet and checks single values table by table. The
 * others check for exit code 1 and the standard-error text for a short PIN and for bad first
 * arguments.
 */
using System;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

namespace Syvetix.Tests
{
    /// <summary>
    /// Shares the wizard tests' collection so these process runs are not run in parallel with
    /// those.
    /// </summary>
    [Collection(CenterJALRARAWizardTests.Collection)]
    public class SyvetixCenterTests
    {
        /// <summary>
        /// The test assembly's folder, which holds SyvetixCenter.exe and the Data files.
        /// </summary>
        static readonly string Bin = Path.GetDirectoryName(typeof(SyvetixCenterTests).Assembly.Location);

        static string Data(string name)
        {
            return Path.Combine(Bin, "Data", "JALRARA", name);
        }

        internal static string NewFolder()
        {
            // A GUID name gives each run its own folder, so outputs never collide.
            string dir = Path.Combine(Path.GetTempPath(), "center-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>
        /// Runs SyvetixCenter.exe under mono, as the README starts it; returns its exit code.
        /// </summary>
        internal static int Run(out string errors, params string[] args)
        {
            // Each argument is wrapped in quotes, so empty strings and paths reach the program as
            // single arguments.
            var psi = new ProcessStartInfo("mono", "\"" + Path.Combine(Bin, "SyvetixCenter.exe") + "\" " + string.Join(" ", args.Select(a => "\"" + a + "\"")))
            {
                UseShellExecute = false,
                RedirectStandardError = true
            };
            using (var p = Process.Start(psi))
            {
                // Standard error is read to the end before waiting, so a full pipe cannot block
                // the child while the test waits on it.
                errors = p.StandardError.ReadToEnd();
                // Two minutes at most, so a run that hangs fails the test instead of stalling it.
                Assert.True(p.WaitForExit(120000));
                return p.ExitCode;
            }
        }

        /// <summary>
        /// Layout 6: every report, two export files, a 1099 file and a JALRARA worksite file.
        /// </summary>
        static string[] ExtractArgs(string output, string pin)
        {
            // The PIN sits in the sixteenth place. Everything else is fixed, so callers differ
            // only by the PIN and the output path.
            return new[] { "extract", "JALRARA Integration", output, "6", "true", "true", "true", "true", "true", "true", "true", "true",
                "06/30/2026", "04/01/2026", "06/30/2026", pin, "11-1111111", "Alpha Co.", Data("special.txt"), Data("941.txt"), "12ABC",
                "2", "1", "1", "0", Data("alpha.txt"), Data("beta.txt"), Data("1099.txt"), Data("worksites.txt") };
        }

        static string Value(DataSet ds, string table, string filter, string column)
        {
            // Returns the first row matching the filter, as a string. If no row matches, the [0]
            // index throws.
            return ds.Tables[table].Select(filter)[0][column].ToString();
        }

        internal static readonly object extracting = new object();

        /// <summary>
        /// Runs the layout-6 extract with the SSA PIN AB12CD34 and returns the final XML's path; one at a time, as the
        /// local lookups are copied into the program's folder.
        /// </summary>
        internal static string Extract()
        {
            lock (extracting)
            {
                // The local lookups sit in GSCCorePath, which is the program's folder by default.
                File.Copy(Data("LocalMappingFile.dat"), Path.Combine(Bin, "LocalMappingFile.dat"), true);
                File.Copy(Data("LocalityIds.dat"), Path.Combine(Bin, "LocalityIds.dat"), true);
                string output = Path.Combine(NewFolder(), "out.xml");

                string errors;
                // A non-zero exit fails whichever test or fixture asked for the extract.
                Assert.Equal(0, Run(out errors, ExtractArgs(output, "AB12CD34")));
                return output;
            }
        }

        [Fact]
        public void ExtractWritesTheJALRARAExportsAsFinalXml()
        {
            string output = Extract();
            var ds = new DataSet();
            ds.ReadXml(output);
            const string a = "CompanyID = '111111111'", ann = "CompanyID = '111111111' AND EmployeeID = '123456789'";
            Assert.Equal("1", Value(ds, "CompanyInfo", a, "IsSubmitter"));
            Assert.Equal("Beta Inc", Value(ds, "CompanyInfo", "CompanyID = '222222222'", "CompanyName"));
            // beta.txt's second line has no employee ID and is left out.
            Assert.Equal(3, ds.Tables["EmployeeInfo"].Rows.Count);
            Assert.Equal("AB12CD34", Value(ds, "CompanyFederalW2Info", a, "MMREFPin"));
            Assert.Equal("1500", Value(ds, "EmployeeFederalW2Info", ann, "FederalWages"));
            Assert.Equal("75", Value(ds, "EmployeeFederalW2Info", ann, "Box12D"));
            // Ann's state wages are split between NJ (1300) and NY (200), which the SQL tests also
            // rely on.
            Assert.Equal("1300", Value(ds, "EmployeeStateW2Info", ann + " AND State = 'NJ'", "AnnualStateWages"));
            Assert.Equal("200", Value(ds, "EmployeeStateW2Info", ann + " AND State = 'NY'", "AnnualStateWages"));
            Assert.Equal("1300", Value(ds, "EmployeeLocalW2Info", ann + " AND State = 'NJ' AND LocalCode = 'NEWARK'", "AnnualLocalWages"));
            Assert.Equal("NWK-77", Value(ds, "CompanyLocalW2Info", a + " AND State = 'NJ' AND LocalCode = 'NEWARK'", "LocalW2ID"));
            Assert.Equal("1500", Value(ds, "EmployeeSutaInfo", ann, "QuarterlySutaWages"));
            // This worksite ID is the key that the CompanyWorksiteInfo check below looks up.
            Assert.Equal("W1 JALRARA", Value(ds, "EmployeeSutaInfo", ann, "SutaWorksiteID"));
            Assert.Equal("Newark", Value(ds, "CompanyWorksiteInfo", a + " AND WorksiteID = 'W1 JALRARA'", "wCity"));
            Assert.Equal("0.027", Value(ds, "CompanySutaInfo", a, "SutaTaxRate"));
            Assert.Equal("1800", Value(ds, "Company941Info", a, "Total941Wages"));
            Assert.Equal("34", Value(ds, "Company941Info", a, "TaxableSocialSecurityTips"));
            Assert.Equal("12", Value(ds, "Company941Info", a, "AdvancedEICPayments"));
            Assert.Equal("12ABC", Value(ds, "Company1099Info", a, "TransmitterControlCode"));
            Assert.Equal("Rent Corp", Value(ds, "VendorInfo", a + " AND VendorID = 'V1'", "VendorName"));
            Assert.Equal("900", Value(ds, "Vendor1099Info", a + " AND VendorID = 'V2'", "PaymentAmount7"));
            Assert.Equal("04/01/2026", Value(ds, "CompanyNewHireInfo", a, "StartDate"));
            Assert.Equal("007", Value(ds, "SpecialInfo", a + " AND FieldName = 'BranchCode'", "Value"));
        }

        [Fact]
        public void ExtractRefusesAPinOfSevenCharacters()
        {
            string errors;
            // AB12CD3 is one character shorter than the eight of AB12CD34, and the run must exit
            // with 1.
            Assert.Equal(1, Run(out errors, ExtractArgs(Path.Combine(NewFolder(), "out.xml"), "AB12CD3")));
            Assert.Contains("The SSA PIN is not valid", errors);
        }

        [Theory]
        [InlineData("7", "Unsupported argument version")]
        [InlineData("/no/such/folder", "Unable to import data from the following directory:  /no/such/folder.")]
        public void InitPicksTheArgumentLayoutFromTheFirstArgument(string first, string error)
        {
            string errors;
            // The fourth argument picks the layout. "7" is rejected as an unsupported version, and
            // a path there is expected to be reported as an import folder that cannot be read.
            Assert.Equal(1, Run(out errors, "extract", "JALRARA Integration", Path.Combine(NewFolder(), "out.xml"), first,
                "true", "true", "true", "false", "2", "2026", "AB12CD34", "", "", "submitter"));
            Assert.Contains(error, errors);
        }
    }
}
