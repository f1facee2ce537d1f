using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Reflection;

namespace Syvetix.EFP
{
    /// <summary>
    /// A key of SqlDataProvider's caches: its parts are the string properties of the subclass, each read from the
    /// reader's column of the same name. Keys are equal when their parts are; a null part stands for all values.
    /// </summary>
    public abstract class CachingKey
    {
        PropertyInfo[] Parts { get { return GetType().GetProperties(); } }

        public static T GetKeyFromSqlDataReader<T>(SqlDataReader reader) where T : CachingKey, new()
        {
            T key = new T();
            foreach (PropertyInfo part in key.Parts)
                part.SetValue(key, reader.IsDBNull(reader.GetOrdinal(part.Name)) ? null : reader[part.Name].ToString());
            return key;
        }

        /// <summary>
        /// This key and every key made from it by setting some of its parts to null, each once: the keys a lookup
        /// that leaves those parts null finds this key's row under.
        /// </summary>
        public List<T> GenerateAllNullKeyCombinations<T>() where T : CachingKey, new()
        {
            PropertyInfo[] parts = Parts;
            var keys = new List<T>();
            for (int nulls = 0; nulls < 1 << parts.Length; nulls++)
            {
                T key = new T();
                for (int i = 0; i < parts.Length; i++)
                    parts[i].SetValue(key, (nulls & 1 << i) != 0 ? null : parts[i].GetValue(this));
                keys.Add(key);
            }
            return keys.Distinct().ToList();
        }

        object[] Values { get { return Parts.Select(p => p.GetValue(this)).ToArray(); } }

        public override bool Equals(object obj)
        {
            return obj != null && obj.GetType() == GetType() && Values.SequenceEqual(((CachingKey)obj).Values);
        }

        public override int GetHashCode()
        {
            return Values.Aggregate(17, (hash, part) => hash * 31 + (part == null ? 0 : part.GetHashCode()));
        }
    }

    public class CompanyStateKey : CachingKey
    {
        public CompanyStateKey() { }
        public CompanyStateKey(string companyID, string state) { CompanyID = companyID; State = state; }
        public string CompanyID { get; set; }
        public string State { get; set; }
    }

    /// <summary>A Schedule R client of an aggregate 940 filer.</summary>
    public class CompanyClientKey : CachingKey
    {
        public CompanyClientKey() { }
        public CompanyClientKey(string companyID, string clientID) { CompanyID = companyID; ClientID = clientID; }
        public string CompanyID { get; set; }
        public string ClientID { get; set; }
    }

    public class CompanyEmployeeKey : CachingKey
    {
        public CompanyEmployeeKey() { }
        public CompanyEmployeeKey(string companyID, string employeeID) { CompanyID = companyID; EmployeeID = employeeID; }
        public string CompanyID { get; set; }
        public string EmployeeID { get; set; }
    }

    public class CompanyEmployeeStateKey : CachingKey
    {
        public CompanyEmployeeStateKey() { }
        public CompanyEmployeeStateKey(string companyID, string employeeID, string state) { CompanyID = companyID; EmployeeID = employeeID; State = state; }
        public string CompanyID { get; set; }
        public string EmployeeID { get; set; }
        public string State { get; set; }
    }

    public class CompanyVendorKey : CachingKey
    {
        public CompanyVendorKey() { }
        public CompanyVendorKey(string companyID, string vendorID) { CompanyID = companyID; VendorID = vendorID; }
        public string CompanyID { get; set; }
        public string VendorID { get; set; }
    }

    public class CompanyVendorStateKey : CachingKey
    {
        public CompanyVendorStateKey() { }
        public CompanyVendorStateKey(string companyID, string vendorID, string state) { CompanyID = companyID; VendorID = vendorID; State = state; }
        public string CompanyID { get; set; }
        public string VendorID { get; set; }
        public string State { get; set; }
    }
}
