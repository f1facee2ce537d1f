using Syvetix.StandAloneFiler;
using Syvetix.Submitter.Setup.CM_SubmissionTypes;
using Syvetix.Submitter.Setup.Submitter_SubmissionTypes;
using Syvetix.Submitter.Setup.Submitter_Common;

namespace Syvetix.Submitter
{
    /// <summary>
    /// Shared base for submitter states; adds nothing to SubmitterWizardState.
    /// </summary>
    public class CommonSubmitterWizardState : SubmitterWizardState
    {

        public CommonSubmitterWizardState()
        { }
    }
}
