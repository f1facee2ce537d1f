/*
 * Maps parent entity names to the snapshot tables whose data provider fields belong to them, and
 * answers column, type and order lookups over the field list fetched from the web service. The
 * field list and the mapping are each built on first access and then kept in static fields, so
 * every later call shares the same data. GetAvailableColumnsFor and GetTypeFor filter fields
 * through the table mapping, while GetOrderFor matches a field's loop name instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Syvetix.EFP.EFPCommon.EFPWebServiceSpace;
using Syvetix.EFP.EFPCommon;


namespace Syvetix.EFP
{
    public class ParentDataMapping
    {

        /// <summary>
        /// Stays null until DataProviderFields is first read, and is then reused for the rest of
        /// the process.
        /// </summary>
        private static List<DataProviderField> _dataProviderFields;
        public static List<DataProviderField> DataProviderFields
        {
            get
            {
                if (_dataProviderFields == null)
                {
                    // This is a single web service call whose result is kept as a list, so fields
                    // added on the service later are not picked up.
                    _dataProviderFields = EFPWebService.Client.GetAllDataProviderFields().ToList();
                }

                return _dataProviderFields;
            }
        }

        public static List<string> GetAvailableColumnsFor(string parentEntityName)
        {
            List<string> tableMapping = new List<string>();
            // An unknown parent entity name keeps the empty list, so no field matches and the
            // result is an empty list. A null name makes the dictionary lookup throw.
            if (ParentEntitySnapshotTableMapping.ContainsKey(parentEntityName))
            {
                tableMapping = ParentEntitySnapshotTableMapping[parentEntityName];
            }

            // For example, "Vendor1099DIV" maps to ESP_Vendors and ESP_Vendor1099Divs, so the
            // names of fields in either table are returned in the service's order. A name found in
            // both tables appears twice.
            return DataProviderFields.Where(f => tableMapping.Contains(f.SqlDataProviderTableName)).Select(s => s.Name).ToList();
        }

        public static string GetTypeFor(string parentEntityName, string fieldName)
        {
            List<string> tableMapping = new List<string>();
            if (ParentEntitySnapshotTableMapping.ContainsKey(parentEntityName))
            {
                tableMapping = ParentEntitySnapshotTableMapping[parentEntityName];
            }

            // If the field name exists in more than one mapped table, the first match in the
            // service's list order decides the type.
            DataProviderField currentField = DataProviderFields.FirstOrDefault(f => tableMapping.Contains(f.SqlDataProviderTableName) && f.Name == fieldName);

            if (currentField != null && currentField.DataType != null)
            {
                return currentField.DataType;
            }
            // An unknown entity, an unknown field, or a field with a null DataType all fall back
            // to "System.String".
            return "System.String";
        }

        public static int GetOrderFor(string parentEntityName, string fieldName)
        {
            // This compares DataProviderLoop with the entity name directly rather than going
            // through the table mapping. An entity with no mapped tables, such as "State", can
            // therefore still get an order here.
            DataProviderField currentField = DataProviderFields.FirstOrDefault(f => f.DataProviderLoop == parentEntityName && f.Name == fieldName);

            if (currentField != null)
            {
                return currentField.OrderBy;
            }
           
            // Zero is returned when no field matches the loop and name.
            return 0;
        }

        private static Dictionary<string, List<string>> _parentEntitySnapshotTableMapping;
        /// <summary>
        /// "State" maps to an empty list, so column lookups for it return nothing and type lookups
        /// return the string default.
        /// </summary>
        private static Dictionary<string, List<string>> ParentEntitySnapshotTableMapping
        {
            get
            {
                if (_parentEntitySnapshotTableMapping == null)
                {
                    // Each entity lists its base table and then its extra tables. For example,
                    // LocalCompanies has every StateCompanies table plus ESP_CompanyLocalW2Infos.
                    // Keys use the default comparer, so lookups are case-sensitive.
                    _parentEntitySnapshotTableMapping = new Dictionary<string, List<string>>
            {
                {"Companies", new List<string> {"ESP_Companies", "ESP_Company941Infos", "ESP_Company940Infos", "ESP_Company8027Infos", "ESP_CompanyFederalW2Infos", "ESP_CompanyNewHireInfos"}},
                {"CanadaCompanies", new List<string> {"ESP_Companies", "ESP_CompanyCanadaInfos"}},
                {"StateCompanies", new List<string>{"ESP_Companies", "ESP_Company941Infos", "ESP_Company940Infos", "ESP_Company8027Infos", "ESP_CompanyFederalW2Infos", "ESP_CompanyNewHireInfos", "ESP_CompanyStateW2Infos", "ESP_CompanySutaInfos"}},
                {"LocalCompanies", new List<string>{"ESP_Companies", "ESP_Company941Infos", "ESP_Company940Infos", "ESP_Company8027Infos", "ESP_CompanyFederalW2Infos", "ESP_CompanyNewHireInfos", "ESP_CompanyStateW2Infos", "ESP_CompanySutaInfos", "ESP_CompanyLocalW2Infos"}},
                {"StateCreditReductions", new List<string>{"ESP_Company940StateCreditReductions"} },
                {"ScheduleRs", new List<string>{"ESP_Company940ScheduleRs"}},
                {"Liabilities", new List<string>{"ESP_Liabilities"}},
                {"PaymentHistories", new List<string>{"ESP_PaymentHistories"}},
                {"Worksites", new List<string>{"ESP_Worksites"}},
                {"State", new List<string>()},
                {"Employees",new List<string>{"ESP_Employees", "ESP_FederalW2s"}},
                {"StateEmployees", new List<string>{"ESP_Employees", "ESP_FederalW2s", "ESP_StateW2s", "ESP_Sutas", "ESP_StateOthers"}},
                {"LocalEmployees", new List<string>{"ESP_Employees", "ESP_FederalW2s", "ESP_StateW2s", "ESP_Sutas", "ESP_StateOthers", "ESP_LocalW2s", "ESP_LocalOthers"}},
                {"Vendor", new List<string>{"ESP_Vendors"}},
                {"Vendor1099MISC", new List<string>{"ESP_Vendors", "ESP_Vendor1099Miscs"}},
                {"Vendor1099DIV", new List<string>{"ESP_Vendors", "ESP_Vendor1099Divs"}},
                {"Vendor1099INT", new List<string>{"ESP_Vendors", "ESP_Vendor1099Ints"}},
                {"Vendor1099OID", new List<string>{"ESP_Vendors", "ESP_Vendor1099Oids"}},
                {"Vendor1099PATR", new List<string>{"ESP_Vendors", "ESP_Vendor1099Patrs"}},
                {"Vendor1099B", new List<string>{"ESP_Vendors", "ESP_Vendor1099Bs"}},
                {"Vendor1099K", new List<string>{"ESP_Vendors", "ESP_Vendor1099Ks"}},
                {"Vendor1099R", new List<string>{"ESP_Vendors", "ESP_Vendor1099Rs"}},
                {"Vendor1099S", new List<string>{"ESP_Vendors", "ESP_Vendor1099Ss"}},
                {"Vendor1098C", new List<string>{"ESP_Vendors", "ESP_Vendor1098Cs"}},
                {"Vendor1098E", new List<string>{"ESP_Vendors", "ESP_Vendor1098Es"}},
                {"Vendor1098T", new List<string>{"ESP_Vendors", "ESP_Vendor1098Ts"}},
                {"VendorW2G", new List<string>{"ESP_Vendors", "ESP_VendorW2Gs"}},
                {"Vendor1042S", new List<string>{"ESP_Vendors", "ESP_Vendor1042Ss"}},
                {"Recipients", new List<string>{"ESP_Recipients"}}
            };
                }

                return _parentEntitySnapshotTableMapping;
            }
        }
    }
}
