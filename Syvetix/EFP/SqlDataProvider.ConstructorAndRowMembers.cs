/*
 * Lookups hand their arguments to Read as column/value pairs, which filters the rows a procedure
 * returned for the provider's snapshot; the rest go through Get* methods backed by the keyed
 * caches declared below. The constructor only stores the connection string and snapshot ID, so no
 * database work happens until the first lookup. Lookups can be called in any order: each procedure
 * is queried the first time any lookup needs it, and every later lookup on that procedure filters
 * the kept rows.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using Row = System.Collections.Generic.Dictionary<string, object>;
using Rows = System.Collections.Generic.IEnumerable<System.Collections.Generic.Dictionary<string, object>>;

namespace Syvetix.EFP
{
    /// <summary>
    /// Reads one snapshot of the ESP tables (Syvetix/EFP/ESPSnapshot.sql) through its ESP_Get* procedures. Each
    /// procedure is run once for the whole snapshot, its filters left at their NULL defaults, and its rows are kept for
    /// the provider's life; a lookup picks the kept rows, a null or empty argument matching all of them.
    /// </summary>
    public partial class SqlDataProvider
    {
        /// <summary>
        /// These keyed caches have no initializer here, so they hold null until something assigns
        /// them; unlike them, the string-keyed caches below are created with the object.
        /// </summary>
        private Dictionary<CompanyStateKey, List<Row>> _companies940CreditReductionCache, _companyWorkersCompensationCache;
        private Dictionary<CompanyClientKey, List<Row>> _companies940ScheduleRCache;
        private Dictionary<CompanyEmployeeKey, List<Row>> _federalEmployeeCache;
        private Dictionary<CompanyEmployeeStateKey, List<Row>> _employeeForStateCache;
        private Dictionary<CompanyVendorStateKey, List<Row>> _vendor1099BCache, _vendorW2GCache;
        private Dictionary<CompanyVendorKey, List<Row>> _vendor1099sCache, _vendor1098CsCache, _vendor1098EsCache, _vendor1098TsCache, _vendor1042SsCache;
        private readonly Dictionary<string, List<Row>> _recipientsCache = new Dictionary<string, List<Row>>(), _recipientT4sCache = new Dictionary<string, List<Row>>(),
            _recipientT4AsCache = new Dictionary<string, List<Row>>(), _recipientT5sCache = new Dictionary<string, List<Row>>();
        private readonly Dictionary<string, List<Row>> _rowsCache = new Dictionary<string, List<Row>>();

        /// <summary>
        /// Nothing is opened or read here; a bad connection string or snapshot ID surfaces only at
        /// the first lookup.
        /// </summary>
        public SqlDataProvider(string connectionString, int snapshotID)
        {
            this.ConnectionString = connectionString;
            this.SnapshotID = snapshotID;
        }

        /// <summary>
        /// Each read of this property re-enumerates the kept rows with no filter pairs, so it
        /// yields every cached company row.
        /// </summary>
        public override Rows Companies { get { return Read("ESP_GetCompanies"); } }
        public override Rows EParameters { get { return Read("ESP_GetParametersAndValues"); } }
        public Rows CompaniesForCanada { get { return Read("ESP_GetCompaniesForCanada"); } }
        /// <summary>
        /// ToList builds a new list on each call, but its elements are the same cached row
        /// dictionaries.
        /// </summary>
        public List<Row> CompaniesForState(string state) { return Read("ESP_GetCompaniesForState", "State", state).ToList(); }
        public Rows CompaniesForLocal(string state, string localCode = null) { return Read("ESP_GetCompaniesForLocal", "State", state, "LocalCode", localCode); }
        /// <summary>
        /// Keeps the companies for which HasInformation finds "IsSubmitter"; it uses the Companies
        /// rows, so it shares their cached procedure.
        /// </summary>
        public Rows Submitter { get { return Companies.Where(IsSubmitter); } }
        public Rows SubmitterForCanada { get { return CompaniesForCanada.Where(IsSubmitter); } }
        public Rows SubmitterForState(string state) { return CompaniesForState(state).Where(IsSubmitter); }
        public Rows SubmitterForLocal(string state, string localCode) { return CompaniesForLocal(state, localCode).Where(IsSubmitter); }
        public override Rows Company940StateCreditReductions(string companyID) { return GetCompanies940CreditReductions(companyID); }
        public override Rows Company940ScheduleRs(string companyID) { return GetCompanies940ScheduleRs(companyID); }

        /// <summary>
        /// Employees and FederalEmployees read the same rows, so the two give identical results.
        /// </summary>
        public override Rows Employees(string companyID) { return GetFederalEmployees(companyID); }
        public override Rows FederalEmployees(string companyID) { return GetFederalEmployees(companyID); }
        /// <summary>
        /// All turns "" into null, so an empty state and a null state reach
        /// GetEmployeeForStateDetails as the same request for all states.
        /// </summary>
        public override Rows EmployeesForState(string companyID, string state) { return GetEmployeeForStateDetails(companyID, null, All(state)); }
        public Rows EmployeeForState(string companyID, string employeeID, string state) { return GetEmployeeForStateDetails(companyID, employeeID, All(state)); }

        /// <summary>
        /// Passing a null employeeID leaves EmployeeID unfiltered, so every employee's local rows
        /// for the state, local and municipality are returned.
        /// </summary>
        public override Rows EmployeesForLocal(string companyID, string state, string localCode, string municipalityCode = null)
        {
            return EmployeeForLocal(companyID, null, state, localCode, municipalityCode);
        }

        public Rows EmployeeForLocal(string companyID, string employeeID, string state, string localCode, string municipalityCode)
        {
            // Five pairs are matched against each row; any of them left null or empty drops that
            // condition, so EmployeeForLocal(c, null, "NY", null, null) gives all of company c's
            // NY local rows.
            return Read("ESP_GetEmployeesLocalW2s", "CompanyID", companyID, "EmployeeID", employeeID, "State", state, "LocalCode", localCode, "MunicipalityCode", municipalityCode);
        }

        public override Rows EmployeesForLocalOther(string companyID, string state, string localCode, string municipalityCode, string taxType)
        {
            return EmployeeForLocalOther(companyID, null, state, localCode, municipalityCode, taxType);
        }

        public Rows EmployeeForLocalOther(string companyID, string employeeID, string state, string localCode, string municipalityCode, string taxType)
        {
            return Read("ESP_GetEmployeesLocalOthers", "CompanyID", companyID, "EmployeeID", employeeID, "State", state, "LocalCode", localCode,
                "MunicipalityCode", municipalityCode, "TaxType", taxType);
        }

        /// <summary>
        /// Liabilities, Payments and PaymentHistories all filter on CompanyID, Jurisdiction, Type
        /// and SubType through Tax and differ only in the procedure read.
        /// </summary>
        public override Rows Worksites(string companyID) { return Read("ESP_GetWorksites", "CompanyID", companyID); }
        public override Rows Liabilities(string companyID, string jurisdiction, string type, string subType) { return Tax("ESP_GetLiabilities", companyID, jurisdiction, type, subType); }
        public override Rows Payments(string companyID, string jurisdiction, string type, string subType) { return Tax("ESP_GetPayments", companyID, jurisdiction, type, subType); }
        public override Rows PaymentHistories(string companyID, string jurisdiction, string type, string subType) { return Tax("ESP_GetPaymentHistories", companyID, jurisdiction, type, subType); }

        public override Rows Vendors(string companyID) { return Read("ESP_GetVendors", "CompanyID", companyID); }
        public override Rows Vendor1099Miscs(string companyID, string state) { return Read("ESP_GetVendor1099Miscs", "CompanyID", companyID, "State", state); }
        public override Rows Vendor1099Divs(string companyID, string state) { return Read("ESP_GetVendor1099Divs", "CompanyID", companyID, "State", state); }
        public override Rows Vendor1099Ints(string companyID, string state) { return Read("ESP_GetVendor1099Ints", "CompanyID", companyID, "State", state); }
        public override Rows Vendor1099Oids(string companyID, string state) { return Read("ESP_GetVendor1099Oids", "CompanyID", companyID, "State", state); }
        public override Rows Vendor1099Patrs(string companyID, string state) { return Read("ESP_GetVendor1099Patrs", "CompanyID", companyID, "State", state); }
        /// <summary>
        /// Only the 1099-B and W-2G lookups normalize state with All before their keyed caches; the
        /// Read-based ones pass state as given because Read already treats empty like null.
        /// </summary>
        public override Rows Vendor1099Bs(string companyID, string state) { return GetVendor1099Bs(companyID, All(state)); }
        public override Rows Vendor1099Rs(string companyID, string state) { return Read("ESP_GetVendor1099Rs", "CompanyID", companyID, "State", state); }
        public override Rows Vendor1099Ks(string companyID, string state) { return Read("ESP_GetVendor1099Ks", "CompanyID", companyID, "State", state); }
        public override Rows VendorW2Gs(string companyID, string state) { return GetVendorW2Gs(companyID, All(state)); }
        public override Rows Vendor1099Ss(string companyID) { return GetVendor1099s(companyID); }
        public override Rows Vendor1099Cs(string companyID) { return Read("ESP_GetVendor1099Cs", "CompanyID", companyID); }
        public override Rows Vendor1098s(string companyID) { return Read("ESP_GetVendor1098s", "CompanyID", companyID); }
        public override Rows Vendor1098Cs(string companyID) { return GetVendor1098Cs(companyID); }
        public override Rows Vendor1098Es(string companyID) { return GetVendor1098Es(companyID); }
        public override Rows Vendor1098Ts(string companyID) { return GetVendor1098Ts(companyID); }
        public override Rows Vendor1042Ss(string companyID) { return GetVendor1042Ss(companyID); }
        public override Rows RecipientT4s(string companyID) { return GetRecipientT4s(companyID); }
        public override Rows RecipientT4As(string companyID) { return GetRecipientT4As(companyID); }
        public override Rows RecipientT5s(string companyID) { return GetRecipientT5s(companyID); }

        /// <summary>
        /// A company counts as a submitter only when HasInformation finds its "IsSubmitter" column.
        /// </summary>
        static bool IsSubmitter(Row company) { return HasInformation(company, "IsSubmitter"); }

        /// <summary>An empty state means all, as null does for the cached lookups' keys.</summary>
        static string All(string state) { return string.IsNullOrEmpty(state) ? null : state; }

        Rows Tax(string procedure, string companyID, string jurisdiction, string type, string subType)
        {
            return Read(procedure, "CompanyID", companyID, "Jurisdiction", jurisdiction, "Type", type, "SubType", subType);
        }

        /// <summary>
        /// The rows of the procedure whose columns hold the given values (column, value, column, value, ...); a null
        /// or empty value matches every row, as a null part of a CachingKey does.
        /// </summary>
        Rows Read(string procedure, params string[] filter)
        {
            // On the first call for a procedure the whole snapshot result is loaded; later calls
            // skip the database entirely.
            if (!_rowsCache.ContainsKey(procedure))
            {
                // Rows are collected into a local list and stored only after the reader finishes,
                // so a failure part-way leaves no cache entry and the next call queries again.
                List<Row> rows = new List<Row>();
                using (SqlConnection conn = new SqlConnection(this.ConnectionString))
                {
                    conn.Open();
                    using (SqlCommand cmd = new SqlCommand(procedure, conn))
                    {
                        cmd.CommandType = CommandType.StoredProcedure;
                        cmd.Parameters.AddWithValue("@SnapshotID", this.SnapshotID);
                        using (SqlDataReader rdr = cmd.ExecuteReader())
                            while (rdr.Read())
                                rows.Add(GetDataFromSqlDataReader(rdr));
                    }
                }
                // From here on the procedure's rows are fixed for the provider's life; changes
                // made to the database afterwards are not seen.
                _rowsCache[procedure] = rows;
            }
            // The filter array is read as pairs: with ("CompanyID", "C1", "State", "OH") the range
            // is 0..1 and a row must match both CompanyID=C1 and State=OH; with no filter the
            // range is empty, All returns true and every row passes; an odd trailing element is
            // ignored by the integer division. The result is lazy and yields the cached
            // dictionaries themselves, so a caller that writes into a row changes what later
            // lookups return.
            return _rowsCache[procedure].Where(r => Enumerable.Range(0, filter.Length / 2).All(i => Matches(r, filter[2 * i], filter[2 * i + 1])));
        }
    }
}
