/*
 * Runs EFPStandardBuilder and EFPCore's self-submit builds against the SnapshotFixture database,
 * then checks the files each build writes, the errors it reports and the totals it computes. Each
 * test instance gets its own temp folder, seeded with old.txt, so a build that clears the folder
 * can be told apart from one that leaves it. Dispose deletes that folder. Build, Provider and
 * Filing share one builder and record every progress callback into steps, which the tests compare
 * afterwards. EditAndBuild drives PTSEditForm from a WinForms timer, so the editor's buttons can
 * be pressed while the builder's call is blocked showing it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using System.Xml.Serialization;
using Syvetix.EFP;
using Syvetix.EFP.EFPCommon.EFPWebServiceSpace;
using Syvetix.EFP.Editor;
using Syvetix.StandAloneFiler;
using FilingInfo = Syvetix.EFP.EFPCommon.EFPWebServiceSpace.FilingInfo;
using Xunit;

namespace Syvetix.Tests
{
    /// <summary>
    /// Filings of the web-services stand-in's catalogue (Data/filings.tsv) built on SqlDataProviderTests' JALRARA
    /// snapshot.
    /// </summary>
    [Collection(SyvetixServicesStandIn.Collection)]
    public class EFPStandardBuilderTests : IClassFixture<SnapshotFixture>, IDisposable
    {
        /// <summary>
        /// AtlasIDs of catalogue filings, passed to Filing; the 99 used below is an ID the
        /// catalogue does not have.
        /// </summary>
        const int W2 = 2, NJSuta = 4, Keystone = 8;
        static readonly DateTime Begin = new DateTime(2026, 1, 1), End = new DateTime(2026, 12, 31);
        readonly SnapshotFixture snapshot;
        readonly EFPStandardBuilder builder = new EFPStandardBuilder();
        /// <summary>
        /// A fresh folder for each test instance under the system temp path, named by a GUID so two
        /// runs never share output.
        /// </summary>
        readonly string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "build-" + Guid.NewGuid().ToString("N"))).FullName;
        /// <summary>
        /// Holds the progress callbacks, encoded by Build or EditAndBuild; a test clears it between
        /// two builds.
        /// </summary>
        readonly List<int> steps = new List<int>();

        /// <summary>
        /// services is never read in the body; the parameter only receives the collection's shared
        /// SyvetixServicesStandIn.
        /// </summary>
        public EFPStandardBuilderTests(SnapshotFixture snapshot, SyvetixServicesStandIn services)
        {
            this.snapshot = snapshot;
            // A leftover file from an earlier build; the exact file listing in the first test
            // shows that Build removes it.
            File.WriteAllText(Path.Combine(folder, "old.txt"), "a previous build");
        }

        public void Dispose() { Directory.Delete(folder, true); }

        /// <summary>
        /// Every field except the AtlasID and the submission type is fixed, so tests differ only in
        /// which catalogue entry they name.
        /// </summary>
        static AtlasEFiling Filing(int atlasID, SubmissionType submissionType = SubmissionType.ELECTRONIC)
        {
            return new AtlasEFiling { AtlasID = atlasID, SubmissionType = submissionType, Jurisdiction = "US", Type = "Annual Withholding",
                FriendlyDisplayName = "Federal W-2", ReportingPeriodBeginDate = Begin, ReportingPeriodEndDate = End };
        }

        /// <summary>
        /// Zero selects the fixture's own snapshot; any other ID, such as one returned by
        /// snapshot.Load, selects that copy instead.
        /// </summary>
        SqlDataProvider Provider(int snapshotID = 0) { return new SqlDataProvider(snapshot.ConnectionString, snapshotID == 0 ? snapshot.SnapshotID : snapshotID); }

        /// <summary>
        /// Progress is stored as step*10+of, so step 2 of 4 is recorded as 24.
        /// </summary>
        EFPCore.BuildResult Build(int atlasID) { return builder.Build(Filing(atlasID), Provider(), (step, of) => steps.Add(step * 10 + of), folder); }

        string Output(string name) { return File.ReadAllText(Path.Combine(folder, name)); }

        [Fact]
        public void BuildReplacesTheOutputFolderWithTheFilingItsEFileMessagesAndTheW2TotalersTotals()
        {
            EFPCore.BuildResult result = Build(W2);
            // Only steps 2, 3 and 4 of 4 reach the callback in this build.
            Assert.Equal(new[] { 24, 34, 44 }, steps);
            // The list is exact and sorted ordinally: old.txt is gone and no other file is
            // written.
            Assert.Equal(new[] { "AtlasEFiling.xml", "BuildResult.xml", "Friendly W2REPORT.txt", "Messages.html", "Parameters.txt", "Totals.html", "W2REPORT.txt" },
                Directory.GetFiles(folder).Select(Path.GetFileName).OrderBy(n => n, StringComparer.Ordinal));
            Assert.Empty(result.Errors);
            // Checks the first two characters of each line: one RA, two RE groups each with RW/RS
            // lines and an RT, and a closing RF.
            Assert.Equal("RA RE RW RS RS RW RS RT RE RW RS RT RF", string.Join(" ", Output("W2REPORT.txt").Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries).Select(l => l.Substring(0, 2))));
            // The saved AtlasEFiling.xml deserializes through XmlSerializer back to the filing
            // that was built.
            using (var reader = new StringReader(Output("AtlasEFiling.xml")))
                Assert.Equal(W2, ((AtlasEFiling)new XmlSerializer(typeof(AtlasEFiling)).Deserialize(reader)).AtlasID);

            // The expected totals come from calling the same totaler directly on a fresh provider,
            // so the check is that Totals.html lists exactly those rows in order, not any
            // particular amounts.
            List<EFPTotal> expected = EFPCore.GetTotaler(SubmissionType.ELECTRONIC, "Annual Withholding", "US").GetTotals(Provider(),
                new FilingInfo { Jurisdiction = "US", DefaultFrequency = "Annual" }, Begin, End, null, new List<EFPError>(), SourceWorkspaceType.MemoryStream);
            // Skip(1) drops the header row; each remaining row's cell texts are joined with spaces
            // to match "CompanyID TotalName FormattedString".
            Assert.Equal(expected.Select(t => t.CompanyID + " " + t.TotalName + " " + t.FormattedString),
                XElement.Parse(Output("Totals.html")).Descendants("tr").Skip(1).Select(r => string.Join(" ", r.Elements().Select(c => c.Value))));
        }

        [Fact]
        public void AFilingTheCatalogueDoesNotKnowIsAnErrorInTheMessages()
        {
            // AtlasID 99 is not in the catalogue, so the build gives one error, writes it into
            // Messages.html and produces no files.
            EFPCore.BuildResult result = Build(99);
            Assert.Equal("The filing catalogue has no filing with AtlasID 99.", result.Errors.Single().Message);
            Assert.Contains("<td>The filing catalogue has no filing with AtlasID 99.</td>", Output("Messages.html"));
            Assert.Empty(result.Files);
        }

        /// <summary>EditAndBuild on a copy of the snapshot while the editor is up: act presses its buttons.</summary>
        EFPCore.BuildResult EditAndBuild(Action<PTSEditForm> act)
        {
            // An exception from act is caught inside the Tick handler and kept here, so
            // Assert.Null can fail the test after the builder returns.
            Exception error = null;
            // A WinForms timer ticks on the UI thread's message loop, which keeps running while
            // EditAndBuild shows the editor.
            using (var timer = new Timer { Interval = 100 })
            {
                timer.Tick += delegate
                {
                    PTSEditForm form = Application.OpenForms.OfType<PTSEditForm>().FirstOrDefault();
                    // Ticks that come before the editor is open do nothing, and the timer keeps
                    // polling every 100 ms.
                    if (form == null)
                        return;
                    // Stopped before act runs, so a later tick cannot press the buttons a second
                    // time.
                    timer.Stop();
                    try
                    {
                        act(form);
                    }
                    catch (Exception ex)
                    {
                        error = ex;
                        // Closing the form lets EditAndBuild return instead of waiting on an
                        // editor that nothing will press.
                        form.Close();
                    }
                };
                timer.Start();
                // snapshot.Load with an empty change makes a copy of the snapshot, so edits the
                // editor saves leave the shared snapshot untouched. Unlike Build, progress here
                // records the bare step number.
                EFPCore.BuildResult result = builder.EditAndBuild(Filing(W2), Provider(snapshot.Load(data => { })), (step, of) => steps.Add(step), folder);
                Assert.Null(error);
                return result;
            }
        }

        /// <summary>
        /// Find also searches child controls; Single fails the test if the button is missing or its
        /// name occurs twice.
        /// </summary>
        static void Press(Form form, string button) { ((Button)form.Controls.Find(button, true).Single()).PerformClick(); }

        [Fact]
        public void EditAndBuildFilesTheEditedWagesAndCancelBuildsNothing()
        {
            EditAndBuild(form =>
            {
                // The Employees control hosts a DataGridView as its first child, and that grid's
                // DataSource is the DataTable the edit goes into.
                var employees = (DataTable)((DataGridView)form.Controls.Find("Employees", true).Single().Controls[0]).DataSource;
                employees.Select("EmployeeID = '123456789'").Single()["FederalWages"] = 2345.67m;
                Press(form, "OK");
            });
            // Index 2 is the first RW line of the report.
            string ann = Output("W2REPORT.txt").Split(new[] { "\r\n" }, StringSplitOptions.None)[2];
            Assert.Equal("123456789", ann.Substring(2, 9));
            // The 2345.67 set in the grid is written in cents as 234567, zero-padded to 11
            // characters starting at 0-based index 187.
            Assert.Equal("00000234567", ann.Substring(187, 11));

            steps.Clear();
            // Cancel gives a DialogResult the builder does not accept, so it throws, reports no
            // progress and leaves the previous build's W2REPORT.txt in place.
            var cancelled = Assert.Throws<Exception>(() => EditAndBuild(form => Press(form, "Cancel")));
            Assert.Equal("Error occured in Advanced Mode Editor that returned an unknown DialogResult.", cancelled.Message);
            Assert.Empty(steps);
            Assert.True(File.Exists(Path.Combine(folder, "W2REPORT.txt")));
        }

        [Fact]
        public void TheBuilderLeavesAtlasIDs5And12ToOthers()
        {
            // ClaimResponsibility is false for AtlasIDs 5 and 12 and true for the W-2 filing.
            Assert.Equal(new[] { false, false, true }, new[] { 5, 12, W2 }.Select(id => builder.ClaimResponsibility(Filing(id))));
        }

        [Fact]
        public void WithoutASpecTheValidatorsStillRunAndEachReportsOnce()
        {
            // The copy adds a local W-2 row for the Keystone locality, so that filing has an
            // employee for the validators to check.
            int keystone = snapshot.Load(data => data.EmployeeLocalW2.Rows.Add("111111111", "987654321", "PA", "US-PA-Keystone", null, null, null, null, null, "1000"));
            // Keystone has no spec, yet the build still reports validator errors alongside the
            // missing-spec error.
            EFPCore.BuildResult result = EFPCore.BuildForSelfSubmit(Provider(keystone), SubmissionType.Filing, Keystone, Begin, End, SourceWorkspaceType.MemoryStream);
            Assert.Empty(result.Files);
            Assert.Contains("No spec builds Keystone Act 32 Local Withholding (US-PA-Keystone, Withholding).", result.Errors.Select(e => e.Message));
            // Single shows that the WorksiteID check reports only once, naming employee 987654321.
            Assert.Equal("987654321", result.Errors.Single(e => e.DataColumn == "WorksiteID").EmployeeID);
        }

        [Fact]
        public void ATotalerThatGivesNullGivesNoTotalsAndNoTotalerIsAnError()
        {
            // A payment build of the W-2 filing: its totaler gives null, which means no totals and
            // no error, and two files are still made.
            EFPCore.BuildResult payment = EFPCore.BuildForSelfSubmit(Provider(), SubmissionType.Payment, W2, Begin, End, SourceWorkspaceType.MemoryStream);
            Assert.Equal(new object[] { 0, 0, 2 }, new object[] { payment.Errors.Count, payment.Totals.Count, payment.Files.Count });

            // The NJ unemployment filing built for IRS has no totaler. That is one error, yet the
            // primary file is still built and is not empty.
            EFPCore.BuildResult suta = EFPCore.BuildForSelfSubmit(Provider(), SubmissionType.IRS, NJSuta, Begin, End, SourceWorkspaceType.MemoryStream);
            Assert.Equal("No totaler totals New Jersey Unemployment (US-NJ, Unemployment) for IRS.", suta.Errors.Single().Message);
            Assert.True(suta.Files.Single(f => f.IsPrimary).FileBytes.Length > 0);
        }
    }
}
