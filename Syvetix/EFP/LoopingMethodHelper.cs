using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Row = System.Collections.Generic.Dictionary<string, object>;
using Rows = System.Collections.Generic.IEnumerable<System.Collections.Generic.Dictionary<string, object>>;

namespace Syvetix.EFP
{
    /// <summary>
    /// The rows of EFileCreator's loops that take more than one call to the provider. A row made of others is a new
    /// dictionary, so the provider's own rows stay as they are.
    /// </summary>
    public static class LoopingMethodHelper
    {
        /// <summary>
        /// The PA locals outside Act 32's combined reports: 005122 (Philadelphia, which files on its own) and 004508
        /// (Berea-Employer, not subject to Act 32), as EFileCreator's combined Act 32 totals name them.
        /// </summary>
        public static readonly IEnumerable<string> PaAct32ExemptLocals = new[] { "005122", "004508" };

        /// <summary>The employees hired or rehired from StartDate to EndDate, both days included.</summary>
        public static Rows ForEachNewHireEmployee(IDataProvider dataProvider, string companyID, DateTime StartDate, DateTime EndDate)
        {
            return dataProvider.Employees(companyID).Where(e => new[] { "HireDate", "RehireDate" }
                .Any(c => e.ContainsKey(c) && e[c] is DateTime && ((DateTime)e[c]).Date >= StartDate.Date && ((DateTime)e[c]).Date <= EndDate.Date));
        }

        /// <summary>
        /// The employees' PA local rows, one per employee and local: of LocalCode, or with none given of every local
        /// but the exempt ones; with a WorksiteID, only the employees of that worksite (their WorksiteID).
        /// </summary>
        public static Rows ForEachLocalCombinedPaAct32Employee(IDataProvider dataProvider, string companyID, string LocalCode, string MunicipalityCode, string WorksiteID)
        {
            return Act32(dataProvider.EmployeesForLocal(companyID, "PA", LocalCode, MunicipalityCode), LocalCode, "WorksiteID", WorksiteID);
        }

        /// <summary>As ForEachLocalCombinedPaAct32Employee, with the worksite the local row carries (lWorksiteID, the employee's WorksiteID).</summary>
        public static Rows ForEachLocalCombinedPaAct32Employee2(IDataProvider dataProvider, string companyID, string LocalCode, string MunicipalityCode, string WorksiteID)
        {
            return Act32(dataProvider.EmployeesForLocal(companyID, "PA", LocalCode, MunicipalityCode), LocalCode, "lWorksiteID", WorksiteID);
        }

        /// <summary>As ForEachLocalCombinedPaAct32Employee, for the local-other rows of TaxType.</summary>
        public static Rows ForEachLocalOtherCombinedPaAct32Employee(IDataProvider dataProvider, string companyID, string LocalCode, string MunicipalityCode, string TaxType, string WorksiteID)
        {
            return Act32(dataProvider.EmployeesForLocalOther(companyID, "PA", LocalCode, MunicipalityCode, TaxType), LocalCode, "WorksiteID", WorksiteID);
        }

        /// <summary>As ForEachLocalOtherCombinedPaAct32Employee, with the worksite the local-other row carries (oWorksiteID, the employee's WorksiteID).</summary>
        public static Rows ForEachLocalOtherCombinedPaAct32Employee2(IDataProvider dataProvider, string companyID, string LocalCode, string MunicipalityCode, string TaxType, string WorksiteID)
        {
            return Act32(dataProvider.EmployeesForLocalOther(companyID, "PA", LocalCode, MunicipalityCode, TaxType), LocalCode, "oWorksiteID", WorksiteID);
        }

        /// <summary>
        /// One row for each employee with NY state information: the state row with the amounts of the employee's NY
        /// locals (the columns named ...Local...) summed into it.
        /// </summary>
        public static Rows ForEachSpecialForNyUnemploymentWithholding(IDataProvider dataProvider, string companyID)
        {
            foreach (Row state in dataProvider.EmployeesForState(companyID, "NY"))
            {
                var row = new Row(state);
                foreach (Row local in dataProvider.EmployeeForLocal(companyID, state.GetString("EmployeeID"), "NY", null, null))
                    foreach (var column in local.Where(c => c.Value is decimal && c.Key.Contains("Local")))
                        row[column.Key] = (row.ContainsKey(column.Key) ? (decimal)row[column.Key] : 0m) + (decimal)column.Value;
                yield return row;
            }
        }

        /// <summary>
        /// For an annual state withholding file with local information: each employee's state row joined with each of
        /// its locals in that state (of LocalCode when given), the state row alone when the employee has no local and
        /// no LocalCode is asked for, and the local rows of employees with no state row there (reciprocity). An empty
        /// State takes every state.
        /// </summary>
        public static Rows ForEachSpecialStateAnnualWithholdingWithLocalInfo(IDataProvider dataProvider, string companyID, string State, string LocalCode)
        {
            var states = dataProvider.EmployeesForState(companyID, State).ToList();
            foreach (Row state in states)
            {
                var locals = dataProvider.EmployeeForLocal(companyID, state.GetString("EmployeeID"), state.GetString("State"), LocalCode, null).ToList();
                if (locals.Count == 0 && string.IsNullOrEmpty(LocalCode))
                    yield return new Row(state);
                foreach (Row local in locals)
                    yield return local.Aggregate(new Row(state), (row, column) => { row[column.Key] = column.Value; return row; });
            }
            foreach (Row local in dataProvider.EmployeesForLocal(companyID, State, LocalCode))
                if (!states.Any(s => s.GetString("EmployeeID") == local.GetString("EmployeeID") && s.GetString("State") == local.GetString("State")))
                    yield return new Row(local);
        }

        /// <summary>
        /// For Cincinnati's annual reconciliation: the OH and KY local rows as ForEachSpecialStateAnnualWithholdingWithLocalInfo
        /// gives them, each with SpecialCode, its state followed by its local code (e.g. "OHCINCINNATI").
        /// </summary>
        public static Rows ForEachSpecialCincinnatiAnnualWithholdingWithLocalInfo(IDataProvider dataProvider, string companyID)
        {
            return new[] { "OH", "KY" }.SelectMany(s => ForEachSpecialStateAnnualWithholdingWithLocalInfo(dataProvider, companyID, s, null))
                .Where(r => !string.IsNullOrEmpty(r.GetString("LocalCode")))
                .Select(r => { r["SpecialCode"] = r.GetString("State") + r.GetString("LocalCode"); return r; });
        }

        public static Rows ForEach1099Misc(IDataProvider dataProvider, string companyID, string State) { return dataProvider.Vendor1099Miscs(companyID, State); }
        public static Rows ForEach1099Div(IDataProvider dataProvider, string companyID, string State) { return dataProvider.Vendor1099Divs(companyID, State); }
        public static Rows ForEach1099Int(IDataProvider dataProvider, string companyID, string State) { return dataProvider.Vendor1099Ints(companyID, State); }
        public static Rows ForEach1099Oid(IDataProvider dataProvider, string companyID, string State) { return dataProvider.Vendor1099Oids(companyID, State); }
        public static Rows ForEach1099Patr(IDataProvider dataProvider, string companyID, string State) { return dataProvider.Vendor1099Patrs(companyID, State); }
        public static Rows ForEach1099B(IDataProvider dataProvider, string companyID, string State) { return dataProvider.Vendor1099Bs(companyID, State); }
        public static Rows ForEach1099R(IDataProvider dataProvider, string companyID, string State) { return dataProvider.Vendor1099Rs(companyID, State); }
        public static Rows ForEach1099K(IDataProvider dataProvider, string companyID, string State) { return dataProvider.Vendor1099Ks(companyID, State); }
        public static Rows ForEachW2G(IDataProvider dataProvider, string companyID, string State) { return dataProvider.VendorW2Gs(companyID, State); }
        public static Rows ForEach1099S(IDataProvider dataProvider, string companyID) { return dataProvider.Vendor1099Ss(companyID); }
        public static Rows ForEach1099C(IDataProvider dataProvider, string companyID) { return dataProvider.Vendor1099Cs(companyID); }
        public static Rows ForEach1098(IDataProvider dataProvider, string companyID) { return dataProvider.Vendor1098s(companyID); }
        public static Rows ForEach1098C(IDataProvider dataProvider, string companyID) { return dataProvider.Vendor1098Cs(companyID); }
        public static Rows ForEach1098E(IDataProvider dataProvider, string companyID) { return dataProvider.Vendor1098Es(companyID); }
        public static Rows ForEach1098T(IDataProvider dataProvider, string companyID) { return dataProvider.Vendor1098Ts(companyID); }
        public static Rows ForEach1042S(IDataProvider dataProvider, string companyID) { return dataProvider.Vendor1042Ss(companyID); }
        public static Rows ForEachCanadaT4(IDataProvider dataProvider, string companyID) { return dataProvider.RecipientT4s(companyID); }
        public static Rows ForEachCanadaT4A(IDataProvider dataProvider, string companyID) { return dataProvider.RecipientT4As(companyID); }
        public static Rows ForEachCanadaT5(IDataProvider dataProvider, string companyID) { return dataProvider.RecipientT5s(companyID); }

        /// <summary>
        /// The company's worksites where an employee of ForEachLocalCombinedPaAct32Employee (of localCode) works
        /// (WorksiteID) with a positive value in column1 or column2.
        /// </summary>
        public static Rows ForEachPAAct32Worksite(IDataProvider dataProvider, string companyID, string column1, string column2, string localCode)
        {
            return Worksites(dataProvider, companyID, ForEachLocalCombinedPaAct32Employee(dataProvider, companyID, localCode, null, null), column1, column2, "WorksiteID");
        }

        /// <summary>As ForEachPAAct32Worksite, with the worksites of the local rows themselves (lWorksiteID).</summary>
        public static Rows ForEachPAAct32Worksite2(IDataProvider dataProvider, string companyID, string column1, string column2, string localCode)
        {
            return Worksites(dataProvider, companyID, ForEachLocalCombinedPaAct32Employee(dataProvider, companyID, localCode, null, null), column1, column2, "lWorksiteID");
        }

        /// <summary>As ForEachPAAct32Worksite, for the local-other rows (local services tax) of taxType.</summary>
        public static Rows ForEachPALSTWorksite(IDataProvider dataProvider, string companyID, string column1, string column2, string localCode, string taxType)
        {
            return Worksites(dataProvider, companyID, ForEachLocalOtherCombinedPaAct32Employee(dataProvider, companyID, localCode, null, taxType, null), column1, column2, "WorksiteID");
        }

        internal static Rows Act32(Rows rows, string localCode, string worksiteColumn, string worksiteID)
        {
            return rows.Where(r => (!string.IsNullOrEmpty(localCode) || !PaAct32ExemptLocals.Contains(r.GetString("LocalCode")))
                && (string.IsNullOrEmpty(worksiteID) || r.GetString(worksiteColumn) == worksiteID));
        }

        static Rows Worksites(IDataProvider dataProvider, string companyID, Rows employees, string column1, string column2, string worksiteColumn)
        {
            var worksites = new HashSet<string>(employees.Where(e => Positive(e, column1) || Positive(e, column2)).Select(e => e.GetString(worksiteColumn)));
            return dataProvider.Worksites(companyID).Where(w => worksites.Contains(w.GetString("WorksiteID")));
        }

        static bool Positive(Row row, string column)
        {
            return column != null && row.ContainsKey(column) && Convert.ToDecimal(row[column] ?? 0m, CultureInfo.InvariantCulture) > 0;
        }
    }
}
