/*
 * Reads rows from SQL data readers into name-to-value dictionaries, and turns the row sets a
 * subclass supplies into counts, sums and filtered sets. A subclass only implements the abstract
 * row sources. Every public total calls one source, sometimes filters it by date or through
 * PaAct32, and hands it to the private Total or Count helpers. Those helpers reach column values
 * through Value, which yields null for a missing or null-named column, and Number, which turns any
 * value into a decimal or 0. Nothing is kept between calls, so each total enumerates its source
 * again.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Globalization;
using System.Linq;
using Row = System.Collections.Generic.Dictionary<string, object>;
using Rows = System.Collections.Generic.IEnumerable<System.Collections.Generic.Dictionary<string, object>>;

namespace Syvetix.EFP
{
    /// <summary>
    /// The base of a data provider that works out the totals and counts of IDataProvider itself, from the rows its
    /// subclass reads: a total sums a column's numbers, a count counts the rows where a column holds information (a
    /// bool that is true, a number above zero, a string with a value).
    /// </summary>
    public abstract class TotalMyselfDataProvider
    {
        public string ConnectionString { get; protected set; }
        public int SnapshotID { get; protected set; }

        /// <summary>
        /// The reader's current row as column name and value; NULL columns are left out, so a row joined with a table
        /// that has no match carries none of that table's columns.
        /// </summary>
        public Row GetDataFromSqlDataReader(SqlDataReader reader)
        {
            // The new dictionary uses the default case-sensitive key comparison, so column names
            // passed to the totals below must match the reader's names exactly: "LiabilityDate" is
            // found, "liabilitydate" is not.
            return GetDataFromSqlDataReaderAndPlaceInExistingDictionary(reader, new Row());
        }

        /// <summary>
        /// Adds the reader's current row to data, its values replacing those of the same names; NULL columns are left
        /// out. Returns data.
        /// </summary>
        public Row GetDataFromSqlDataReaderAndPlaceInExistingDictionary(SqlDataReader reader, Row data)
        {
            // The reader must already sit on a row, that is, Read returned true. Columns are
            // copied in ordinal order, so when a result has two columns of the same name the later
            // one wins. A column that is NULL here leaves any value data already had under that
            // name in place.
            for (int i = 0; i < reader.FieldCount; i++)
                if (!reader.IsDBNull(i))
                    data[reader.GetName(i)] = reader.GetValue(i);
            return data;
        }

        /// <summary>
        /// Implemented by the subclass. Every helper below enumerates the returned sequence once
        /// per call and keeps nothing, so a sequence that runs a query runs it again for each total
        /// or count asked for.
        /// </summary>
        public abstract Rows Companies { get; }
        public abstract Rows EParameters { get; }
        public abstract Rows Company940StateCreditReductions(string companyID);
        public abstract Rows Company940ScheduleRs(string companyID);
        public abstract Rows Employees(string companyID);
        public abstract Rows FederalEmployees(string companyID);
        public abstract Rows EmployeesForState(string companyID, string state);
        public abstract Rows EmployeesForLocal(string companyID, string state, string localCode, string municipalityCode = null);
        public abstract Rows EmployeesForLocalOther(string companyID, string state, string localCode, string municipalityCode, string taxType);
        public abstract Rows Worksites(string companyID);
        public abstract Rows Liabilities(string companyID, string jurisdiction, string type, string subType);
        public abstract Rows Payments(string companyID, string jurisdiction, string type, string subType);
        public abstract Rows PaymentHistories(string companyID, string jurisdiction, string type, string subType);
        public abstract Rows Vendors(string companyID);
        public abstract Rows Vendor1099Miscs(string companyID, string state);
        public abstract Rows Vendor1099Divs(string companyID, string state);
        public abstract Rows Vendor1099Ints(string companyID, string state);
        public abstract Rows Vendor1099Oids(string companyID, string state);
        public abstract Rows Vendor1099Patrs(string companyID, string state);
        public abstract Rows Vendor1099Bs(string companyID, string state);
        public abstract Rows Vendor1099Rs(string companyID, string state);
        public abstract Rows Vendor1099Ks(string companyID, string state);
        public abstract Rows VendorW2Gs(string companyID, string state);
        public abstract Rows Vendor1099Ss(string companyID);
        public abstract Rows Vendor1099Cs(string companyID);
        public abstract Rows Vendor1098s(string companyID);
        public abstract Rows Vendor1098Cs(string companyID);
        public abstract Rows Vendor1098Es(string companyID);
        public abstract Rows Vendor1098Ts(string companyID);
        public abstract Rows Vendor1042Ss(string companyID);
        public abstract Rows RecipientT4s(string companyID);
        public abstract Rows RecipientT4As(string companyID);
        public abstract Rows RecipientT5s(string companyID);

        /// <summary>The liabilities dated from startDate to endDate, both days included.</summary>
        public Rows LiabilitiesBetweenDates(string companyID, string jurisdiction, string type, string subType, DateTime startDate, DateTime endDate)
        {
            // Where is deferred: the liabilities are only read, and their dates only checked, when
            // the caller enumerates the result. Rows whose LiabilityDate is missing or not a
            // DateTime are dropped by Within.
            return Liabilities(companyID, jurisdiction, type, subType).Where(r => Within(r, "LiabilityDate", startDate, endDate));
        }

        /// <summary>The value of the e-parameter of that name as a number, 0 when there is none.</summary>
        public decimal GetEParameterDecimal(string name) { return Number(EParameter(name), "Value"); }

        /// <summary>True when the e-parameter of that name starts with T, X, Y or 1, as XmlToSqlSnapshot reads flags.</summary>
        public bool GetEParameterBoolean(string name)
        {
            // Convert.ToString gives an empty string for a missing parameter or value, so those
            // read as false. Trimming and upper-casing make " yes" true through its Y, while "0",
            // "no" and "false" are false.
            string value = Convert.ToString(Value(EParameter(name), "Value")).Trim().ToUpperInvariant();
            return value.Length > 0 && "TXY1".IndexOf(value[0]) >= 0;
        }

        /// <summary>
        /// These counts are of rows as the subclass returns them and look at no column, so a row
        /// whose columns were all NULL, an empty dictionary, still counts.
        /// </summary>
        public int TotalCompanies() { return Companies.Count(); }
        public int TotalEmployees(string companyID) { return Employees(companyID).Count(); }
        public int TotalFederalEmployees(string companyID) { return FederalEmployees(companyID).Count(); }
        public int TotalEmployeesForState(string companyID, string state) { return EmployeesForState(companyID, state).Count(); }
        public int TotalEmployeesForLocal(string companyID, string state, string localCode, string municipalityCode) { return EmployeesForLocal(companyID, state, localCode, municipalityCode).Count(); }
        public int TotalVendors(string companyID) { return Vendors(companyID).Count(); }
        public int TotalWorksites(string companyID) { return Worksites(companyID).Count(); }

        /// <summary>The employees hired or rehired from startDate to endDate, both days included.</summary>
        public int TotalNewHireEmployees(string companyID, DateTime startDate, DateTime endDate)
        {
            // An employee is counted once even when both dates fall in the range. One hired before
            // startDate and rehired within it counts through RehireDate.
            return Employees(companyID).Count(e => Within(e, "HireDate", startDate, endDate) || Within(e, "RehireDate", startDate, endDate));
        }

        /// <summary>
        /// Total adds each row's column as a number, and a missing or unparsable value adds 0, so
        /// an empty set or an unknown column gives 0 rather than an error.
        /// </summary>
        public decimal TotalFederalEmployeeColumn(string companyID, string column) { return Total(FederalEmployees(companyID), column); }
        /// <summary>
        /// Count counts the rows whose column passes HasInformation: over three rows holding true,
        /// 0 and " " the result is 1.
        /// </summary>
        public int CountFederalEmployeeColumn(string companyID, string column) { return Count(FederalEmployees(companyID), column); }
        public decimal TotalEmployeesForStateColumn(string companyID, string state, string column) { return Total(EmployeesForState(companyID, state), column); }

        /// <summary>The employees with information in column or, when given, in additionalColumn.</summary>
        public int CountEmployeesForStateColumn(string companyID, string state, string column, string additionalColumn = null)
        {
            // Both names go to Count as params, and a row is counted once if either column has
            // information. A null additionalColumn finds no value in any row, so the count is that
            // of column alone.
            return Count(EmployeesForState(companyID, state), column, additionalColumn);
        }

        public decimal TotalEmployeesForLocalColumn(string companyID, string state, string localCode, string municipalityCode, string column)
        {
            return Total(EmployeesForLocal(companyID, state, localCode, municipalityCode), column);
        }

        public int CountEmployeesForLocalColumn(string companyID, string state, string localCode, string municipalityCode, string column)
        {
            return Count(EmployeesForLocal(companyID, state, localCode, municipalityCode), column);
        }

        /// <summary>As TotalEmployeesForLocalColumn, but with no local code asked for, the PA Act 32 exempt locals are
        /// left out.</summary>
        public decimal TotalEmployeesForLocalPAColumn(string companyID, string state, string localCode, string municipalityCode, string column)
        {
            // The local rows pass through PaAct32 before totalling. The count version below uses
            // the same filter, so the total and the count cover the same employees.
            return Total(PaAct32(EmployeesForLocal(companyID, state, localCode, municipalityCode), localCode), column);
        }

        public int CountEmployeesForLocalPAColumn(string companyID, string state, string localCode, string municipalityCode, string column)
        {
            return Count(PaAct32(EmployeesForLocal(companyID, state, localCode, municipalityCode), localCode), column);
        }

        public decimal TotalEmployeesForLocalOtherColumn(string companyID, string state, string localCode, string municipalityCode, string taxType, string column)
        {
            return Total(EmployeesForLocalOther(companyID, state, localCode, municipalityCode, taxType), column);
        }

        public int CountEmployeesForLocalOtherColumn(string companyID, string state, string localCode, string municipalityCode, string taxType, string column)
        {
            return Count(EmployeesForLocalOther(companyID, state, localCode, municipalityCode, taxType), column);
        }

        public decimal Total940StateCreditReductionColumn(string companyID, string column) { return Total(Company940StateCreditReductions(companyID), column); }
        public int Count940StateCreditReductionColumn(string companyID, string column) { return Count(Company940StateCreditReductions(companyID), column); }
        public decimal Total940ScheduleRColumn(string companyID, string column) { return Total(Company940ScheduleRs(companyID), column); }
        public int Count940ScheduleRColumn(string companyID, string column) { return Count(Company940ScheduleRs(companyID), column); }

        /// <summary>A null subType totals every sub-type, as a null jurisdiction totals every jurisdiction.</summary>
        public decimal TotalLiability(string companyID, string jurisdiction, string type, string subType = null)
        {
            // Sums LiabilityAmount over whatever rows Liabilities returns for these arguments; a
            // row without that column adds 0.
            return Total(Liabilities(companyID, jurisdiction, type, subType), "LiabilityAmount");
        }

        public decimal TotalLiabilityBetweenDates(string companyID, string jurisdiction, string type, string subType, DateTime startDate, DateTime endDate)
        {
            // Dates are compared by day: a liability stamped late in the evening of endDate is
            // still included, and one with no LiabilityDate never is.
            return Total(LiabilitiesBetweenDates(companyID, jurisdiction, type, subType, startDate, endDate), "LiabilityAmount");
        }

        /// <summary>
        /// SubjectWages is summed over the same liability rows as TotalLiability, so for the same
        /// arguments both totals cover exactly the same set.
        /// </summary>
        public decimal TotalSubjectWages(string companyID, string jurisdiction, string type, string subType) { return Total(Liabilities(companyID, jurisdiction, type, subType), "SubjectWages"); }
        public decimal TotalPayment(string companyID, string jurisdiction, string type, string subType) { return Total(Payments(companyID, jurisdiction, type, subType), "PaymentAmount"); }

        public decimal TotalPaymentHistory(string companyID, string jurisdiction, string type, string subType = null)
        {
            return Total(PaymentHistories(companyID, jurisdiction, type, subType), "PaymentAmount");
        }

        /// <summary>The payments of the liabilities from startDate to endDate (LiabilityPaidThroughDate, the date
        /// EFileCreator matches a payment to its liability by).</summary>
        public decimal TotalPaymentHistoryBetweenDates(string companyID, string jurisdiction, string type, string subType, DateTime startDate, DateTime endDate)
        {
            // Rows without a DateTime LiabilityPaidThroughDate are left out. The filter runs
            // lazily, inside Total's single enumeration of the payment histories.
            return Total(PaymentHistories(companyID, jurisdiction, type, subType).Where(r => Within(r, "LiabilityPaidThroughDate", startDate, endDate)), "PaymentAmount");
        }

        /// <summary>
        /// Each of these counts whole rows for one form, whatever their columns hold. The Column
        /// variants below sum or count one column of the same rows.
        /// </summary>
        public int Total1099Miscs(string companyID, string state) { return Vendor1099Miscs(companyID, state).Count(); }
        public int Total1099Divs(string companyID, string state) { return Vendor1099Divs(companyID, state).Count(); }
        public int Total1099Ints(string companyID, string state) { return Vendor1099Ints(companyID, state).Count(); }
        public int Total1099Oids(string companyID, string state) { return Vendor1099Oids(companyID, state).Count(); }
        public int Total1099Patrs(string companyID, string state) { return Vendor1099Patrs(companyID, state).Count(); }
        public int Total1099Bs(string companyID, string state) { return Vendor1099Bs(companyID, state).Count(); }
        public int Total1099Rs(string companyID, string state) { return Vendor1099Rs(companyID, state).Count(); }
        public int Total1099Ks(string companyID, string state) { return Vendor1099Ks(companyID, state).Count(); }
        public int TotalW2Gs(string companyID, string state) { return VendorW2Gs(companyID, state).Count(); }
        public int Total1099Ss(string companyID) { return Vendor1099Ss(companyID).Count(); }
        public int Total1099Cs(string companyID) { return Vendor1099Cs(companyID).Count(); }
        public int Total1098s(string companyID) { return Vendor1098s(companyID).Count(); }
        public int Total1098Cs(string companyID) { return Vendor1098Cs(companyID).Count(); }
        public int Total1098Es(string companyID) { return Vendor1098Es(companyID).Count(); }
        public int Total1098Ts(string companyID) { return Vendor1098Ts(companyID).Count(); }
        public int Total1042Ss(string companyID) { return Vendor1042Ss(companyID).Count(); }
        public decimal Total1099MiscColumn(string companyID, string state, string column) { return Total(Vendor1099Miscs(companyID, state), column); }
        public decimal Total1099DivColumn(string companyID, string state, string column) { return Total(Vendor1099Divs(companyID, state), column); }
        public decimal Total1099IntColumn(string companyID, string state, string column) { return Total(Vendor1099Ints(companyID, state), column); }
        public decimal Total1099OidColumn(string companyID, string state, string column) { return Total(Vendor1099Oids(companyID, state), column); }
        public decimal Total1099PatrColumn(string companyID, string state, string column) { return Total(Vendor1099Patrs(companyID, state), column); }
        public decimal Total1099BColumn(string companyID, string state, string column) { return Total(Vendor1099Bs(companyID, state), column); }
        public decimal Total1099RColumn(string companyID, string state, string column) { return Total(Vendor1099Rs(companyID, state), column); }
        public decimal Total1099KColumn(string companyID, string state, string column) { return Total(Vendor1099Ks(companyID, state), column); }
        public decimal TotalW2GColumn(string companyID, string state, string column) { return Total(VendorW2Gs(companyID, state), column); }
        public decimal Total1099SColumn(string companyID, string column) { return Total(Vendor1099Ss(companyID), column); }
        public decimal Total1099CColumn(string companyID, string column) { return Total(Vendor1099Cs(companyID), column); }
        public decimal Total1098Column(string companyID, string column) { return Total(Vendor1098s(companyID), column); }
        public decimal Total1098CColumn(string companyID, string column) { return Total(Vendor1098Cs(companyID), column); }
        public decimal Total1098EColumn(string companyID, string column) { return Total(Vendor1098Es(companyID), column); }
        public decimal Total1098TColumn(string companyID, string column) { return Total(Vendor1098Ts(companyID), column); }
        public decimal Total1042SColumn(string companyID, string column) { return Total(Vendor1042Ss(companyID), column); }
        /// <summary>
        /// Counts the vendors of the form whose column has information, unlike the sum of
        /// Total1099MiscColumn: amounts 0, 12.5 and 3 give a count of 2 and a total of 15.5.
        /// </summary>
        public int Count1099MiscColumn(string companyID, string state, string column) { return Count(Vendor1099Miscs(companyID, state), column); }
        public int Count1099DivColumn(string companyID, string state, string column) { return Count(Vendor1099Divs(companyID, state), column); }
        public int Count1099IntColumn(string companyID, string state, string column) { return Count(Vendor1099Ints(companyID, state), column); }

        /// <summary>
        /// The recipient forms take no state. Each form has a row count, a column sum and a count
        /// of rows with information, all over the same rows.
        /// </summary>
        public int TotalRecipientT4s(string companyID) { return RecipientT4s(companyID).Count(); }
        public int TotalRecipientT4As(string companyID) { return RecipientT4As(companyID).Count(); }
        public int TotalRecipientT5s(string companyID) { return RecipientT5s(companyID).Count(); }
        public decimal TotalRecipientT4Column(string companyID, string column) { return Total(RecipientT4s(companyID), column); }
        public decimal TotalRecipientT4AColumn(string companyID, string column) { return Total(RecipientT4As(companyID), column); }
        public decimal TotalRecipientT5Column(string companyID, string column) { return Total(RecipientT5s(companyID), column); }
        public int CountRecipientT4Column(string companyID, string column) { return Count(RecipientT4s(companyID), column); }
        public int CountRecipientT4AColumn(string companyID, string column) { return Count(RecipientT4As(companyID), column); }
        public int CountRecipientT5Column(string companyID, string column) { return Count(RecipientT5s(companyID), column); }

        /// <summary>True when the row's column holds the value; a null or empty value matches every row.</summary>
        protected static bool Matches(Row row, string column, string value)
        {
            // Both sides are compared as invariant text, case-sensitively. An int 5 matches "5",
            // but a decimal stored as 5.00 converts to "5.00" and does not.
            return string.IsNullOrEmpty(value) || Convert.ToString(Value(row, column), CultureInfo.InvariantCulture) == value;
        }

        /// <summary>True when the row's column holds information: a bool that is true, a number above zero, a string
        /// with a value.</summary>
        protected static bool HasInformation(Row row, string column)
        {
            // The runtime type decides the test, and a string is never parsed, so the string "0"
            // counts as information while the number 0 does not. A DateTime, a missing value or a
            // null falls through to Number, gets 0, and counts as no information.
            object value = Value(row, column);
            if (value is bool)
                return (bool)value;
            if (value is string)
                return value.ToString().Trim().Length > 0;
            return Number(row, column) > 0;
        }

        static object Value(Row row, string column)
        {
            object value;
            // A null column name returns null without a lookup, since Dictionary throws on a null
            // key. This is what lets Count be given an absent additionalColumn.
            return column != null && row.TryGetValue(column, out value) ? value : null;
        }

        static decimal Number(Row row, string column)
        {
            decimal number;
            // The value goes to invariant text and is parsed back with NumberStyles.Any. Numbers
            // and strings such as "1,234.50" or "(12)" give 1234.50 and -12. Null, bools, dates,
            // other text, and a double beyond decimal's range all give 0.
            return decimal.TryParse(Convert.ToString(Value(row, column), CultureInfo.InvariantCulture), NumberStyles.Any, CultureInfo.InvariantCulture, out number) ? number : 0;
        }

        static decimal Total(Rows rows, string column) { return rows.Sum(r => Number(r, column)); }
        /// <summary>
        /// Any stops at the first listed column with information, so each row adds at most 1 to the
        /// count.
        /// </summary>
        static int Count(Rows rows, params string[] columns) { return rows.Count(r => columns.Any(c => HasInformation(r, c))); }

        static bool Within(Row row, string column, DateTime startDate, DateTime endDate)
        {
            object value = Value(row, column);
            // Only DateTime values qualify, and only their Date parts are compared. With startDate
            // on the 1st at 09:00 and endDate on the 31st at 00:00, rows at 08:00 on the 1st and
            // 18:00 on the 31st are both inside. A startDate after endDate lets no row through.
            return value is DateTime && ((DateTime)value).Date >= startDate.Date && ((DateTime)value).Date <= endDate.Date;
        }

        /// <summary>
        /// Picks the first e-parameter whose Name equals name as invariant text. When none matches,
        /// an empty row is returned, so callers read Value as missing rather than meeting null.
        /// </summary>
        Row EParameter(string name) { return EParameters.FirstOrDefault(p => Matches(p, "Name", name)) ?? new Row(); }

        static Rows PaAct32(Rows rows, string localCode)
        {
            // Passes localCode, with two null arguments, to LoopingMethodHelper.Act32, which
            // decides which rows remain.
            return LoopingMethodHelper.Act32(rows, localCode, null, null);
        }
    }
}
