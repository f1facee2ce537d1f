using Syvetix.StandAloneFiler;
using Syvetix.Submitter.CommonPages;
using Syvetix.WizardControl;

namespace Syvetix.Submitter.FireSubmitter
{
    /// <summary>
    /// Page router for 1099 returns (tax type "1099"), filed at IRS FIRE: the submission method and TCC
    /// (Ten99SubmissionOptions), then the instructions for a manual filing or the upload to FIRE (Submit); a filing
    /// from history with a FIRE file name goes to its FIRE status.
    /// </summary>
    public class Ten99Submitter : ISubmitter
    {
        FireSubmitterState state = new FireSubmitterState();

        public bool IsSupported(EFileOption efo)
        {
            return efo.TaxType == "1099";
        }

        public WizardPage GetNext(string id)
        {
            switch (id)
            {
                case "ViewFilingInfo":
                    if (state.FilingInfo.FromHistory && state.FilingInfo.EFileID != null)
                        return new Status();
                    return new Ten99SubmissionOptions();
                case "Ten99SubmissionOptions":
                    // The page leaves "MANUAL" or "AUTO" in the option's Format.
                    if (state.FilingInfo.SelectedEFileOption.Format == "MANUAL")
                        return new Instructions(state.FilingInfo.SelectedEFileOption, state.FilingInfo);
                    return new Submit();
            }
            return null;
        }

        public WizardState GetState()
        {
            return state;
        }
    }

    public class FireSubmitterState : CommonSubmitterWizardState
    {
    }
}
