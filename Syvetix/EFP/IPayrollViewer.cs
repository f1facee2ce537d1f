using System;
using System.Collections.Generic;

namespace Syvetix.EFP
{
    /// <summary>
    /// An implementation of this interface will implement lookup logic for a given data source
    /// (see PayrollSources), so that lookup logic downstream is identical whichever source is used.
    /// </summary>
	public interface IPayrollViewer
    {
        /// <summary>
        /// Which source does this interface instance refer to?
        /// </summary>
        PayrollSources PayrollViewerID { get; }

        /// <summary>
        /// Return a list of all the EFP jurisdictions and taxes the company is registered for and could have a EFP liability for
        /// </summary>
        List<TypeJur> GetAllEFPTypeJurs();
        /// <summary>
        /// Return historical payment liabilities that came due within the indicated reporting period
        /// <para>This function is typically used with DateTime.MinValue and DateTime.MaxValue to see if a filing ever
        /// asked us to compute a liability</para>
        /// </summary>
        /// <param name="pk">The EFP Type-Jurisdiction to asssess</param>
        /// <param name="starting">The start of the reporting period to consider paychecks from</param>
        /// <param name="ending">The end of the reporting period to consider paychecks from </param>
        /// <returns>The EFP liability due to this particular type-jurisdiction within the given reporting period. null if no checks were processed within this
        /// reporting period</returns>
        LiabilityAmount GetPaymentLiability(TypeJur pk, DateTime starting, DateTime ending);

        /// <summary>
        /// Get each individual payment made in a given reporting period; DateTime.MinValue and DateTime.MaxValue are fully accepted for starting and ending times.
        /// This function is typically called to figure out if we've ever filed for this type-jurisdiction pair
        /// </summary>
        /// <param name="pk">The EFP Type-Jurisdiction to asssess</param>
        /// <param name="starting">The start of the reporting period to consider paychecks from</param>
        /// <param name="ending">The end of the reporting period to consider paychecks from </param>
        /// <returns>payrolls that were processed within the reporting period, typically transactionDate and wages - null if no checks</returns>
        List<BasicLiability> GetPaymentLiabilitiesGroupedByDate(TypeJur pk, DateTime starting, DateTime ending);

        /// <summary>
        /// Figures out if we've ever had a payroll with transaction date after the inidicated date and liability payment greater than X
        /// </summary>
        /// <param name="pk">The EFP Type-Jurisdiction to asssess</param>
        /// <param name="xLiability">the amount liability (such as $3333) to check for whether the company as ever had this much or more in payroll</param>
        /// <param name="minimumTransactionDate">look for transactions that are on or after this date to consider if they are more or less than xLiability</param>
        bool HasEverHadOverXLiabilityInAPayroll(TypeJur pk, decimal xLiability, DateTime minimumTransactionDate);

        /// <summary>
        /// Figures out if the company has any earnings in the indicated jurisdiction within the given dates
        /// </summary>
        /// <param name="jurisdiction">The jurisdiction the company might have earned wages in</param>
        /// <param name="start">The start time of the period (inclusive)</param>
        /// <param name="end">The end time of the period (inclusive)</param>
        bool HasEarningsBetween(string jurisdiction, DateTime start, DateTime end);

        /// <summary>
        /// Finds the first new hire after the given reporting date, so the company can be told it did have new hires
        /// in a reporting period it might otherwise report as having none.
        /// </summary>
        /// <param name="lastReportingDate">The reporting date to look after</param>
        /// <returns>The date of the next newhire (not the status change - the actual date) after the given reporting date; DateTime.MaxValue if no further newhires</returns>
        DateTime GetDateOfFirstNewHireAfterLastReportingDate(DateTime lastReportingDate);

        /// <summary>
        /// Given a due date for a newhire report indicating the firm has had no new hires, the muscle might have to double-check if the firm
        /// has had any exact newhire reports that would be due in this filing just prior to its due date
        /// </summary>
        /// <returns>
        /// The date of the most-recent employee state change to indicate a new hiring prior to the filingDueDate; DateTime.MinValue if
        /// none before it
        /// </returns>
        DateTime GetDateOfLastNewHireInFilingPeriod(DateTime reportingStartDate, DateTime filingDueDate);

        /// <summary>
        /// Figure out the primary country of residence for the corporation
        /// </summary>
        string GetCorporateCountryOfResidency();

        /// <summary>
        /// Figures out the two-letter state or province the corporation makes its COR in; useful in determining deadlines
        /// </summary>
        string GetCorporateStateOrProvinceOfResidency();

        /// <summary>
        /// Figures out how often the company must deposit its federal liabilities
        /// </summary>
        FederalUSPaymentFrequencies GetFederalUSPaymentFrequency();

        /// <summary>
        /// Used to alert the employer what they will actually write on their next deposit for the federal government
        /// </summary>
        decimal GetFederalUSNextDueAmount();
    
        /// <summary>
        /// Earliest transaction date on which a liability accrued for the given type-jurisdiction
        /// pair, usable to decide from when deadlines apply.
        /// </summary>
        DateTime GetFirstDateCompanyAccruedLiability(TypeJur pk);

        /// <summary>
        /// Most recent transaction date on which a liability accrued for the pair; compare with
        /// GetFirstDateCompanyAccruedLiability to bound the active span.
        /// </summary>
        DateTime GetLatestDateCompanyAccruedLiability(TypeJur pk);
    }
}
