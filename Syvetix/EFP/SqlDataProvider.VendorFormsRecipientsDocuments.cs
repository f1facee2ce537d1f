/*
 * Reads vendor 1098-T and 1042-S rows, four kinds of recipient rows and documents to print from
 * SQL Server stored procedures, and returns each row as a column-name dictionary built by
 * GetDataFromSqlDataReader. Each vendor method loads every row of the snapshot in one query on its
 * first enumeration and indexes the rows by CompanyVendorKey, so later calls for any company read
 * only that index. Each recipient method caches rows per company ID in its own dictionary and
 * queries once per company. GetDocumentsToPrint caches nothing. Every query passes SnapshotID, but
 * none of the caches shown here is keyed by it.
 */
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace Syvetix.EFP
{
    public partial class SqlDataProvider : TotalMyselfDataProvider, IDataProvider
    {
        /// <summary>
        /// Returns the 1098-T vendor rows for one company. As an iterator it does nothing until
        /// enumeration starts, so the single load of all companies happens on the first MoveNext of
        /// the first enumeration, not when the method is called.
        /// </summary>
        public IEnumerable<Dictionary<string, object>> GetVendor1098Ts(string companyID)
        {
            var companyKey = new CompanyVendorKey(companyID, null);
            if (_vendor1098TsCache == null)
            {
                // Holds one row per full company-and-vendor key. Add throws if two rows produce
                // the same key, which ends the load before the index is assigned.
                var tmpCache = new Dictionary<CompanyVendorKey, Dictionary<string, object>>();
                using (SqlConnection conn = new SqlConnection(ConnectionString))
                {
                    conn.Open();
                    using (SqlCommand cm = new SqlCommand("ESP_GetVendor1098Ts", conn))
                    {
                        cm.CommandType = CommandType.StoredProcedure;
                        cm.Parameters.AddWithValue("@SnapshotID", SnapshotID);
                        // CompanyID and VendorID are not set to the requested company, because the
                        // whole result is indexed below and filtered by key afterward.
                        cm.Parameters.AddWithValue("@CompanyID", null);
                        cm.Parameters.AddWithValue("@VendorID", null);
                        using (SqlDataReader dr = cm.ExecuteReader())
                        {
                            while (dr.Read())
                            {
                                // The key and the data dictionary both come from the same current
                                // row of the reader.
                                var k = CachingKey.GetKeyFromSqlDataReader<CompanyVendorKey>(dr);
                                var d = GetDataFromSqlDataReader(dr);
                                tmpCache.Add(k, d);
                            }
                        }
                    }

                }
                // The index is assigned only after the reader is fully consumed, so an exception
                // while loading leaves it null and the next enumeration queries again.
                _vendor1098TsCache = new Dictionary<CompanyVendorKey, List<Dictionary<string, object>>>();
                foreach (var key in tmpCache.Keys)
                {
                    // Each row is filed under every key that GenerateAllNullKeyCombinations
                    // returns for its key. A lookup by company with a null vendor (companyKey above) then
                    // finds all of that company's rows without a second query.
                    var subKeys = key.GenerateAllNullKeyCombinations<CompanyVendorKey>();
                    foreach (CompanyVendorKey k in subKeys)
                    {
                        if (!_vendor1098TsCache.ContainsKey(k))
                            _vendor1098TsCache.Add(k, new List<Dictionary<string, object>>());
                        // The same dictionary instance is added to every list it belongs to, so a
                        // caller that changes a returned row changes it for all later lookups too.
                        _vendor1098TsCache[k].Add(tmpCache[key]);
                    }
                }

            }
            // A key not in the index (no rows for it) yields nothing.
            if (_vendor1098TsCache.Count > 0 && _vendor1098TsCache.ContainsKey(companyKey))
                foreach (Dictionary<string, object> d in _vendor1098TsCache[companyKey])
                    yield return d;


        }

        /// <summary>
        /// Works like GetVendor1098Ts, using ESP_GetVendor1042Ss and its own _vendor1042SsCache.
        /// The two indexes are loaded and cached independently.
        /// </summary>
        public IEnumerable<Dictionary<string, object>> GetVendor1042Ss(string companyID)
        {
            var companyKey = new CompanyVendorKey(companyID, null);
            if (_vendor1042SsCache == null)
            {
                var tmpCache = new Dictionary<CompanyVendorKey, Dictionary<string, object>>();
                using (SqlConnection conn = new SqlConnection(ConnectionString))
                {
                    conn.Open();
                    using (SqlCommand cm = new SqlCommand("ESP_GetVendor1042Ss", conn))
                    {
                        cm.CommandType = CommandType.StoredProcedure;
                        cm.Parameters.AddWithValue("@SnapshotID", SnapshotID);
                        cm.Parameters.AddWithValue("@CompanyID", null);
                        cm.Parameters.AddWithValue("@VendorID", null);
                        using (SqlDataReader dr = cm.ExecuteReader())
                        {
                            while (dr.Read())
                            {
                                var k = CachingKey.GetKeyFromSqlDataReader<CompanyVendorKey>(dr);
                                var d = GetDataFromSqlDataReader(dr);
                                tmpCache.Add(k, d);
                            }
                        }
                    }

                }
                _vendor1042SsCache = new Dictionary<CompanyVendorKey, List<Dictionary<string, object>>>();
                foreach (var key in tmpCache.Keys)
                {
                    // Files each row under every key that GenerateAllNullKeyCombinations returns,
                    // so that a company key with a null vendor finds all of that company's rows.
                    var subKeys = key.GenerateAllNullKeyCombinations<CompanyVendorKey>();
                    foreach (CompanyVendorKey k in subKeys)
                    {
                        if (!_vendor1042SsCache.ContainsKey(k))
                            _vendor1042SsCache.Add(k, new List<Dictionary<string, object>>());
                        _vendor1042SsCache[k].Add(tmpCache[key]);
                    }
                }

            }
            // A company with no rows yields an empty sequence and leaves the loaded index in
            // place.
            if (_vendor1042SsCache.Count > 0 && _vendor1042SsCache.ContainsKey(companyKey))
                foreach (Dictionary<string, object> d in _vendor1042SsCache[companyKey])
                    yield return d;
        }

        /// <summary>
        /// Returns the recipients of one company and caches them in _recipientsCache under the
        /// company ID. Null is turned into "", so null and "" share one cache entry and "" is what
        /// the procedure receives.
        /// </summary>
        public IEnumerable<Dictionary<string, object>> GetRecipients(string companyID)
        {
            companyID = companyID ?? "";
            if (!_recipientsCache.ContainsKey(companyID))
            {
                // Rows are collected here and cached only after the reader finishes, so a failed
                // query stores no entry and is retried on the next enumeration.
                List<Dictionary<string, object>> recipients = new List<Dictionary<string, object>>();
                using (SqlConnection conn = new SqlConnection(ConnectionString))
                {
                    conn.Open();
                    using (SqlCommand cm = new SqlCommand("ESP_GetRecipients", conn))
                    {
                        cm.CommandType = CommandType.StoredProcedure;
                        cm.Parameters.AddWithValue("@CompanyID", companyID);
                        cm.Parameters.AddWithValue("@SnapshotID", SnapshotID);
                        using (SqlDataReader dr = cm.ExecuteReader())
                        {
                            while (dr.Read())
                            {
                                Dictionary<string, object> d = GetDataFromSqlDataReader(dr);
                                recipients.Add(d);
                            }
                        }
                    }

                }
                // An empty list is cached as well, so a company with no recipients is not queried
                // again.
                _recipientsCache[companyID] = recipients;
            }

            // Every call yields the same cached dictionary instances in the order the procedure
            // returned them.
            foreach (Dictionary<string, object> d in _recipientsCache[companyID])
                yield return d;
        }

        /// <summary>
        /// Uses the same per-company caching as GetRecipients, with ESP_GetRecipientT4s and
        /// _recipientT4sCache. A null company ID is stored and sent as "".
        /// </summary>
        public IEnumerable<Dictionary<string, object>> GetRecipientT4s(string companyID)
        {
            companyID = companyID ?? "";
            if (!_recipientT4sCache.ContainsKey(companyID))
            {
                List<Dictionary<string, object>> recipients = new List<Dictionary<string, object>>();
                using (SqlConnection conn = new SqlConnection(ConnectionString))
                {
                    conn.Open();
                    using (SqlCommand cm = new SqlCommand("ESP_GetRecipientT4s", conn))
                    {
                        cm.CommandType = CommandType.StoredProcedure;
                        cm.Parameters.AddWithValue("@CompanyID", companyID);
                        cm.Parameters.AddWithValue("@SnapshotID", SnapshotID);
                        using (SqlDataReader dr = cm.ExecuteReader())
                        {
                            while (dr.Read())
                            {
                                Dictionary<string, object> d = GetDataFromSqlDataReader(dr);
                                recipients.Add(d);
                            }
                        }
                    }

                }
                // Stored only after the full read succeeds. Empty results are cached too.
                _recipientT4sCache[companyID] = recipients;
            }

            foreach (Dictionary<string, object> d in _recipientT4sCache[companyID])
                yield return d;
        }

        /// <summary>
        /// Uses the same per-company caching as GetRecipients, with ESP_GetRecipientT4As and
        /// _recipientT4AsCache. A null company ID is stored and sent as "".
        /// </summary>
        public IEnumerable<Dictionary<string, object>> GetRecipientT4As(string companyID)
        {
            companyID = companyID ?? "";
            if (!_recipientT4AsCache.ContainsKey(companyID))
            {
                List<Dictionary<string, object>> recipients = new List<Dictionary<string, object>>();
                using (SqlConnection conn = new SqlConnection(ConnectionString))
                {
                    conn.Open();
                    using (SqlCommand cm = new SqlCommand("ESP_GetRecipientT4As", conn))
                    {
                        cm.CommandType = CommandType.StoredProcedure;
                        cm.Parameters.AddWithValue("@CompanyID", companyID);
                        cm.Parameters.AddWithValue("@SnapshotID", SnapshotID);
                        using (SqlDataReader dr = cm.ExecuteReader())
                        {
                            while (dr.Read())
                            {
                                Dictionary<string, object> d = GetDataFromSqlDataReader(dr);
                                recipients.Add(d);
                            }
                        }
                    }

                }
                // Stored only after the full read succeeds. Empty results are cached too.
                _recipientT4AsCache[companyID] = recipients;
            }

            foreach (Dictionary<string, object> d in _recipientT4AsCache[companyID])
                yield return d;
        }

        /// <summary>
        /// Uses the same per-company caching as GetRecipients, with ESP_GetRecipientT5s and
        /// _recipientT5sCache. A null company ID is stored and sent as "".
        /// </summary>
        public IEnumerable<Dictionary<string, object>> GetRecipientT5s(string companyID)
        {
            companyID = companyID ?? "";
            if (!_recipientT5sCache.ContainsKey(companyID))
            {
                List<Dictionary<string, object>> recipients = new List<Dictionary<string, object>>();
                using (SqlConnection conn = new SqlConnection(ConnectionString))
                {
                    conn.Open();
                    using (SqlCommand cm = new SqlCommand("ESP_GetRecipientT5s", conn))
                    {
                        cm.CommandType = CommandType.StoredProcedure;
                        cm.Parameters.AddWithValue("@CompanyID", companyID);
                        cm.Parameters.AddWithValue("@SnapshotID", SnapshotID);
                        using (SqlDataReader dr = cm.ExecuteReader())
                        {
                            while (dr.Read())
                            {
                                Dictionary<string, object> d = GetDataFromSqlDataReader(dr);
                                recipients.Add(d);
                            }
                        }
                    }

                }
                // Stored only after the full read succeeds. Empty results are cached too.
                _recipientT5sCache[companyID] = recipients;
            }

            foreach (Dictionary<string, object> d in _recipientT5sCache[companyID])
                yield return d;
        }

        /// <summary>
        /// Returns documents to print for a company, type and state. Nothing is cached, so each
        /// enumeration runs the procedure again. Null companyID and state become "", while type is
        /// passed exactly as given.
        /// </summary>
        public IEnumerable<Dictionary<string, object>> GetDocumentsToPrint(string companyID, string type, string state)
        {
            companyID = companyID ?? "";
            state = state ?? "";
            // All rows are buffered in this list before the first yield, so the connection is
            // closed before the caller sees any row.
            List<Dictionary<string, object>> documents = new List<Dictionary<string, object>>();
            using (SqlConnection conn = new SqlConnection(ConnectionString))
            {
                conn.Open();
                using (SqlCommand cm = new SqlCommand("esp_DocumentsToPrint_GetRecord", conn))
                {
                    cm.CommandType = CommandType.StoredProcedure;
                    cm.Parameters.AddWithValue("@CompanyID", companyID);
                    cm.Parameters.AddWithValue("@SnapshotID", SnapshotID);
                    cm.Parameters.AddWithValue("@DesType", type);
                    cm.Parameters.AddWithValue("@DesState", state);
                    using (SqlDataReader dr = cm.ExecuteReader())
                    {
                        while (dr.Read())
                        {
                            Dictionary<string, object> d = GetDataFromSqlDataReader(dr);
                            documents.Add(d);
                        }
                    }
                }

            }

            // Because the connection was released earlier, a caller that stops enumerating partway
            // does not keep a database connection open.
            foreach (Dictionary<string, object> d in documents)
                yield return d;
        }
    }
}
