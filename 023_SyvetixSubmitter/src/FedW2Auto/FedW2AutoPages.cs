using System;
using System.Drawing;
using System.Windows.Forms;
using Syvetix.GSUtils;
using Syvetix.WizardControl;

namespace Syvetix.Submitter.FedW2Auto
{
    /// <summary>
    /// Automatic filing at SSA Business Services Online, or manual filing (FedW2AutoState.AutoSubmission).
    /// </summary>
    public class ManOrAuto : WizardPage
    {
        private RadioButton auto = new RadioButton { Name = "auto", Text = "E-file the return automatically at SSA Business Services Online", Location = new Point(28, 16), AutoSize = true };
        private RadioButton manual = new RadioButton { Name = "manual", Text = "File the return manually", Location = new Point(28, 46), AutoSize = true };

        public ManOrAuto()
        {
            WizTitle = "Submission Methods";
            WizDescription = "Please select the submission method that you would like to use.";
            Controls.AddRange(new Control[] { auto, manual });
        }

        public override void WizSetupPage(NavigationDirection nd)
        {
            auto.Checked = ((FedW2AutoState)State).AutoSubmission;
            manual.Checked = !auto.Checked;
        }

        public override bool WizLeavingPage(NavigationDirection nd)
        {
            ((FedW2AutoState)State).AutoSubmission = auto.Checked;
            return true;
        }
    }

    /// <summary>
    /// Uploads the W-2 e-file to SSA Business Services Online, or only tries it (test). The upload's WFID is the filing's
    /// EFileID, which its history keeps.
    /// </summary>
    public class Submit : WizardPage
    {
        private CheckBox test = new CheckBox { Name = "test", Text = "Test only: nothing is filed", Location = new Point(28, 16), AutoSize = true };
        private Button upload = new Button { Name = "upload", Text = "Upload", Location = new Point(28, 46) };
        private Label result = new Label { Name = "result", Location = new Point(28, 84), Size = new Size(440, 120) };

        public Submit()
        {
            WizTitle = "Submit";
            WizDescription = "Your W-2 file is uploaded to SSA Business Services Online.";
            Controls.AddRange(new Control[] { test, upload, result });
            upload.Click += delegate
            {
                var ws = (FedW2AutoState)State;
                try
                {
                    string wfid = Upload(ws.FilePath, test.Checked, ws.FilingInfo.RepDate);
                    result.Text = test.Checked ? "The test upload passed." : "Your file was uploaded. Its WFID is " + wfid + ".";
                    if (test.Checked)
                        return;
                    ws.FilingInfo.EFileID = wfid;
                    ws.OnSubmissionComplete(true);
                }
                catch (Exception x)
                {
                    Logger.WriteToLog(x, "Error uploading the W-2 file");
                    result.Text = x.Message;
                    ws.OnSubmissionComplete(false);
                }
            };
        }

        /// <summary>
        /// The upload at SSA Business Services Online (BSOInternetFiler.UploadFile); gives the WFID, or null for a test.
        /// </summary>
        private string Upload(string file, bool test, DateTime reportingDate)
        {
            throw new NotSupportedException("Uploads to SSA Business Services Online are not available.");
        }
    }

    /// <summary>
    /// The processing status at SSA Business Services Online of the filing's upload (its WFID, the EFileID).
    /// </summary>
    public class Status : WizardPage
    {
        private Label status = new Label { Name = "status", Dock = DockStyle.Fill, Padding = new Padding(20) };

        public Status()
        {
            WizTitle = "Status";
            WizDescription = "The processing status of your W-2 file at SSA.";
            Controls.Add(status);
        }

        public override void WizSetupPage(NavigationDirection nd)
        {
            var ws = (FedW2AutoState)State;
            string error = null, text = null;
            try
            {
                text = GetStatus(ws.FilingInfo.EFileID, ws.FilingInfo.RepDate, out error);
            }
            catch (Exception x)
            {
                Logger.WriteToLog(x, "Error reading the W-2 file's status");
                error = x.Message;
            }
            status.Text = "WFID: " + ws.FilingInfo.EFileID + "\n\n" + (text ?? error);
        }

        /// <summary>
        /// The status at SSA Business Services Online (BSOInternetFiler.GetStatus).
        /// </summary>
        private string GetStatus(string wfid, DateTime reportingDate, out string error)
        {
            throw new NotSupportedException("The status at SSA Business Services Online is not available.");
        }
    }
}
