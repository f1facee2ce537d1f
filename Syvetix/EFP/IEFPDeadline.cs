using System;

namespace Syvetix.EFP
{
    /// <summary>
    /// An object that represents a JurTax that is about to be due.
    /// </summary>
	public interface IEFPDeadline
	{
        string LinkName { get; }
        string BriefDescription { get; }
        string FriendlyName { get; }
        /// <summary>
        /// Identifies the type and jurisdiction this deadline belongs to, so equal TJ values mean
        /// the same tax.
        /// </summary>
        TypeJur TJ { get; }
        string FullJurTypeString { get; }
        /// <summary>
        /// Deadlines are keyed and ordered by this instant in UTC; DueDateString is the form shown
        /// to the user and need not match it.
        /// </summary>
        DateTime DueDateUTC { get; }
        string DueDateString { get; }
        string AmountString { get; }
        string TypeString { get; }
        string JurisdictionAbbreviation { get; }
        string JurisdictionName { get; }
        /// <summary>
        /// Concatenates FriendlyName with the AmountString
        /// </summary>
        string AmountAndFriendlyName { get; } 
    }
}
