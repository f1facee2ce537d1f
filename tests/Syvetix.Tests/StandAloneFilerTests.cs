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
    /// snapshots in that SQL stand-in; its pages pressed through WizardControl.Press.
    /// </summary>
    [Collection(SyvetixServicesStandIn.Collection)]
    public class StandAloneFilerTests : IClassFixture<GreatPlainsData>, IDisposable
    {
        readonly GreatPlainsData gp;
        readonly SyvetixServicesStandIn services;
        readonly string output = Path.Combine(Path.GetTempPath(), "filer-" + Guid.NewGuid().ToString("N"));

        public StandAloneFilerTests(GreatPlainsData gp, SyvetixServicesStandIn services)
        {
            this.gp = gp;
            this.services = services;
            SyvetixServicesStandIn.WriteAppSettings(new Dictionary<string, string> { { "ESPConnectionString", gp.Sql.ConnectionString("ESP") } });
        }

        public void Dispose()
        {
            if (Directory.Exists(output))
                Directory.Delete(output, true);
        }

        List<string> Run(string source, string filing, params Action<WizardControl.WizardControl, WizardPage>[] steps)
        {
            int exit = -1;
            List<string> pages = Drive(() => exit = StandAloneFiler.Program.Main(new[] { source }.Concat(filing.Split(' ')).Concat(new[] { output }).ToArray()), steps);
            Assert.Equal(0, exit);
            return pages;
        }

        static string[] Rows(WizardPage page, string list)
        {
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
            Assert.Contains(totals, t => t.StartsWith("111111111 Total 941 Wages") && t.EndsWith("1,800.00"));
            Assert.StartsWith("Your return was sent", sent);
            XElement submission = Directory.GetFiles(Path.Combine(services.StoreFolder, "Submissions")).Select(XElement.Load)
                .Last(s => (string)s.Attribute("company") == "Alpha Co");
            Func<string, string> unzipped = name => System.Text.Encoding.UTF8.GetString(ZipUtils.UnzipFile(Convert.FromBase64String(submission.Elements().Single(e => e.Name.LocalName == name).Value)));
            Assert.Equal(File.ReadAllText(Path.Combine(output, "Totals.html")), unzipped("ReturnFile"));
            XElement state = XElement.Parse(unzipped("GSFFile"));
            Assert.Equal(new[] { "941", "ALPH", "5559876543" }, new[] { "CrmTaxType", "BNC" }.Select(n => (string)state.Element(n)).Concat(new[] { (string)state.Descendants("Phone").Single() }));
            Assert.True(File.Exists(Path.Combine(output, FilingInfo.HistoryFile)));
        }

        [Fact]
        public void AnOhioSutaReturnOfAGreatPlainsCompanyLeavesItsEFileAndTotalsInTheOutputFolder()
        {
            string option = null;
            List<string> pages = Run(gp.Sql.Server + ";TWO;sa;stand-in", "6 Filing US-OH Unemployment 2022-10-01 2022-12-31",
                (wizard, page) => { option = Find<ComboBox>(page, "options").Text; wizard.Press(WizardButton.Next); });

            // No submitter files Ohio's SUTA: the filing ends on its first page.
            Assert.Equal(new[] { "ViewFilingInfo" }, pages);
            Assert.Equal("OH quarterly wage report (ICESA)", option);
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
            List<string> pages = Run(SyvetixCenterTests.Extract(), "3 Filing US 1099 2026-01-01 2026-12-31",
                (wizard, page) => { Find<ComboBox>(page, "options").SelectedIndex = 1; wizard.Press(WizardButton.Next); },
                (wizard, page) =>
                {
                    Assert.True(Find<RadioButton>(page, "rbManualSubmit").Checked);
                    Find<TextBox>(page, "txtTCC").Text = "AB12";
                    wizard.Press(WizardButton.Next);
                    refused = Find<Label>(page, "lblTCCError").Visible;
                    Find<TextBox>(page, "txtTCC").Text = "ab12c";
                    wizard.Press(WizardButton.Next);
                },
                // The save dialog, up while the page is left.
                (wizard, page) =>
                {
                    Form dialog = Application.OpenForms.Cast<Form>().Last();
                    All(dialog).OfType<ComboBox>().First(c => c.Text == "1099MISC 2026 EFile").Text = copy;
                    All(dialog).OfType<Button>().First(b => b.Text == "Save").PerformClick();
                },
                (wizard, page) => wizard.Press(WizardButton.Next));

            Assert.Equal(new[] { "ViewFilingInfo", "Ten99SubmissionOptions", "Ten99SubmissionOptions", "Instructions" }, pages);
            Assert.True(refused);
            string efile = Path.Combine(output, "IRSTAX.txt");
            Assert.Equal("AB12C", File.ReadAllLines(efile)[0].Substring(15, 5));
            Assert.Equal(File.ReadAllBytes(efile), File.ReadAllBytes(copy));
        }
    }
}
