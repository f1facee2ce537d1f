/*
 * Checks which wizard page each submitter's GetNext returns from a given page. Each test builds a
 * submitter whose state carries a prepared FilingInfo and asserts the type of the page it gets
 * back. The three submitters get the same inputs, so a change to one routing rule shows up as a
 * mismatch.
 */
using System.IO;
using Syvetix.StandAloneFiler;
using Syvetix.Submitter.FedW2Auto;
using Syvetix.Submitter.FireSubmitter;
using Syvetix.Submitter.S94x;
using Syvetix.Submitter.S94x.Pages;
using Syvetix.WizardControl;
using Xunit;
using Fire = Syvetix.Submitter.FireSubmitter;
using Pages = Syvetix.Submitter.CommonPages;
using Status = Syvetix.Submitter.FedW2Auto.Status;

namespace Syvetix.Tests
{
    /// <summary>
    /// Where the submitters send a filing from each page.
    /// </summary>
    public class SubmitterRoutingTests
    {
        /// <summary>
        /// Builds a fresh submitter and puts the filing into its state. The cast assumes GetState
        /// returns a SubmitterWizardState, so a submitter with any other state type throws
        /// InvalidCastException here instead of failing an assertion.
        /// </summary>
        static T Router<T>(FilingInfo info) where T : ISubmitter, new()
        {
            var router = new T();
            ((SubmitterWizardState)router.GetState()).FilingInfo = info;
            return router;
        }

        [Fact]
        public void AFilingFromHistoryWithAnEFileIDGoesToItsStatusAndAnyOtherToItsFirstStep()
        {
            // FromHistory plus a non-empty EFileID is the case each submitter is expected to route
            // to its own status page.
            var submitted = new FilingInfo { FromHistory = true, EFileID = "WF123" };
            Assert.IsType<Pages.Status>(Router<Submitter94x>(submitted).GetNext("ViewFilingInfo"));
            Assert.IsType<Status>(Router<FedW2AutoSubmitter>(submitted).GetNext("ViewFilingInfo"));
            Assert.IsType<Fire.Status>(Router<Ten99Submitter>(submitted).GetNext("ViewFilingInfo"));

            // Without an EFileID each submitter is expected to start at its first step. The 1099
            // case below instead has an EFileID but no FromHistory, so the unset history flag
            // alone must send it to Ten99SubmissionOptions.
            var sent = new FilingInfo { FromHistory = true };
            Assert.IsType<NCC>(Router<Submitter94x>(sent).GetNext("ViewFilingInfo"));
            Assert.IsType<ManOrAuto>(Router<FedW2AutoSubmitter>(sent).GetNext("ViewFilingInfo"));
            Assert.IsType<Ten99SubmissionOptions>(Router<Ten99Submitter>(new FilingInfo { EFileID = "WF123" }).GetNext("ViewFilingInfo"));
        }

        [Fact]
        public void An94xOutputFileOnDiskIsSentByGenericSubmitAndOtherwiseTheReturnBySubmit()
        {
            // GetTempFileName creates an empty file, so OutputFileName names a file that exists
            // while the first assertion runs.
            string file = Path.GetTempFileName();
            try
            {
                Assert.IsType<Pages.GenericSubmit>(Router<Submitter94x>(new FilingInfo { OutputFileName = file }).GetNext("VerifyContactInfo"));
            }
            finally
            {
                File.Delete(file);
            }
            // The same path no longer exists after the delete, and the route from
            // VerifyContactInfo is expected to switch to Submit: whether the file exists decides,
            // not its name.
            Assert.IsType<Pages.Submit>(Router<Submitter94x>(new FilingInfo { OutputFileName = file }).GetNext("VerifyContactInfo"));
        }

        [Fact]
        public void ManualOptionsGoToTheirInstructionsAndThe1099AutomaticOptionToTheFireUpload()
        {
            // The two options differ in Format being MANUAL, which is what the test expects to
            // select the instructions page.
            EFileOption auto = new EFileOption { Description = "Federal W-2 (SSA EFW2)" }, manual = new EFileOption { Description = "Federal W-2 (SSA EFW2), filed manually", Format = "MANUAL" };
            var info = new FilingInfo { OutputDirectory = "out", EFileOptions = new[] { manual, auto }, SelectedEFileOption = auto };
            var w2 = Router<FedW2AutoSubmitter>(info);
            Assert.IsType<Pages.VerifyContactInfo>(w2.GetNext("ManOrAuto"));
            ((FedW2AutoState)w2.GetState()).AutoSubmission = false;
            // Clearing AutoSubmission on the live state changes the next route without rebuilding
            // the submitter. The Instructions page is expected to carry the manual option's
            // description, taken from EFileOptions, even though the selected option is the
            // automatic one.
            Assert.Equal(manual.Description, Assert.IsType<Pages.Instructions>(w2.GetNext("ManOrAuto")).WizDescription);

            var ten99 = Router<Ten99Submitter>(new FilingInfo { OutputDirectory = "out", SelectedEFileOption = manual });
            Assert.IsType<Pages.Instructions>(ten99.GetNext("Ten99SubmissionOptions"));
            // Changing Format on the already-selected option, with nothing else changed, is
            // expected to move the 1099 route to the upload page, so the submitter reads the
            // option on each call.
            manual.Format = "AUTO";
            Assert.IsType<Fire.Submit>(ten99.GetNext("Ten99SubmissionOptions"));
        }
    }
}
