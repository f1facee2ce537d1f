using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Xml.Serialization;
using Syvetix.GSUtils;
using Syvetix.InternetFilers;
using Syvetix.InternetFilers.com.syvetix.www;
using Syvetix.StandAloneFiler;
using Syvetix.WizardControl;

namespace Syvetix.Submitter.CommonPages
{
    /// <summary>
    /// The person to contact about the return (FilingInfo.ContactInfo), shown to be checked and changed.
    /// </summary>
    public class VerifyContactInfo : WizardPage
    {
        private TextBox[] boxes = new TextBox[4];

        public VerifyContactInfo()
        {
            WizTitle = "Contact Information";
            WizDescription = "Please verify the person to contact about this return.";
            string[] names = { "Name", "Phone", "PhoneExt", "Email" }, labels = { "Name:", "Phone:", "Extension:", "Email:" };
            for (int i = 0; i < boxes.Length; i++)
            {
                Controls.Add(new Label { Text = labels[i], Location = new Point(28, 22 + 30 * i), AutoSize = true });
                Controls.Add(boxes[i] = new TextBox { Name = names[i], Location = new Point(120, 19 + 30 * i), Width = 260 });
            }
        }

        public override void WizSetupPage(NavigationDirection nd)
        {
            ContactInfo contact = ((SubmitterWizardState)State).FilingInfo.ContactInfo;
            boxes[0].Text = contact.Name;
            boxes[1].Text = contact.Phone;
            boxes[2].Text = contact.PhoneExt;
            boxes[3].Text = contact.Email;
        }

        public override bool WizLeavingPage(NavigationDirection nd)
        {
            ContactInfo contact = ((SubmitterWizardState)State).FilingInfo.ContactInfo;
            contact.Name = boxes[0].Text;
            contact.Phone = boxes[1].Text;
            contact.PhoneExt = boxes[2].Text;
            contact.Email = boxes[3].Text;
            return true;
        }
    }

    /// <summary>
    /// How to file the return by the manual option oneself: the e-file to send and the totals to check it by.
    /// </summary>
    public class Instructions : WizardPage
    {
        public Instructions(EFileOption option, FilingInfo info)
        {
            WizTitle = "Filing Instructions";
            WizDescription = option.Description;
            Controls.Add(new Label { Name = "instructions", Dock = DockStyle.Fill, Padding = new Padding(20), Text = string.Format(
                "You file this return yourself. Send the agency its electronic file, as the agency asks for it (uploaded to its web site or on media):\n\n{0}\n\n" +
                "Check the file against its totals in {1} and keep a copy with your records.", info.OutputFileName ?? "(no file was built)", info.GetTotalsFile()) });
        }
    }

    /// <summary>
    /// Sends the return to Syvetix for filing (GSService.StoreEFileSubmissionEncrypted2) when the page is reached: a return
    /// without an e-file is sent as its totals (Totals.html), and the submitter's state goes with it as XML (GSFFile: the
    /// filing, its contact and, for a 94x, the name control). OnSubmissionComplete then tells whether it was sent.
    /// </summary>
    public class Submit : WizardPage
    {
        private Label result = new Label { Name = "result", Dock = DockStyle.Fill, Padding = new Padding(20) };

        public Submit()
        {
            WizTitle = "Submit";
            WizDescription = "Your return is sent to " + GeneralProperties.GlobalThemeInfo.CompanyName + " for filing.";
            Controls.Add(result);
        }

        protected virtual string ReturnFile(SubmitterWizardState ws)
        {
            return ws.TotalsHtmlFilePath;
        }

        public override void WizPerformPageAction(NavigationDirection nd)
        {
            var ws = (SubmitterWizardState)State;
            try
            {
                EFileInfo info = Submission(ws, ReturnFile(ws));
                info.ReturnFile = Crypto.CompressToBytes(info.ReturnFile);
                info.GSFFile = Crypto.CompressToBytes(info.GSFFile);
                new GSService().StoreEFileSubmissionEncrypted2(SubmitterWizardState.WebKey, info, info.CompanyName);
                result.Text = "Your return was sent to " + GeneralProperties.GlobalThemeInfo.CompanyName + " on " + DateTime.Now + ".";
            }
            catch (Exception x)
            {
                Logger.WriteToLog(x, "Error sending the return");
                result.Text = "Your return could not be sent: " + x.Message;
                ws.OnSubmissionComplete(false);
                return;
            }
            ws.OnSubmissionComplete(true);
        }

        /// <summary>
        /// The submission of the return as Syvetix keeps it, not compressed: the file, and the submitter's state as XML.
        /// </summary>
        internal static EFileInfo Submission(SubmitterWizardState ws, string returnFile)
        {
            var gsf = new MemoryStream();
            new XmlSerializer(ws.GetType()).Serialize(gsf, ws);
            return new EFileInfo { ReturnFile = File.ReadAllBytes(returnFile), GSFFile = gsf.ToArray(), TaxType = ws.CrmTaxType, SubType = ws.CrmSubType,
                CompanyName = ws.RegistrationInfo.CompanyName };
        }
    }

    /// <summary>
    /// Submit for a return whose e-file was built: the e-file is sent.
    /// </summary>
    public class GenericSubmit : Submit
    {
        protected override string ReturnFile(SubmitterWizardState ws)
        {
            return ws.FilePath;
        }
    }

    /// <summary>
    /// The last submission of the return that reached Syvetix (GSService.GetLastEFileSubmission) and its e-file ID.
    /// </summary>
    public class Status : WizardPage
    {
        private Label status = new Label { Name = "status", Dock = DockStyle.Fill, Padding = new Padding(20) };

        public Status()
        {
            WizTitle = "Status";
            WizDescription = "The last submission of your return.";
            Controls.Add(status);
        }

        public override void WizSetupPage(NavigationDirection nd)
        {
            var ws = (SubmitterWizardState)State;
            string provider = GeneralProperties.GlobalThemeInfo.CompanyName;
            try
            {
                DateTime last = new GSService().GetLastEFileSubmission(SubmitterWizardState.WebKey,
                    new EFileInfo { TaxType = ws.CrmTaxType, SubType = ws.CrmSubType, CompanyName = ws.RegistrationInfo.CompanyName });
                status.Text = last.Year == DateTime.MaxValue.Year ? "No submission of this return has reached " + provider + "." : "Your return reached " + provider + " on " + last + ".";
            }
            catch (Exception x)
            {
                Logger.WriteToLog(x, "Error reading the last submission");
                status.Text = "The last submission could not be read: " + x.Message;
            }
            if (ws.FilingInfo.EFileID != null)
                status.Text += "\n\nE-file ID: " + ws.FilingInfo.EFileID;
        }
    }

    /// <summary>
    /// Uploads the e-file to the agency's web site with an internet filer when Upload is pressed, or only tries it
    /// (test). An upload the agency gave an ID (InternetFiler.EFileID) is the filing's submission: the ID becomes its
    /// EFileID, which its history keeps, and, unless it was a test, the upload is logged with Syvetix
    /// (InternetFiler.LogSubmission).
    /// </summary>
    public abstract class InternetSubmit : WizardPage
    {
        private CheckBox test = new CheckBox { Name = "test", Text = "Test only: nothing is filed", Location = new Point(28, 16), AutoSize = true };
        private Button upload = new Button { Name = "upload", Text = "Upload", Location = new Point(28, 46) };
        private Label result = new Label { Name = "result", Location = new Point(28, 84), Size = new Size(440, 120) };

        protected InternetSubmit(string description, string idName)
        {
            WizTitle = "Submit";
            WizDescription = description;
            Controls.AddRange(new Control[] { test, upload, result });
            upload.Click += delegate
            {
                var ws = (SubmitterWizardState)State;
                try
                {
                    using (InternetFiler filer = CreateFiler(ws.FilingInfo.RepDate))
                    {
                        filer.UploadFile(ws.FilePath, test.Checked);
                        result.Text = filer.EFileID == null ? "The test upload passed." : "Your file was uploaded. Its " + idName + " is " + filer.EFileID + ".";
                        if (filer.EFileID == null)
                            return;
                        ws.FilingInfo.EFileID = filer.EFileID;
                        ws.OnSubmissionComplete(true);
                        if (!test.Checked)
                            filer.LogSubmission(Submit.Submission(ws, ws.FilePath), ws.RegistrationInfo.CompanyName);
                    }
                }
                catch (Exception x)
                {
                    Logger.WriteToLog(x, "Error uploading the e-file");
                    result.Text = x.Message;
                    ws.OnSubmissionComplete(false);
                }
            };
        }

        protected abstract InternetFiler CreateFiler(DateTime reportingDate);
    }

    /// <summary>
    /// The agency's status of the filing's upload (its EFileID), from its web site through an internet filer.
    /// </summary>
    public abstract class InternetStatus : WizardPage
    {
        private Label status = new Label { Name = "status", Dock = DockStyle.Fill, Padding = new Padding(20) };
        private string idName;

        protected InternetStatus(string description, string idName)
        {
            WizTitle = "Status";
            WizDescription = description;
            this.idName = idName;
            Controls.Add(status);
        }

        protected abstract InternetFiler CreateFiler(DateTime reportingDate);

        public override void WizSetupPage(NavigationDirection nd)
        {
            var ws = (SubmitterWizardState)State;
            string error = null, text = null;
            try
            {
                using (InternetFiler filer = CreateFiler(ws.FilingInfo.RepDate))
                    text = filer.GetStatus(ws.FilingInfo.EFileID, ws.FilingInfo.RepDate, out error);
            }
            catch (Exception x)
            {
                Logger.WriteToLog(x, "Error reading the e-file's status");
                error = x.Message;
            }
            status.Text = idName + ": " + ws.FilingInfo.EFileID + "\n\n" + (text ?? error ?? "The site gave no status.");
        }
    }
}
