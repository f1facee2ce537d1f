/*
 * Extends the common wizard state with an AutoSubmission flag, true by default.
 */
namespace Syvetix.Submitter.FedW2Auto
{
    public class FedW2AutoState : CommonSubmitterWizardState
    {

        public bool AutoSubmission = true;


        public FedW2AutoState()
        {
            return;
        }
    }
}
