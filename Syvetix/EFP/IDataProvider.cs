/*
 * Describes how e-file errors are graded and classified, and which queries a filing's data source
 * must answer. Row and Rows are aliases local to this file: a row is a dictionary from column name
 * to value, and most queries return an enumerable of rows, so callers read columns by name and
 * cast the object values themselves. The interface groups queries into row sets, single-employee
 * lookups, row counts, column totals and column counts. Most totals and counts share the filters
 * of a row query with the same name stem, narrowed by company and then by state, local code,
 * municipality code and tax type.
 */
using System;
using System.Collections.Generic;
using Row = System.Collections.Generic.Dictionary<string, object>;
using Rows = System.Collections.Generic.IEnumerable<System.Collections.Generic.Dictionary<string, object>>;

namespace Syvetix.EFP
{
    /// <summary>
    /// Error is the constructor default; Log is the mildest level.
    /// </summary>
    public enum EFPErrorSeverity
    {
        /// <summary>
        /// With no explicit values these members are 0, 1 and 2 in declaration order, so inserting
        /// a level before Log renumbers the levels after it for any code that stores or compares
        /// severities as integers.
        /// </summary>
        Error,
        Warning,
        Log
    }

    /// <summary>
    /// Members take the values 0 through 9 in the order listed; adding a kind anywhere but the end
    /// renumbers every kind after it.
    /// </summary>
    public enum EFPErrorType
    {
        Spec,
        Script,
        Data,
        Validation,
        Other,
        Exception,
        ParsingError,
        Message,
        Company,
        DataProcessing
    }

    /// <summary>
    /// One filing's data, as the e-file creators (EFileCreator), totalers and validators read it: rows of column name
    /// and value. A null companyID, or a null or empty state, local code or other filter, means all of them. A total sums a
    /// column's numbers; a count counts the rows where a column holds information (a bool that is true, a number
    /// above zero, a string with a value).
    /// </summary>
    public interface IDataProvider
    {
        /// <summary>
        /// Submitter rows take no company ID, so the same rows serve every company in the filing,
        /// and only the scope (unfiltered, Canada, state or local) selects them.
        /// </summary>
        Rows Submitter { get; }
        Rows SubmitterForCanada { get; }
        Rows SubmitterForState(string state);
        Rows SubmitterForLocal(string state, string localCode);
        Rows Companies { get; }
        Rows CompaniesForCanada { get; }
        /// <summary>
        /// Unlike its siblings this returns a List, so callers can read Count, index rows, or add
        /// and remove them without running the query again.
        /// </summary>
        List<Row> CompaniesForState(string state);
        /// <summary>
        /// This and EmployeesForLocal are the only row queries whose last filter may be omitted;
        /// the compiler fills in null at each call site, so an omitted argument means the same as
        /// an explicit null.
        /// </summary>
        Rows CompaniesForLocal(string state, string localCode = null);
        Rows Company940StateCreditReductions(string companyID);
        Rows Company940ScheduleRs(string companyID);
        Rows EParameters { get; }
        /// <summary>
        /// These read one named value out of the EParameters rows already converted to decimal or
        /// bool, so callers do not cast the stored object themselves.
        /// </summary>
        decimal GetEParameterDecimal(string name);
        bool GetEParameterBoolean(string name);

        Rows Employees(string companyID);
        Rows FederalEmployees(string companyID);
        Rows EmployeesForState(string companyID, string state);
        /// <summary>
        /// The singular Employee... queries add an employee ID to the plural query's filters but
        /// still return Rows, so a caller wanting one employee must take the first row itself and
        /// handle the case of zero rows.
        /// </summary>
        Rows EmployeeForState(string companyID, string employeeID, string state);
        Rows EmployeesForLocal(string companyID, string state, string localCode, string municipalityCode = null);
        Rows EmployeeForLocal(string companyID, string employeeID, string state, string localCode, string municipalityCode);
        /// <summary>
        /// The Other variants add a tax type after the municipality code; municipalityCode has no
        /// default here, so callers must pass it, even as null.
        /// </summary>
        Rows EmployeesForLocalOther(string companyID, string state, string localCode, string municipalityCode, string taxType);
        Rows EmployeeForLocalOther(string companyID, string employeeID, string state, string localCode, string municipalityCode, string taxType);
        Rows Worksites(string companyID);

        Rows Liabilities(string companyID, string jurisdiction, string type, string subType);
        /// <summary>
        /// The BetweenDates forms take the same filters as their plain forms plus a start and an
        /// end date.
        /// </summary>
        Rows LiabilitiesBetweenDates(string companyID, string jurisdiction, string type, string subType, DateTime startDate, DateTime endDate);
        Rows Payments(string companyID, string jurisdiction, string type, string subType);
        Rows PaymentHistories(string companyID, string jurisdiction, string type, string subType);

        Rows Vendors(string companyID);
        /// <summary>
        /// These 1099 and W-2G queries can also narrow by state, while the 1099-S, 1099-C, 1098 and
        /// 1042-S queries below take only a company.
        /// </summary>
        Rows Vendor1099Miscs(string companyID, string state);
        Rows Vendor1099Divs(string companyID, string state);
        Rows Vendor1099Ints(string companyID, string state);
        Rows Vendor1099Oids(string companyID, string state);
        Rows Vendor1099Patrs(string companyID, string state);
        Rows Vendor1099Bs(string companyID, string state);
        Rows Vendor1099Rs(string companyID, string state);
        Rows Vendor1099Ks(string companyID, string state);
        Rows VendorW2Gs(string companyID, string state);
        Rows Vendor1099Ss(string companyID);
        Rows Vendor1099Cs(string companyID);
        Rows Vendor1098s(string companyID);
        Rows Vendor1098Cs(string companyID);
        Rows Vendor1098Es(string companyID);
        Rows Vendor1098Ts(string companyID);
        Rows Vendor1042Ss(string companyID);
        Rows RecipientT4s(string companyID);
        Rows RecipientT4As(string companyID);
        Rows RecipientT5s(string companyID);

        /// <summary>
        /// Total... methods that return int count rows in a scope, while those ending in Column
        /// return a decimal sum of one column. Example: rows whose column holds 10.5, 0 and 4 give
        /// a column total of 14.5 and a column count of 2, because zero does not count as holding
        /// information.
        /// </summary>
        int TotalCompanies();
        int TotalEmployees(string companyID);
        int TotalFederalEmployees(string companyID);
        int TotalNewHireEmployees(string companyID, DateTime startDate, DateTime endDate);
        int TotalEmployeesForState(string companyID, string state);
        int TotalEmployeesForLocal(string companyID, string state, string localCode, string municipalityCode);
        int TotalVendors(string companyID);
        int TotalWorksites(string companyID);
        decimal TotalFederalEmployeeColumn(string companyID, string column);
        int CountFederalEmployeeColumn(string companyID, string column);
        decimal TotalEmployeesForStateColumn(string companyID, string state, string column);
        /// <summary>
        /// This is the only count with a second column argument, and it may be left null.
        /// </summary>
        int CountEmployeesForStateColumn(string companyID, string state, string column, string additionalColumn = null);
        decimal TotalEmployeesForLocalColumn(string companyID, string state, string localCode, string municipalityCode, string column);
        int CountEmployeesForLocalColumn(string companyID, string state, string localCode, string municipalityCode, string column);
        /// <summary>
        /// The PA forms take the same parameters as the plain local column total and count above.
        /// </summary>
        decimal TotalEmployeesForLocalPAColumn(string companyID, string state, string localCode, string municipalityCode, string column);
        int CountEmployeesForLocalPAColumn(string companyID, string state, string localCode, string municipalityCode, string column);
        decimal TotalEmployeesForLocalOtherColumn(string companyID, string state, string localCode, string municipalityCode, string taxType, string column);
        int CountEmployeesForLocalOtherColumn(string companyID, string state, string localCode, string municipalityCode, string taxType, string column);
        decimal Total940StateCreditReductionColumn(string companyID, string column);
        int Count940StateCreditReductionColumn(string companyID, string column);
        decimal Total940ScheduleRColumn(string companyID, string column);
        int Count940ScheduleRColumn(string companyID, string column);

        /// <summary>
        /// subType may be omitted here and in TotalPaymentHistory, but not in TotalPayment or
        /// TotalSubjectWages, where callers must pass it, even as null.
        /// </summary>
        decimal TotalLiability(string companyID, string jurisdiction, string type, string subType = null);
        decimal TotalLiabilityBetweenDates(string companyID, string jurisdiction, string type, string subType, DateTime startDate, DateTime endDate);
        /// <summary>
        /// Subject wages have no matching row query in this interface, so only their total can be
        /// read.
        /// </summary>
        decimal TotalSubjectWages(string companyID, string jurisdiction, string type, string subType);
        decimal TotalPayment(string companyID, string jurisdiction, string type, string subType);
        decimal TotalPaymentHistory(string companyID, string jurisdiction, string type, string subType = null);
        decimal TotalPaymentHistoryBetweenDates(string companyID, string jurisdiction, string type, string subType, DateTime startDate, DateTime endDate);

        int Total1099Miscs(string companyID, string state);
        int Total1099Divs(string companyID, string state);
        int Total1099Ints(string companyID, string state);
        int Total1099Oids(string companyID, string state);
        int Total1099Patrs(string companyID, string state);
        int Total1099Bs(string companyID, string state);
        int Total1099Rs(string companyID, string state);
        int Total1099Ks(string companyID, string state);
        int TotalW2Gs(string companyID, string state);
        int Total1099Ss(string companyID);
        int Total1099Cs(string companyID);
        int Total1098s(string companyID);
        int Total1098Cs(string companyID);
        int Total1098Es(string companyID);
        int Total1098Ts(string companyID);
        int Total1042Ss(string companyID);
        decimal Total1099MiscColumn(string companyID, string state, string column);
        decimal Total1099DivColumn(string companyID, string state, string column);
        decimal Total1099IntColumn(string companyID, string state, string column);
        decimal Total1099OidColumn(string companyID, string state, string column);
        decimal Total1099PatrColumn(string companyID, string state, string column);
        decimal Total1099BColumn(string companyID, string state, string column);
        decimal Total1099RColumn(string companyID, string state, string column);
        decimal Total1099KColumn(string companyID, string state, string column);
        decimal TotalW2GColumn(string companyID, string state, string column);
        decimal Total1099SColumn(string companyID, string column);
        decimal Total1099CColumn(string companyID, string column);
        decimal Total1098Column(string companyID, string column);
        decimal Total1098CColumn(string companyID, string column);
        decimal Total1098EColumn(string companyID, string column);
        decimal Total1098TColumn(string companyID, string column);
        decimal Total1042SColumn(string companyID, string column);
        /// <summary>
        /// Column counts exist only for the 1099-MISC, 1099-DIV and 1099-INT forms; the other 1099,
        /// W-2G, 1098 and 1042-S forms offer only row counts and column totals.
        /// </summary>
        int Count1099MiscColumn(string companyID, string state, string column);
        int Count1099DivColumn(string companyID, string state, string column);
        int Count1099IntColumn(string companyID, string state, string column);

        /// <summary>
        /// The recipient forms are keyed only by company and each has a row count, a column total
        /// and a column count.
        /// </summary>
        int TotalRecipientT4s(string companyID);
        int TotalRecipientT4As(string companyID);
        int TotalRecipientT5s(string companyID);
        decimal TotalRecipientT4Column(string companyID, string column);
        decimal TotalRecipientT4AColumn(string companyID, string column);
        decimal TotalRecipientT5Column(string companyID, string column);
        int CountRecipientT4Column(string companyID, string column);
        int CountRecipientT4AColumn(string companyID, string column);
        int CountRecipientT5Column(string companyID, string column);
    }
}
