/*
 * Drives the JALRARA installer and filing wizard by pressing their pages from timer ticks while
 * the real modal windows run. Drive starts a timer, runs the start action (which blocks until the
 * wizard closes), and on each tick finds the newest open form holding a WizardControl, records its
 * page type name and runs the matching step; any failure closes every open form and is rethrown
 * once start returns. KeepingRegistry snapshots six registry values and restores them afterwards.
 * Wizard adds a temporary XDG_DATA_HOME, holds SyvetixCenterTests.extracting while the local W-2
 * files in Bin are deleted and used, points ESP at the database fixture, and afterwards removes
 * what the run wrote in Bin.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Win32;
using Syvetix.GPWizardCommon;
using Syvetix.SyvetixCenter;
using Syvetix.SyvetixCenter.JALRARA;
using Syvetix.Utils;
using Syvetix.WizardControl;
using Syvetix.WizardControl.WizardFactories;
using Xunit;

namespace Syvetix.Tests
{
    /// <summary>
    /// The JALRARA installer and filing wizard, their pages pressed through WizardControl.Press while the
    /// start's own window is up. They share the program folder's local W-2 files and the registry with
    /// SyvetixCenterTests, and the web services with the stand-alone filer the wizard hands its XML to.
    /// </summary>
    [Collection(Collection)]
    public class CenterJALRARAWizardTests : IClassFixture<SqlServerStandIn>
    {
        /// <summary>
        /// Sharing the services' collection name puts these tests in one xUnit collection with the
        /// others that use those services, so they never run in parallel with them.
        /// </summary>
        public const string Collection = SyvetixServicesStandIn.Collection;
        const string ComponentKey = @"SOFTWARE\Syvetix\SyvetixCenter\Components\JALRARA", GSCKey = @"SOFTWARE\Syvetix\Mag.NET\RegKeys\GSC";
        static readonly string Bin = Path.GetDirectoryName(typeof(CenterJALRARAWizardTests).Assembly.Location);
        /// <summary>
        /// Deleted before and after each wizard run, so every run starts with no local W-2 mappings
        /// or locality IDs.
        /// </summary>
        static readonly string[] LocalFiles = { "LocalMappingFile.dat", "LocalityIds.dat" };
        static readonly string Data = Path.Combine(Bin, "Data", "JALRARA");
        readonly SqlServerStandIn sql;

        public CenterJALRARAWizardTests(SqlServerStandIn sql)
        {
            this.sql = sql;
        }

        /// <summary>
        /// Pre-order, depth-first: each child comes before its own descendants, so Find returns the
        /// outermost match.
        /// </summary>
        internal static IEnumerable<Control> All(Control parent)
        {
            foreach (Control c in parent.Controls)
                foreach (Control d in new[] { c }.Concat(All(c)))
                    yield return d;
        }

        /// <summary>
        /// A null name matches any control of type T; First throws when nothing matches, which
        /// fails the step.
        /// </summary>
        internal static T Find<T>(Control parent, string name = null) where T : Control
        {
            return All(parent).OfType<T>().First(c => name == null || c.Name == name);
        }

        /// <summary>
        /// Runs start, which shows a wizard, and takes one step a timer tick on the page shown by the
        /// last wizard opened; returns the names of the pages the steps were taken on.
        /// </summary>
        internal static List<string> Drive(Action start, params Action<WizardControl.WizardControl, WizardPage>[] steps)
        {
            var seen = new List<string>();
            Exception error = null;
            int ticks = 0;
            // Every timer is kept so all can be disposed once start returns, including ones still
            // pending.
            var timers = new List<Timer>();
            EventHandler tick = null;
            // Mono fires no timer again while its Tick runs, and a step may open a modal window: each step gets a new one.
            Action next = () => { timers.Add(new Timer { Interval = 100 }); timers.Last().Tick += tick; timers.Last().Start(); };
            tick = (sender, e) =>
            {
                // The newest form with a wizard is taken, so a second wizard opened over the first
                // is the one pressed; ticks before any wizard is up do nothing and are not
                // counted.
                Form form = Application.OpenForms.Cast<Form>().LastOrDefault(f => All(f).OfType<WizardControl.WizardControl>().Any());
                if (form == null)
                    return;
                try
                {
                    // A tick after every step has run means the last step did not close the
                    // wizard; ticks counts only ticks that found a wizard, capping a run at 100.
                    if (seen.Count == steps.Length || ++ticks > 100)
                        throw new Exception("The wizard is still open on its last page.");
                    var wizard = Find<WizardControl.WizardControl>(form);
                    WizardPage page = Find<WizardPage>(wizard);
                    // The name is added first because the step to run is picked by seen.Count - 1.
                    seen.Add(page.GetType().Name);
                    ((Timer)sender).Stop();
                    // The replacement timer starts before the step, so it still fires inside any
                    // modal loop the step opens, such as the filer's window after Finish.
                    next();
                    steps[seen.Count - 1](wizard, page);
                }
                catch (Exception ex)
                {
                    // Only the first failure is kept; closing the forms newest first ends each
                    // nested modal loop so start can return.
                    error = error ?? ex;
                    foreach (Form open in Application.OpenForms.Cast<Form>().Reverse().ToList())
                        open.Close();
                }
            };
            // The first timer must exist before start, because start does not return until the
            // wizard has closed.
            next();
            start();
            timers.ForEach(t => t.Dispose());
            if (error != null)
                throw new Exception("A wizard step failed.", error);
            return seen;
        }

        /// <summary>
        /// The page's grid is bound to a DataTable, so rows added or edited here show in the grid
        /// and reach the page.
        /// </summary>
        static DataTable Grid(WizardPage page)
        {
            return (DataTable)Find<DataGridView>(page).DataSource;
        }

        /// <summary>
        /// Runs body and puts the registry values that the installer, the wizard and the core read back as they were.
        /// </summary>
        internal static void KeepingRegistry(Action body)
        {
            // Six key and value-name pairs: RegKey under GSCKey, then five values under
            // ComponentKey.
            string[][] values = new[] { new[] { GSCKey, "RegKey" } }.Concat(new[] { "CompanyName", "ZipCode", "SourceData", "JALRARAWorksites", "OracleWorksites" }
                .Select(v => new[] { ComponentKey, v })).ToArray();
            // A missing key and a missing value both save as null, and null is restored by
            // deleting the value.
            var saved = values.Select(v => { using (var key = Registry.LocalMachine.OpenSubKey(v[0])) return key == null ? null : key.GetValue(v[1]); }).ToArray();
            try
            {
                body();
            }
            finally
            {
                // CreateSubKey recreates a key that body may have removed, so every saved value
                // can be put back.
                for (int i = 0; i < values.Length; i++)
                    using (RegistryKey key = Registry.LocalMachine.CreateSubKey(values[i][0]))
                        if (saved[i] == null)
                            key.DeleteValue(values[i][1], false);
                        else
                            key.SetValue(values[i][1], saved[i]);
            }
        }

        /// <summary>
        /// Null when either the key or the value is absent, which the tests use to check that
        /// nothing was stored.
        /// </summary>
        static object Value(string keyName, string value)
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(keyName))
                return key == null ? null : key.GetValue(value);
        }

        /// <summary>
        /// Mono's installutil on Syvetix.dll, in this process; returns what it printed. It takes a path
        /// that starts with a slash for an option, so it runs in the program's folder.
        /// </summary>
        static string InstallUtil(params Action<WizardControl.WizardControl, WizardPage>[] steps)
        {
            // installutil.exe is looked for in the folder of the runtime's core library.
            string installutil = Path.Combine(Path.GetDirectoryName(typeof(object).Assembly.Location), "installutil.exe");
            TextWriter stdout = Console.Out, stderr = Console.Error;
            string folder = Environment.CurrentDirectory;
            var output = new StringWriter();
            // Both streams go to one writer, so the messages the tests search for are caught
            // whichever stream carries them.
            Console.SetOut(output);
            Console.SetError(output);
            Environment.CurrentDirectory = Bin;
            try
            {
                // ExecuteAssembly runs installutil in this process, so its installer's wizard
                // joins Application.OpenForms and Drive can press it.
                Drive(() => AppDomain.CurrentDomain.ExecuteAssembly(installutil, new[] { "Syvetix.dll" }), steps);
            }
            finally
            {
                // Restored in finally so a failing step leaves the folder and console as they were
                // for later tests.
                Environment.CurrentDirectory = folder;
                Console.SetOut(stdout);
                Console.SetError(stderr);
            }
            return output.ToString();
        }

        [Fact]
        public void InstallUtilStoresTheRegistrationAfterTheAgreementAndRollsBackOnCancel()
        {
            KeepingRegistry(delegate
            {
                // Without a stored company name, the installer asks for registration, which the
                // third step answers.
                using (RegistryKey key = Registry.LocalMachine.CreateSubKey(ComponentKey))
                    key.DeleteValue("CompanyName", false);
                var pages = new List<string>();
                string installed = InstallUtil(
                    (wizard, page) => { pages.Add(page.Name); wizard.Press(WizardButton.Next); },
                    (wizard, page) => { pages.Add(page.Name); Find<CheckBox>(page).Checked = true; wizard.Press(WizardButton.Next); },
                    (wizard, page) =>
                    {
                        pages.Add(page.Name);
                        Find<TextBox>(page, "tbCompanyName").Text = "Installed Co";
                        Find<TextBox>(page, "reg1").Text = "KEY-123";
                        wizard.Press(WizardButton.Next);
                    });
                // Page names, not types: the first Next, with the agreement box unchecked, left
                // the wizard on EULA, so EULA is seen twice.
                Assert.Equal(new[] { "EULA", "EULA", "RegKey" }, pages);
                Assert.Contains("OnCommitted", installed);
                Assert.DoesNotContain("Rollback", installed);
                Assert.Equal("Installed Co", Value(ComponentKey, "CompanyName"));
                // ZipCode is stored as "0" though no step entered one.
                Assert.Equal("0", Value(ComponentKey, "ZipCode"));
                Assert.Equal("KEY-123", Value(GSCKey, "RegKey"));

                // Removed again so that, after the cancelled run, its absence shows the rollback
                // left nothing behind.
                using (RegistryKey key = Registry.LocalMachine.CreateSubKey(ComponentKey))
                    key.DeleteValue("CompanyName", false);
                string cancelled = InstallUtil((wizard, page) => wizard.Press(WizardButton.Cancel));
                // Mono's installutil tells of any failed Install so, and rolls back.
                Assert.Contains("Can not create installer of type Syvetix.SyvetixCenter.JALRARA.JALRARACustomInstaller", cancelled);
                Assert.Contains("OnAfterRollback", cancelled);
                Assert.Null(Value(ComponentKey, "CompanyName"));
            });
        }

        /// <summary>
        /// Shows the wizard for a new return of Wizard Test/Co ending 2025-12-31, as the start does with the arguments
        /// "wizard JALRARA " + filing, with no answers of an earlier run and no local W-2 files, and takes the steps on its
        /// pages; check runs on the pages seen while the registry and the files the run wrote in Bin are still there.
        /// </summary>
        void Wizard(string filing, Action<List<string>> check, params Action<WizardControl.WizardControl, WizardPage>[] steps)
        {
            // A unique folder per run keeps saved wizard states from an earlier run out of this
            // one.
            string home = Path.Combine(Path.GetTempPath(), "wizard-" + Guid.NewGuid().ToString("N"));
            // Saved wizard states go to XDG_DATA_HOME/Syvetix under Mono.
            string xdg = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", home);
            // The local lookups in Bin are SyvetixCenterTests.Extract's too, which snapshot fixtures run meanwhile.
            System.Threading.Monitor.Enter(SyvetixCenterTests.extracting);
            foreach (string f in LocalFiles)
                File.Delete(Path.Combine(Bin, f));
            // The wizard's ESP connection string points at the database fixture.
            SyvetixServicesStandIn.WriteAppSettings(new Dictionary<string, string> { { "ESPConnectionString", sql.ConnectionString("ESP") } });
            try
            {
                KeepingRegistry(delegate
                {
                    using (RegistryKey key = Registry.LocalMachine.CreateSubKey(ComponentKey))
                        key.SetValue("CompanyName", "Wizard Test/Co");
                    // Starts at 1 so a Main that never returns a value fails the exit assertion.
                    int exit = 1;
                    // For example "3 Filing US 1099 2025-01-01" gives the arguments wizard,
                    // JALRARA, 3, Filing, US, 1099, 2025-01-01 and 2025-12-31.
                    List<string> pages = Drive(() => exit = Program.Main(("wizard JALRARA " + filing + " 2025-12-31").Split(' ')), steps);
                    Assert.Equal(0, exit);
                    check(pages);
                });
            }
            finally
            {
                // Restored even when a step or check failed.
                Environment.SetEnvironmentVariable("XDG_DATA_HOME", xdg);
                foreach (string f in LocalFiles.Concat(new[] { "JALRARA.xml", "out.xml" }))
                    File.Delete(Path.Combine(Bin, f));
                // Released only after the Bin files are deleted, so the lock's other holders never
                // see this run's lookups.
                System.Threading.Monitor.Exit(SyvetixCenterTests.extracting);
                foreach (string folder in new[] { home, Path.Combine(Bin, "GSDATA") })
                    if (Directory.Exists(folder))
                        Directory.Delete(folder, true);
            }
        }

        /// <summary>
        /// The data-files page given the JALRARA test data's folder, the worksite files and the 1099 file.
        /// </summary>
        static Action<WizardControl.WizardControl, WizardPage> DataFiles(string jalraraWorksites, string oracleWorksites, string ten99 = "")
        {
            return (wizard, page) =>
            {
                // The data folder is always the JALRARA test data; the worksite and 1099 fields
                // vary by test.
                Find<TextBox>(page, "txtFolder").Text = Data;
                Find<TextBox>(page, "txtJALRARAWorksites").Text = jalraraWorksites;
                Find<TextBox>(page, "txtOracleWorksites").Text = oracleWorksites;
                Find<TextBox>(page, "txt1099").Text = ten99;
                wizard.Press(WizardButton.Next);
            };
        }

        /// <summary>
        /// A step for pages that need no input.
        /// </summary>
        static void Next(WizardControl.WizardControl wizard, WizardPage page)
        {
            wizard.Press(WizardButton.Next);
        }

        [Fact]
        public void WizardMapsTwoLocalCodesWritesTheirRowsInTheFinalXmlAndHandsItToTheFiler()
        {
            // Set by the steps and read in check, which runs only after Drive has returned.
            string company = null, message = null, output = SyvetixCenterTests.NewFolder();
            StandAloneFiler.FilingInfo filing = null;
            Wizard("101 Filing US-NJ LocalW2 2025-01-01", pages =>
            {
                Assert.Equal(new[] { "JALRARADataFiles", "MultipleCompanies", "LocalW2Mapper", "LocalW2Id", "ViewFilingInfo" }, pages);
                // The slash in the company name becomes an underscore in the folder, and the
                // folder carries the year end 2025-12-31, not the filing's own date.
                Assert.Equal(Path.Combine(Bin, "GSDATA", "Wizard Test_Co", "US-NJ LocalW2 2025-12-31"), filing.OutputDirectory);
                Assert.Equal(Path.Combine(Bin, "out.xml"), filing.InputXML);
                // The first row's fourth column of the filer's message list.
                Assert.Equal("The filing catalogue has no filing with AtlasID 101.", message);
                Assert.Equal("Wizard Test/Co", company);
                Assert.Equal(Data, Value(ComponentKey, "SourceData"));
                // Worksite fields left empty are kept empty, and the core's upload runs on them.
                Assert.Equal("", Value(ComponentKey, "JALRARAWorksites"));
                Assert.Equal("", Value(ComponentKey, "OracleWorksites"));
                string errors;
                // The core's upload must succeed even with the worksite values stored as empty
                // strings.
                Assert.Equal(0, SyvetixCenterTests.Run(out errors, "upload", "JALRARA", "2025", output));
                // L2 was entered with no municipality code, so its line ends in a tab.
                Assert.Equal(new[] { "L1\tNEWARK\tNJ\t0714", "L2\tNYC\tNY\t" }, File.ReadAllLines(Path.Combine(Bin, "LocalMappingFile.dat")));
                Assert.Equal(new[] { "NJ\tNEWARK\tNWK-1", "NY\tNYC\tNYC-2" }, File.ReadAllLines(Path.Combine(Bin, "LocalityIds.dat")));
                var ds = new DataSet();
                ds.ReadXml(Path.Combine(Bin, "JALRARA.xml"));
                // The company picked on the MultipleCompanies page is the one marked as submitter.
                Assert.Equal("1", ds.Tables["CompanyInfo"].Select("CompanyID = '222222222'")[0]["IsSubmitter"]);
                const string ann = "CompanyID = '111111111' AND EmployeeID = '123456789'";
                Assert.Equal("0714", ds.Tables["EmployeeLocalW2Info"].Select(ann + " AND State = 'NJ' AND LocalCode = 'NEWARK'")[0]["MunicipalityCode"]);
                Assert.Equal("200", ds.Tables["EmployeeLocalW2Info"].Select(ann + " AND State = 'NY' AND LocalCode = 'NYC'")[0]["AnnualLocalWages"]);
                Assert.Equal("NYC-2", ds.Tables["CompanyLocalW2Info"].Select("CompanyID = '111111111' AND State = 'NY' AND LocalCode = 'NYC'")[0]["LocalW2ID"]);
            },
                (wizard, page) =>
                {
                    // Read on the first page, before any step has changed the wizard state.
                    company = ((TKOEFileWizardState)page.State).CompanyName;
                    DataFiles("", "")(wizard, page);
                },
                (wizard, page) =>
                {
                    ComboBox companies = Find<ComboBox>(page);
                    // Chosen by EIN among the companies the data folder lists.
                    companies.SelectedItem = companies.Items.Cast<JALRARACompanyInfo>().First(c => c.EIN == "222222222");
                    wizard.Press(WizardButton.Next);
                },
                (wizard, page) =>
                {
                    // Rows added to the bound table appear on the mapper page as if entered.
                    Grid(page).Rows.Add("L1", "NEWARK", "NJ", "0714");
                    Grid(page).Rows.Add("L2", "NYC", "NY", "");
                    wizard.Press(WizardButton.Next);
                },
                (wizard, page) =>
                {
                    // Each state has exactly one row here, so index 0 is that state's locality.
                    Grid(page).Select("StateID = 'NJ'")[0]["LocalID"] = "NWK-1";
                    Grid(page).Select("StateID = 'NY'")[0]["LocalID"] = "NYC-2";
                    wizard.Press(WizardButton.Finish);
                },
                (wizard, page) =>
                {
                    // The page after Finish belongs to the stand-alone filer, whose state holds
                    // the filing it was handed.
                    filing = ((StandAloneFiler.SubmitterWizardState)page.State).FilingInfo;
                    message = Find<ListView>(page, "messages").Items[0].SubItems[3].Text;
                    // Cancel closes the filer's wizard, which ends Main and lets Drive return.
                    wizard.Press(WizardButton.Cancel);
                });
        }

        /// <summary>
        /// The upload after a wizard Suta return: the return's history files (.log, .dat, .xml), the exports (.txt, .orc)
        /// of the data folder and the two worksite files the data-files page kept, each compressed under its upload name.
        /// </summary>
        [Fact]
        public void UploadAfterAWizardSutaReturnSendsItsHistoryTheExportsAndTheWorksiteFilesCompressed()
        {
            // A fresh folder, so the upload's oracle.tab can only have come from this file.
            string oracle = Path.Combine(SyvetixCenterTests.NewFolder(), "oracle.tab"), output = SyvetixCenterTests.NewFolder();
            // A header line of column names, then one worksite row.
            File.WriteAllText(oracle, "WorksiteID\twCity\nO1\tAkron\n");
            Wizard("4 Filing US-NJ Suta 2025-10-01", pages =>
            {
                Assert.Equal(new[] { "JALRARADataFiles", "MultipleCompanies", "ViewFilingInfo" }, pages);
                var ds = new DataSet();
                ds.ReadXml(Path.Combine(Bin, "out.xml"));
                Assert.Equal("Newark", ds.Tables["CompanyWorksiteInfo"].Select("CompanyID = '111111111' AND WorksiteID = 'W1 JALRARA'")[0]["wCity"]);
                // The employee's Suta worksite uses the same ID as the company worksite row, with
                // " JALRARA" after W1.
                Assert.Equal("W1 JALRARA", ds.Tables["EmployeeSutaInfo"].Select("CompanyID = '111111111' AND EmployeeID = '123456789'")[0]["SutaWorksiteID"]);
                string errors;
                Assert.Equal(0, SyvetixCenterTests.Run(out errors, "upload", "JALRARA", "2025", output));
            }, DataFiles(Path.Combine(Data, "worksites.txt"), oracle), Next, (wizard, page) => wizard.Press(WizardButton.Cancel));

            // History names carry the year end, 2025-12-31, not the filing's 2025-10-01.
            const string history = "US-NJ Suta 2025-12-31.";
            // Expected names are listed in ordinal order to match the sorted listing of the output
            // folder.
            Assert.Equal(new[] { "1099", "941", "alpha", "beta", "special", "worksites" }.Select(n => "Data." + n + ".txt")
                .Concat(new[] { history + "AtlasEFiling.xml", history + "BuildResult.xml", "oracle.tab", "worksites.txt" }),
                Directory.GetFiles(output).Select(Path.GetFileName).OrderBy(n => n, StringComparer.Ordinal));
            // Uploads are compressed; unzipping oracle.tab must give back the original bytes.
            Assert.Equal(File.ReadAllBytes(oracle), ZipUtils.UnzipFile(File.ReadAllBytes(Path.Combine(output, "oracle.tab"))));
        }

        [Fact]
        public void Wizard1099ReturnTakesTheVendorsOfThe1099FileIntoTheEFile()
        {
            Wizard("3 Filing US 1099 2025-01-01", pages =>
            {
                Assert.Equal(new[] { "JALRARADataFiles", "MultipleCompanies", "ViewFilingInfo" }, pages);
                // Payee lines are the ones starting with B; both vendors of 1099.txt must appear,
                // in file order.
                string[] payees = File.ReadAllLines(Path.Combine(Bin, "GSDATA", "Wizard Test_Co", "US 1099 2025-12-31", "IRSTAX.txt"))
                    .Where(line => line.StartsWith("B")).ToArray();
                Assert.Equal(2, payees.Length);
                Assert.Contains("RENT CORP", payees[0].ToUpper());
                Assert.Contains("CONSULT LLC", payees[1].ToUpper());
            }, DataFiles("", "", Path.Combine(Data, "1099.txt")), Next, (wizard, page) => wizard.Press(WizardButton.Cancel));
        }

        [Fact]
        public void LocalW2PagesRewriteOldMarionRowsDropMarionPairsAndKeepCodesUnique()
        {
            // Held because this test writes the same Bin lookups that the lock guards.
            System.Threading.Monitor.Enter(SyvetixCenterTests.extracting);
            File.WriteAllLines(Path.Combine(Bin, "LocalMappingFile.dat"), new[] { "M1\tMarion County\tIN\t12", "L1\tNEWARK\tNJ\t0714" });
            File.WriteAllLines(Path.Combine(Bin, "LocalityIds.dat"), new[] { "IN\tMarion\tMC-1", "NJ\tNEWARK\tNWK-77" });
            try
            {
                // Builds the two local W-2 pages directly, without Program.Main, on a state
                // holding two localities.
                var state = new TKOEFileWizardState();
                state.di.Localities.AddRange(new[] { new JALRARALocalW2Info("M1", ""), new JALRARALocalW2Info("L1", "") });
                var factory = new DefaultWizardFactory(state);
                factory.AddRange(new WizardPage[] { new LocalW2Mapper(), new LocalW2Id() });
                var control = new WizardControl.WizardControl { Dock = DockStyle.Fill };
                control.Init(factory);
                string[] mapped = null, ids = null;
                bool repeatAccepted = true;
                using (var form = new Form())
                {
                    form.Controls.Add(control);
                    // Quitting the wizard closes the host form, so ShowDialog and then Drive
                    // return.
                    control.OnWizardQuit += delegate { form.Close(); };
                    Drive(() => form.ShowDialog(),
                        (wizard, page) =>
                        {
                            mapped = Grid(page).Rows.Cast<DataRow>().Select(r => string.Join(" ", r.ItemArray)).ToArray();
                            DataGridView grid = Find<DataGridView>(page);
                            // Tries to enter M1 again in the second row; EndEdit returning false
                            // shows the repeat was refused, and CancelEdit drops it.
                            grid.CurrentCell = grid.Rows[1].Cells[0];
                            grid.BeginEdit(true);
                            grid.EditingControl.Text = "M1";
                            repeatAccepted = grid.EndEdit();
                            grid.CancelEdit();
                            wizard.Press(WizardButton.Next);
                        },
                        (wizard, page) =>
                        {
                            ids = Grid(page).Rows.Cast<DataRow>().Select(r => string.Join(" ", r.ItemArray)).ToArray();
                            wizard.Press(WizardButton.Next);
                        });
                }
                // The old Marion County row came back as INDCON with code 49; the last entry is
                // the grid's blank row with four empty cells.
                Assert.Equal(new[] { "M1 INDCON IN 49", "L1 NEWARK NJ 0714", "   " }, mapped);
                Assert.False(repeatAccepted);
                Assert.Equal(new[] { "M1\tINDCON\tIN\t49", "L1\tNEWARK\tNJ\t0714" }, File.ReadAllLines(Path.Combine(Bin, "LocalMappingFile.dat")));
                // The Marion pair and its ID MC-1 are gone; IN INDCON has an empty ID while NWK-77
                // is kept for Newark.
                Assert.Equal(new[] { "NJ NEWARK NWK-77", "IN INDCON ", "  " }, ids);
                Assert.Equal(new[] { "NJ\tNEWARK\tNWK-77", "IN\tINDCON\t" }, File.ReadAllLines(Path.Combine(Bin, "LocalityIds.dat")));
            }
            finally
            {
                foreach (string f in LocalFiles)
                    File.Delete(Path.Combine(Bin, f));
                System.Threading.Monitor.Exit(SyvetixCenterTests.extracting);
            }
        }

        [Fact]
        public void UploadOfACompanyWithNoDataFolderNorWorksiteFilesSendsNothing()
        {
            KeepingRegistry(delegate
            {
                using (RegistryKey key = Registry.LocalMachine.CreateSubKey(ComponentKey))
                {
                    // A new company name each run, so nothing stored by other tests is under this
                    // company.
                    key.SetValue("CompanyName", "Upload Co " + Guid.NewGuid().ToString("N"));
                    foreach (string value in new[] { "SourceData", "JALRARAWorksites", "OracleWorksites" })
                        key.DeleteValue(value, false);
                }
                string errors, output = SyvetixCenterTests.NewFolder();
                Assert.Equal(0, SyvetixCenterTests.Run(out errors, "upload", "JALRARA", "2025", output));
                Assert.Empty(Directory.GetFiles(output));
            });
        }
    }
}
