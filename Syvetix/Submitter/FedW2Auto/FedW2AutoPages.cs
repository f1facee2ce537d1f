using System;
using System.Drawing;
using System.Windows.Forms;
using Syvetix.InternetFilers;
using Syvetix.Submitter.CommonPages;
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
    /// Uploads the W-2 e-file to SSA Business Services Online (BSOInternetFiler.UploadFile), or only tries it (test: nothing
    /// is uploaded). The upload's WFID is the filing's EFileID, which its history keeps.
    /// </summary>
    public class Submit : InternetSubmit
    {
        public Submit() : base("Your W-2 file is uploaded to SSA Business Services Online.", "WFID")
        {
        }

        protected override InternetFiler CreateFiler(DateTime reportingDate)
        {
            return new BSOInternetFiler(reportingDate);
        }
    }

    /// <summary>
    /// The processing status at SSA Business Services Online of the filing's upload (its WFID, the EFileID), from
    /// BSOInternetFiler.GetStatus.
    /// </summary>
    public class Status : InternetStatus
    {
        public Status() : base("The processing status of your W-2 file at SSA.", "WFID")
        {
        }

        protected override InternetFiler CreateFiler(DateTime reportingDate)
        {
            return new BSOInternetFiler(reportingDate);
        }
    }
}
