/*
 * A state class for the 94x submitter that adds one field.
 */
namespace Syvetix.Submitter.S94x
{
	public class Submitter94xWizardState : CommonSubmitterWizardState
	{
        public string BNC;
	}
}
