/*
 * Enums for e-file filing periods and wizard kinds.
 */
namespace Syvetix.SyvetixCenter.JALRARA
{
	internal enum EfileFilingTypes
	{
		Annual,
		Quarterly,
		Other
	}
    internal enum WizardTypes
    {
        Efile,
        Forms
    }
}
