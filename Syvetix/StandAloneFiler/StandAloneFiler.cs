/*
 * Sets up and runs a modal filing wizard for one return. Run reads the MagDataSet, picks the
 * submitter company, and either reloads a FilingInfo saved after an earlier successful submission
 * or makes a new one through Build, which also works out the catalogue's e-file options. Run then
 * stores a fill delegate that copies the same values into a SubmitterWizardState. The private
 * Factory calls it once for its own first state and again for the chosen submitter's state, so
 * both stages share one FilingInfo. A successful submission writes that FilingInfo back to the
 * history file.
 */
using System;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using System.Xml.Serialization;
using Syvetix.EFP;
using Syvetix.EFP.EFPCommon;
using Syvetix.GSUtils;
using Syvetix.Registration;
using Syvetix.Submitter;
using Syvetix.WizardControl;
using Syvetix.WizardControl.WizardFactories;
using CatalogueFiling = Syvetix.EFP.EFPCommon.EFPWebServiceSpace.FilingInfo;

namespace Syvetix.StandAloneFiler
{
    /// <summary>
    /// The stand-alone filer, which files a return from a MagDataSet XML; the JALRARA filing wizard hands it its final XML.
    /// Run loads the XML into a snapshot (XmlToSqlSnapshot, in the database of appSetting ESPConnectionString, which gets
    /// the ESP schema when it has none), has the IEFPBuilder that claims the filing build it into the output folder, and
    /// shows it in a WizardControl: "ViewFilingInfo", then the pages of the ISubmitter that supports the chosen e-file
    /// option. An output folder that holds a submitted filing (FilingInfo.HistoryFile) is shown from that history instead.
    /// </summary>
    public class StandAloneFiler
    {
        /// <summary>
        /// Run must set this before the Factory is created, since the Factory calls it in its
        /// constructor.
        /// </summary>
        private Action<SubmitterWizardState> fill;

        /// <summary>
        /// Files the return of the filing catalogue's AtlasID for the reporting period; modal. inputXml is the XML's file,
        /// if it has one; the registration defaults to the data's submitter company.
        /// </summary>
        public void Run(byte[] xml, string inputXml, int atlasID, string submissionType, string jurisdiction, string type, DateTime begin,
            DateTime end, string outputDirectory, RegistrationInfo registration = null)
        {
            var data = new MagDataSet();
            data.ReadXml(new MemoryStream(xml));
            // Rows flagged IsSubmitter = '1' come first, then every row as a fallback. So the
            // first company is used when none is flagged, and submitter is null only when the
            // table is empty.
            DataRow submitter = data.CompanyInfoTable.Select("IsSubmitter = '1'").Concat(data.CompanyInfoTable.Select()).FirstOrDefault();
            // CreateDirectory makes the output folder if needed and returns it either way, so the
            // history path is absolute and its folder exists.
            string history = Path.Combine(Directory.CreateDirectory(outputDirectory).FullName, FilingInfo.HistoryFile);
            FilingInfo info;
            if (File.Exists(history))
                using (Stream s = File.OpenRead(history))
                    info = (FilingInfo)new XmlSerializer(typeof(FilingInfo)).Deserialize(s);
            else
                info = Build(xml, atlasID, submissionType, jurisdiction, type, begin, end, outputDirectory);
            info.FromHistory = File.Exists(history);
            info.InputXML = inputXml;
            // Only a new build takes the submitter's contact; a FilingInfo from history keeps the
            // contact it was saved with.
            if (!info.FromHistory && submitter != null)
                info.ContactInfo = new ContactInfo { Name = submitter["ContactName"].ToString(), Phone = submitter["ContactPhone"].ToString(),
                    PhoneExt = submitter["ContactPhoneExt"].ToString(), Email = submitter["ContactEmail"].ToString() };
            // Recounted from the XML passed in on every run, even for a filing shown from history.
            info.TotalEmployees = data.EmployeeInfoTable.Rows.Count;
            registration = registration ?? new RegistrationInfo { CompanyName = submitter == null ? null : submitter["CompanyName"].ToString() };
            fill = state =>
            {
                state.FilingInfo = info;
                state.RegistrationInfo = registration;
                state.AtlasID = atlasID;
                state.SubmissionType = submissionType;
                state.Jurisdiction = jurisdiction;
                state.Type = type;
                state.ReportingPeriodBeginDate = begin;
                state.ReportingPeriodEndDate = end;
                state.HasSpec = info.OutputFileName != null;
                state.FromStandAloneFiler = true;
                // A handler is added to each state fill is given. On success it overwrites the
                // history file with info, so a later Run on the same folder shows this filing from
                // history. A failed submission writes nothing.
                state.SubmissionCompleteEvent += success =>
                {
                    if (success)
                        using (Stream s = File.Create(history))
                            new XmlSerializer(typeof(FilingInfo)).Serialize(s, info);
                };
            };
            using (var form = new Form { Text = "Syvetix Stand-Alone Filer", ClientSize = new Size(640, 480) })
            {
                var wizard = new WizardControl.WizardControl { Dock = DockStyle.Fill };
                wizard.LookLikeLongHornAbout();
                wizard.Init(new Factory(this));
                wizard.OnWizardQuit += delegate { form.Close(); };
                form.Controls.Add(wizard);
                form.ShowDialog();
            }
        }

        private static FilingInfo Build(byte[] xml, int atlasID, string submissionType, string jurisdiction, string type, DateTime begin, DateTime end,
            string outputDirectory)
        {
            // An AtlasID missing from the catalogue gives an empty FilingInfo: FriendlyName and
            // the Crm values are null and, with Type null, no e-file option is offered.
            CatalogueFiling filing = EFPWebService.Client.GetAllFilingInfos().FirstOrDefault(f => f.AtlasID == atlasID) ?? new CatalogueFiling();
            // The submission type is parsed ignoring case; a name matching no SubmissionType
            // member makes Enum.Parse throw.
            var eFiling = new AtlasEFiling { AtlasID = atlasID, SubmissionType = (SubmissionType)Enum.Parse(typeof(SubmissionType), submissionType, true),
                Jurisdiction = jurisdiction, Type = type, FriendlyDisplayName = filing.FriendlyName, ReportingPeriodBeginDate = begin,
                ReportingPeriodEndDate = end, CrmMagMediaType = filing.CrmMagMediaType, CrmSubType = filing.CrmSubType };
            string connectionString = ConfigurationManager.AppSettings["ESPConnectionString"];
            // The schema has to exist before the snapshot is loaded into it.
            CreateSnapshotSchema(connectionString);
            int snapshotID = XmlToSqlSnapshot.LoadXmlToSqlSnapshot(xml, connectionString, atlasID, jurisdiction, type, filing.FriendlyName, submissionType);
            IEFPBuilder builder = EFPCore.Create<IEFPBuilder>().FirstOrDefault(b => b.ClaimResponsibility(eFiling));
            if (builder == null)
                throw new Exception("No builder builds the filing with AtlasID " + atlasID + ".");
            // Only the build's primary file is kept. With none, eFile is null, OutputFileName
            // stays null and HasSpec is false.
            EFile eFile = builder.Build(eFiling, new SqlDataProvider(connectionString, snapshotID), delegate { }, outputDirectory).Files.FirstOrDefault(f => f.IsPrimary);

            var options = new EFileOption[0];
            if (filing.Type != null)
            {
                var option = new EFileOption { TaxType = filing.CrmMagMediaType, Description = filing.FriendlyName };
                string spec = EFPCore.GetSpecFile(filing.Jurisdiction, filing.Type);
                options = new[] { option };
                if (spec != null)
                {
                    XElement root = XElement.Load(spec);
                    option.SpecID = (int?)root.Attribute("ID") ?? 0;
                    option.Description = (string)root.Attribute("Name");
                    // The second option repeats the first with Format "MANUAL", and the first one
                    // stays the default selection.
                    options = new[] { option, new EFileOption { TaxType = option.TaxType, SpecID = option.SpecID, Description = option.Description + ", filed manually", Format = "MANUAL" } };
                }
            }
            // "US-XX" jurisdictions are shortened to "XX", and any other form is kept whole.
            // SelectedEFileOption is null when no option was made.
            return new FilingInfo { OutputDirectory = outputDirectory, OutputFileName = eFile == null ? null : Path.Combine(outputDirectory, eFile.FileName),
                JurisdictionAbbr = jurisdiction.StartsWith("US-") ? jurisdiction.Substring(3) : jurisdiction, TaxType = filing.CrmMagMediaType,
                SubType = filing.CrmSubType, RepDate = end, EFileOptions = options, SelectedEFileOption = options.FirstOrDefault() };
        }

        /// <summary>
        /// Runs EFP/ESPSnapshot.sql (beside Syvetix.dll), batch by batch, on a database without ESP_Snapshots.
        /// </summary>
        private static void CreateSnapshotSchema(string connectionString)
        {
            using (var connection = new SqlConnection(connectionString))
            {
                connection.Open();
                if (SqlUtils.ExecuteAndGetString("SELECT COUNT(*) FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME = 'ESP_Snapshots'", connection) != "0")
                    return;
                // The script is looked for in an EFP folder beside the assembly that holds
                // EFPCore.
                string sql = File.ReadAllText(Path.Combine(Path.GetDirectoryName(typeof(EFPCore).Assembly.Location), "EFP", "ESPSnapshot.sql"));
                SqlUtils.ExecuteScript(sql, connection);
            }
        }

        /// <summary>
        /// ViewFilingInfo, then the pages of the submitter that supports the chosen option, each given that submitter's state.
        /// </summary>
        private class Factory : WizardFactory
        {
            private StandAloneFiler filer;
            private SubmitterWizardState first = new CommonSubmitterWizardState();
            private ISubmitter submitter;

            public Factory(StandAloneFiler filer) : base(null)
            {
                this.filer = filer;
                filer.fill(first);
            }

            public override WizardState GetState()
            {
                return submitter == null ? first : submitter.GetState();
            }

            public override WizardPage GetFirst()
            {
                return new ViewFilingInfo();
            }

            public override WizardPage GetNext(WizardPage current)
            {
                if (current is ViewFilingInfo)
                {
                    EFileOption option = first.FilingInfo.SelectedEFileOption;
                    // With no selected option, or no submitter supporting it, submitter stays null
                    // and the wizard gets no next page.
                    submitter = option == null ? null : EFPCore.Create<ISubmitter>().FirstOrDefault(s => s.IsSupported(option));
                    if (submitter == null)
                        return null;
                    filer.fill((SubmitterWizardState)submitter.GetState());
                }
                // Later pages come from the submitter by the current page's type name, starting
                // with "ViewFilingInfo".
                return submitter.GetNext(current.GetType().Name);
            }
        }
    }
}
