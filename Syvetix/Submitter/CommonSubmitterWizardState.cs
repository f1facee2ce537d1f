/*
 * An intermediate base that adds nothing to SubmitterWizardState.
 */
using Syvetix.StandAloneFiler;

namespace Syvetix.Submitter
{
    public class CommonSubmitterWizardState : SubmitterWizardState
    {

        public CommonSubmitterWizardState()
        { }
    }
}
