/*
 * Runs StandAloneFiler.Program.Main in this process on a source and a filing and steps through its
 * wizard pages. Drive from CenterJALRARAWizardTests calls one step per page shown and returns the
 * page names. Results are then checked in three places: the temp output folder, the submissions
 * that SyvetixServicesStandIn keeps under its StoreFolder, and the uploads GovSitesStandIn keeps
 * under its StoreFolder. The constructor points ESPConnectionString at GreatPlainsData's ESP
 * database before any run. Each test instance has its own output folder, which Dispose deletes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using Syvetix.StandAloneFiler;
using Syvetix.Utils;
using Syvetix.WizardControl;
using Xunit;
using static Syvetix.Tests.CenterJALRARAWizardTests;

namespace Syvetix.Tests
{
    /// <summary>
    /// StandAloneFiler.exe's start, in this process, on the JALRARA extract and on GreatPlainsData's company TWO, its
    /// snapshots in that SQL stand-in; its pages pressed through WizardControl.Press; the internet filers' uploads go to
    /// the government sites' stand-in.
    /// </summary>
    [Collection(SyvetixServicesStandIn.Collection)]
    public class StandAloneFilerTests : IClassFixture<GreatPlainsData>, IDisposable
    {
        readonly GreatPlainsData gp;
        readonly SyvetixServicesStandIn services;
        readonly GovSitesStandIn sites;
        /// <summary>
        /// A Guid-named folder per test instance, so one test's files cannot satisfy another's
        /// assertions.
        /// </summary>
        readonly string output = Path.Combine(Path.GetTempPath(), "filer-" + Guid.NewGuid().ToString("N"));

        public StandAloneFilerTests(GreatPlainsData gp, SyvetixServicesStandIn services, GovSitesStandIn sites)
        {
            this.gp = gp;
            this.services = services;
            this.sites = sites;
            SyvetixServicesStandIn.WriteAppSettings(new Dictionary<string, string> { { "ESPConnectionString", gp.Sql.ConnectionString("ESP") } });
        }

        public void Dispose()
        {
            // A run that failed early may never create the folder.
            if (Directory.Exists(output))
                Directory.Delete(output, true);
        }

        /// <summary>
        /// Filing arguments separated by spaces; Run turns the underscore in Annual_Withholding
        /// back into a space.
        /// </summary>
        const string W2 = "2 Filing US Annual_Withholding 2026-01-01 2026-12-31", Ten99 = "3 Filing US 1099-MISC 2026-01-01 2026-12-31";

        /// <summary>
        /// Presses Next without looking at the page.
        /// </summary>
        static readonly Action<WizardControl.WizardControl, WizardPage> Next = (wizard, page) => wizard.Press(WizardButton.Next);

        /// <summary>
        /// Runs the filer on source for filing (its arguments, separated by spaces; a space within one is written _) into
        /// the output folder, a step a page.
        /// </summary>
        List<string> Run(string source, string filing, params Action<WizardControl.WizardControl, WizardPage>[] steps)
        {
            int exit = -1;
            // For W2 the arguments are source, "2", "Filing", "US", "Annual Withholding", the two
            // period dates, then the output folder. exit stays -1 unless Main returns, which fails
            // the next assertion.
            List<string> pages = Drive(() => exit = StandAloneFiler.Program.Main(new[] { source }.Concat(filing.Split(' ').Select(a => a.Replace('_', ' '))).Concat(new[] { output }).ToArray()), steps);
            Assert.Equal(0, exit);
            return pages;
        }

        /// <summary>
        /// The save dialog that Ten99SubmissionOptions opens as it is left: the copy of the 1099 file saved as file.
        /// </summary>
        static Action<WizardControl.WizardControl, WizardPage> SaveAs(string file)
        {
            return (wizard, page) =>
            {
                // Takes the last open form as the dialog that leaving the page opened.
                Form dialog = Application.OpenForms.Cast<Form>().Last();
                // Finds the combo by its default file name text and types the path over it.
                All(dialog).OfType<ComboBox>().First(c => c.Text == "1099MISC 2026 EFile").Text = file;
                All(dialog).OfType<Button>().First(b => b.Text == "Save").PerformClick();
            };
        }

        /// <summary>
        /// Presses Upload on a submitter's upload page, as a test or not; gives what the page then shows.
        /// </summary>
        static string Upload(WizardPage page, bool test)
        {
            Find<CheckBox>(page, "test").Checked = test;
            Find<Button>(page, "upload").PerformClick();
            // The result label's text after the click, whether or not the click succeeded.
            return Find<Label>(page, "result").Text;
        }

        /// <summary>
        /// A run on a filing of the output folder's history, which goes to its status at the agency: what that page shows.
        /// </summary>
        string Status(string source, string filing)
        {
            string status = null;
            // A run on a filing already in the history shows two pages; the second step reads the
            // status before pressing Next.
            Assert.Equal(new[] { "ViewFilingInfo", "Status" }, Run(source, filing, Next, (wizard, page) => { status = Find<Label>(page, "status").Text; Next(wizard, page); }));
            return status;
        }

        /// <summary>
        /// The last submission that Syvetix's web services stand-in keeps: its file (ReturnFile) or state (GSFFile), unzipped.
        /// </summary>
        string Submitted(string part)
        {
            // Takes the last file by name as the latest submission, then decodes the named element
            // from Base64, unzips it and reads it as UTF-8.
            XElement submission = Directory.GetFiles(Path.Combine(services.StoreFolder, "Submissions")).OrderBy(f => f).Select(XElement.Load).Last();
            return System.Text.Encoding.UTF8.GetString(ZipUtils.UnzipFile(Convert.FromBase64String(submission.Elements().Single(e => e.Name.LocalName == part).Value)));
        }

        string[] Uploads(string site)
        {
            string folder = Path.Combine(sites.StoreFolder, site);
            // A site that has received nothing has no folder, which counts as no uploads.
            return Directory.Exists(folder) ? Directory.GetFileSystemEntries(folder) : new string[0];
        }

        static string[] Rows(WizardPage page, string list)
        {
            // Each row becomes its item and subitem texts joined by spaces.
            return Find<ListView>(page, list).Items.Cast<ListViewItem>().Select(i => string.Join(" ", i.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text))).ToArray();
        }

        [Fact]
        public void A941ShowsItsTotalsTakesTheNameControlAndContactAndSendsItsTotalsToSyvetix()
        {
            string[] totals = null;
            string sent = null;
            List<string> pages = Run(SyvetixCenterTests.Extract(), "1 IRS US Withholding 2026-04-01 2026-06-30",
                (wizard, page) => { totals = Rows(page, "totals"); wizard.Press(WizardButton.Next); },
                (wizard, page) => { Assert.Equal("ALPH", Find<TextBox>(page, "bnc").Text); wizard.Press(WizardButton.Next); },
                (wizard, page) => { Find<TextBox>(page, "Phone").Text = "5559876543"; wizard.Press(WizardButton.Next); },
                (wizard, page) => { sent = Find<Label>(page, "result").Text; wizard.Press(WizardButton.Next); });

            Assert.Equal(new[] { "ViewFilingInfo", "NCC", "VerifyContactInfo", "Submit" }, pages);
            // The first company's 941 wages row ends with the 1,800.00 total.
            Assert.Contains(totals, t => t.StartsWith("111111111 Total 941 Wages") && t.EndsWith("1,800.00"));
            Assert.StartsWith("Your return was sent", sent);
            // The return sent is the Totals.html written to the output folder.
            Assert.Equal(File.ReadAllText(Path.Combine(output, "Totals.html")), Submitted("ReturnFile"));
            XElement state = XElement.Parse(Submitted("GSFFile"));
            // CrmTaxType and BNC are direct children of the state XML, while Phone is found at any
            // depth.
            Assert.Equal(new[] { "941", "ALPH", "5559876543" }, new[] { "CrmTaxType", "BNC" }.Select(n => (string)state.Element(n)).Concat(new[] { (string)state.Descendants("Phone").Single() }));
            // The history file is written only after a successful send.
            Assert.True(File.Exists(Path.Combine(output, FilingInfo.HistoryFile)));
        }

        [Fact]
        public void AnOhioSutaReturnOfAGreatPlainsCompanyLeavesItsEFileAndTotalsInTheOutputFolder()
        {
            string option = null;
            // The source is the server, company TWO and login, separated by semicolons.
            List<string> pages = Run(gp.Sql.Server + ";TWO;sa;stand-in", "6 Filing US-OH Unemployment 2022-10-01 2022-12-31",
                (wizard, page) => { option = Find<ComboBox>(page, "options").Text; wizard.Press(WizardButton.Next); });

            // No submitter files Ohio's SUTA: the filing ends on its first page.
            Assert.Equal(new[] { "ViewFilingInfo" }, pages);
            Assert.Equal("OH quarterly wage report (ICESA)", option);
            // The second line is the employer record: it starts with "E" and the year, and the
            // account number is the 15 characters starting at offset 167.
            string employer = File.ReadAllLines(Path.Combine(output, "OHWAGES.txt"))[1];
            Assert.Equal("E2022", employer.Substring(0, 5));
            Assert.Equal("OH-12345", employer.Substring(167, 15).Trim());
            Assert.Contains("<td>Contribution Due</td>", File.ReadAllText(Path.Combine(output, "Totals.html")));
        }

        [Fact]
        public void A1099FiledManuallyRefusesAFourCharacterTCCAndWritesAFiveCharacterOneIntoTheFileAndItsCopy()
        {
            string copy = Path.Combine(output, "copy.dat");
            bool refused = false;
            // Index 1 in the options picks the manual filing.
            List<string> pages = Run(SyvetixCenterTests.Extract(), "3 Filing US 1099 2026-01-01 2026-12-31",
                (wizard, page) => { Find<ComboBox>(page, "options").SelectedIndex = 1; wizard.Press(WizardButton.Next); },
                (wizard, page) =>
                {
                    Assert.True(Find<RadioButton>(page, "rbManualSubmit").Checked);
                    // A four-character TCC is refused: the error label shows and the page stays,
                    // so it appears twice in the page list.
                    Find<TextBox>(page, "txtTCC").Text = "AB12";
                    wizard.Press(WizardButton.Next);
                    refused = Find<Label>(page, "lblTCCError").Visible;
                    // Lower case is accepted, and the file holds it upper-cased.
                    Find<TextBox>(page, "txtTCC").Text = "ab12c";
                    wizard.Press(WizardButton.Next);
                },
                SaveAs(copy), Next);

            Assert.Equal(new[] { "ViewFilingInfo", "Ten99SubmissionOptions", "Ten99SubmissionOptions", "Instructions" }, pages);
            Assert.True(refused);
            string efile = Path.Combine(output, "IRSTAX.txt");
            // The TCC sits in characters 15 to 19 of the first record.
            Assert.Equal("AB12C", File.ReadAllLines(efile)[0].Substring(15, 5));
            Assert.Equal(File.ReadAllBytes(efile), File.ReadAllBytes(copy));
        }

        [Fact]
        public void AW2FiledAutomaticallyIsUploadedToBsoUnlessItIsATestAndShowsItsWfidThenItsProcessingStatus()
        {
            string extract = SyvetixCenterTests.Extract(), tested = null, uploaded = null;
            // Uploads before the run, so the new one can be found by difference.
            string[] before = Uploads("BSO");
            List<string> pages = Run(extract, W2, Next, Next, Next, (wizard, page) =>
            {
                // The test upload comes first and must leave nothing behind, so only the real
                // upload adds a folder.
                tested = Upload(page, true);
                uploaded = Upload(page, false);
                Next(wizard, page);
            });

            Assert.Equal(new[] { "ViewFilingInfo", "ManOrAuto", "VerifyContactInfo", "Submit" }, pages);
            Assert.Equal("The test upload passed.", tested);
            // The test uploaded nothing; the upload is kept under its WFID.
            string folder = Assert.Single(Uploads("BSO").Except(before)), wfid = Path.GetFileName(folder), w2 = File.ReadAllText(Path.Combine(output, "W2REPORT.txt"));
            Assert.Equal("Your file was uploaded. Its WFID is " + wfid + ".", uploaded);
            Assert.Equal(w2, File.ReadAllText(Path.Combine(folder, "W2REPORT.txt")));
            Assert.Equal(w2, Submitted("ReturnFile"));
            // A second run on the same filing shows the WFID and the status the site reports.
            Assert.Equal("WFID: " + wfid + "\n\nRECEIVED", Status(extract, W2));
        }

        [Fact]
        public void AW2UploadWithAWrongSsaPasswordShowsTheBsoFilersLoginError()
        {
            // Maps this assembly's build folder to the services' build folder and then to its
            // Data/keys.tsv.
            string keys = Path.Combine(Path.GetDirectoryName(typeof(StandAloneFilerTests).Assembly.Location)
                .Replace(Path.Combine("tests", "Syvetix.Tests"), Path.Combine("stubs", "SyvetixServices")), "Data", "keys.tsv");
            // From the source beside the build's copy, so a run stopped before finally leaves no wrong password behind.
            string data = File.ReadAllText(keys.Replace(Path.Combine("bin", "Debug", "net48", "Data"), "Data")), shown = null;
            // Replaces that key's SSA password with a wrong one in the build copy only.
            File.WriteAllText(keys, data.Replace("SERVICE_KEY_PLACEHOLDER\tssa-pass-3", "SERVICE_KEY_PLACEHOLDER\tnot-the-password"));
            try
            {
                Run(SyvetixCenterTests.Extract(), W2, Next, Next, Next, (wizard, page) => { shown = Upload(page, false); Next(wizard, page); });
            }
            finally
            {
                // Restored in finally, so later tests log in again with the right password.
                File.WriteAllText(keys, data);
            }
            // The login failure reaches the page as the BSO filer's message.
            Assert.StartsWith("Unable to locate the CFID value", shown);
            // A failed upload writes no history.
            Assert.False(File.Exists(Path.Combine(output, FilingInfo.HistoryFile)));
        }

        [Fact]
        public void A1099FiledAutomaticallyIsUploadedToFireUnderTheSyvetixTccAndItsStatusIsGoodOrBadForAFileFireRejects()
        {
            string extract = SyvetixCenterTests.Extract();
            // Runs a 1099 filing, saves the copy, lets change edit IRSTAX.txt, then uploads.
            // Returns the last word shown without its period, which is the FIRE file name.
            Func<bool, Action<string>, string> upload = (test, change) =>
            {
                string shown = null;
                Assert.Equal(new[] { "ViewFilingInfo", "Ten99SubmissionOptions", "Ten99SubmissionOptions", "Submit" }, Run(extract, Ten99, Next, Next,
                    SaveAs(Path.Combine(output, "copy.dat")), (wizard, page) => { change(Path.Combine(output, "IRSTAX.txt")); shown = Upload(page, test); Next(wizard, page); }));
                return shown.Substring(shown.LastIndexOf(' ') + 1).TrimEnd('.');
            };

            // 21A01: the 1099 TCC of the key YOUR_WEB_SERVICE_KEY in the web services stand-in's keys.tsv.
            string name = upload(true, file => { });
            // A test upload's name starts with TEST, followed by the TCC and four digits.
            Assert.Matches(@"^TEST\.21A01\.\d{4}$", name);
            Assert.Equal("FIRE file name: " + name + "\n\nGOOD", Status(extract, Ten99));

            // Filed again from the start, as an original, without the F record that ends a transmission.
            File.Delete(Path.Combine(output, FilingInfo.HistoryFile));
            // Removing every F record makes FIRE reject the file.
            name = upload(false, file => File.WriteAllLines(file, File.ReadAllLines(file).Where(r => !r.StartsWith("F"))));
            // A real upload's name starts with ORIG instead.
            Assert.Matches(@"^ORIG\.21A01\.\d{4}$", name);
            Assert.Equal("FIRE file name: " + name + "\n\nBAD", Status(extract, Ten99));
        }
    }
}
