namespace Syvetix.EFP
{
    /// <summary>
    /// Not all sources of payroll data have the same table structure, so each
    /// source of payroll data gets its own identifier
    /// </summary>
	public enum PayrollSources
    {
        /// <summary>
        /// Each viewer reports one of these through PayrollViewerID.
        /// </summary>
        EmployeeDeskDatabase,
        SyvetixOnlineDatabase,
        DMFDatabase,
        AccountingPackageDirect
    };
}
