/*
 * Serves vendor tax-form rows for a snapshot, one form type per method, from caches that are
 * filled lazily on first enumeration. Each method runs a stored procedure once with the provider's
 * SnapshotID and null company, vendor and state parameters. It turns every returned row into a key
 * and a column dictionary, then files the row under every key that GenerateAllNullKeyCombinations
 * returns for that row's key. Calls build a key from the caller's company (and state, where the
 * form has one) with the vendor left null, and yield the cached rows in that bucket. The five
 * cache fields live on the provider instance and nothing here clears them, so data loaded once is
 * reused by every later call.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace Syvetix.EFP
{
    public partial class SqlDataProvider : TotalMyselfDataProvider, IDataProvider
    {
        /// <summary>
        /// Yields the rows for one company and state with no database work after the first load.
        /// The method is an iterator, so none of its body runs when it is called, the load
        /// included. The body runs on the first MoveNext, which means query errors surface during
        /// enumeration, and a result that is never enumerated never loads the cache.
        /// </summary>
        public IEnumerable<Dictionary<string, object>> GetVendor1099Bs(string companyID, string state)
        {
            // The vendor part is null, so this key finds rows only if
            // GenerateAllNullKeyCombinations, applied to a row's key, returns a key equal to this
            // one.
            var areaKey = new CompanyVendorStateKey(companyID , null , state );

            // The cache field is set only after the query has run, so if the load throws, the next
            // call loads again.
            if (this._vendor1099BCache == null)
            {
                // Holds exactly one row per key. The indexed cache is built from it only after the
                // reader is finished, so a failure while reading leaves the cache field null.
                var tmpCache = new Dictionary<CompanyVendorStateKey, Dictionary<string, object>>();
                using (SqlConnection conn = new SqlConnection(this.ConnectionString))
                {
                    conn.Open();
                    using (SqlCommand cmd = new SqlCommand("ESP_GetVendor1099Bs", conn))
                    {
                        cmd.CommandType = CommandType.StoredProcedure;
                        // The filter parameters are null rather than the caller's values, so this
                        // one call is not narrowed by the current arguments; the caller's filter
                        // is applied afterwards by the dictionary lookup.
                        cmd.Parameters.AddWithValue("@SnapshotID", this.SnapshotID);
                        cmd.Parameters.AddWithValue("@CompanyID", null );
                        cmd.Parameters.AddWithValue("@VendorID", null );
                        cmd.Parameters.AddWithValue("@State", null );
                        using (SqlDataReader rdr = cmd.ExecuteReader())
                        {
                            while (rdr.Read())
                            {
                                CompanyVendorStateKey data_key = CachingKey.GetKeyFromSqlDataReader<CompanyVendorStateKey>(rdr);
                                Dictionary<string, object> data = GetDataFromSqlDataReader(rdr);
                                // Dictionary.Add throws ArgumentException if two rows produce
                                // equal keys. The exception leaves the cache field null, so the
                                // next enumeration queries again.
                                tmpCache.Add(data_key, data);
                            }
                        }
                    }
                }
                this._vendor1099BCache = new Dictionary<CompanyVendorStateKey, List<Dictionary<string, object>>>();
                foreach (CompanyVendorStateKey key in tmpCache.Keys)
                {
                    // Fan-out step: a row whose key yields, for example, four combinations is
                    // added to four lists, so one row can be reached through several different
                    // lookup keys.
                    List<CompanyVendorStateKey> keyCombinations = key.GenerateAllNullKeyCombinations<CompanyVendorStateKey>();
                    foreach (CompanyVendorStateKey keyCombination in keyCombinations)
                    {
                        if (!this._vendor1099BCache.ContainsKey(keyCombination))
                        {
                            this._vendor1099BCache.Add(keyCombination, new List<Dictionary<string, object>>());
                        }
                        // The same dictionary instance is stored in every list and later yielded
                        // as is, so a caller that changes a returned row changes it for all later
                        // lookups too.
                        this._vendor1099BCache[keyCombination].Add(tmpCache[key]);
                    }
                }
            }
            // A key not in the cache (no rows for it) yields nothing.
            if (this._vendor1099BCache.Count > 0 && this._vendor1099BCache.ContainsKey(areaKey))
            {
                // Enumerates the cached list directly. The list is only appended to while it is
                // being built, which finishes before this point.
                foreach (Dictionary<string, object> row in this._vendor1099BCache[areaKey])
                {
                    yield return row;
                }
            } 
        }

        /// <summary>
        /// Follows the same load-then-lookup pattern as GetVendor1099Bs, with its own cache field
        /// and stored procedure, keyed by company and state with a null vendor.
        /// </summary>
        public IEnumerable<Dictionary<string, object>> GetVendorW2Gs(string companyID, string state)
        {
            var areaKey = new CompanyVendorStateKey(companyID, null, state);

            // The cache field is set only after the query has run, so a failed load is retried.
            if (this._vendorW2GCache == null)
            {
                var tmpCache = new Dictionary<CompanyVendorStateKey, Dictionary<string, object>>();
                using (SqlConnection conn = new SqlConnection(this.ConnectionString))
                {
                    conn.Open();
                    using (SqlCommand cmd = new SqlCommand("ESP_GetVendorW2Gs", conn))
                    {
                        cmd.CommandType = CommandType.StoredProcedure;
                        cmd.Parameters.AddWithValue("@SnapshotID", this.SnapshotID);
                        cmd.Parameters.AddWithValue("@CompanyID", null);
                        cmd.Parameters.AddWithValue("@VendorID", null);
                        cmd.Parameters.AddWithValue("@State", null);
                        using (SqlDataReader rdr = cmd.ExecuteReader())
                        {
                            while (rdr.Read())
                            {
                                CompanyVendorStateKey data_key = CachingKey.GetKeyFromSqlDataReader<CompanyVendorStateKey>(rdr);
                                Dictionary<string, object> data = GetDataFromSqlDataReader(rdr);
                                // A repeated key throws here, and the W2G cache stays unset for
                                // the next attempt.
                                tmpCache.Add(data_key, data);
                            }
                        }
                    }
                }
                this._vendorW2GCache = new Dictionary<CompanyVendorStateKey, List<Dictionary<string, object>>>();
                foreach (CompanyVendorStateKey key in tmpCache.Keys)
                {
                    // Each row is reachable under every key this returns. Buckets are created on
                    // first use in the loop below.
                    List<CompanyVendorStateKey> keyCombinations = key.GenerateAllNullKeyCombinations<CompanyVendorStateKey>();
                    foreach (CompanyVendorStateKey keyCombination in keyCombinations)
                    {
                        if (!this._vendorW2GCache.ContainsKey(keyCombination))
                        {
                            this._vendorW2GCache.Add(keyCombination, new List<Dictionary<string, object>>());
                        }
                        this._vendorW2GCache[keyCombination].Add(tmpCache[key]);
                    }
                }
            }
            // No rows yields nothing, for the snapshot or for the key.
            if (this._vendorW2GCache.Count > 0 && this._vendorW2GCache.ContainsKey(areaKey))
            {
                // Yielded lazily with nothing copied, so callers receive the cached row
                // dictionaries themselves.
                foreach (Dictionary<string, object> row in this._vendorW2GCache[areaKey])
                {
                    yield return row;
                }
            } 
        }

        /// <summary>
        /// Two-part variant of the pattern: rows are keyed by company and vendor only, and the
        /// lookup supplies the company with a null vendor.
        /// </summary>
        public IEnumerable<Dictionary<string, object>> GetVendor1099s(string companyID)
        {
            var areaKey = new CompanyVendorKey(companyID, null );

            // The cache field is set only after the query has run, so a failed load is retried.
            if (this._vendor1099sCache == null)
            {
                // Keyed by CompanyVendorKey, so unlike the state-based forms no @State parameter
                // is sent to the procedure.
                var tmpCache = new Dictionary<CompanyVendorKey, Dictionary<string, object>>();
                using (SqlConnection conn = new SqlConnection(this.ConnectionString))
                {
                    conn.Open();
                    using (SqlCommand cmd = new SqlCommand("ESP_GetVendor1099Ss", conn))
                    {
                        cmd.CommandType = CommandType.StoredProcedure;
                        cmd.Parameters.AddWithValue("@SnapshotID", this.SnapshotID);
                        cmd.Parameters.AddWithValue("@CompanyID", null );
                        cmd.Parameters.AddWithValue("@VendorID", null );
                        using (SqlDataReader rdr = cmd.ExecuteReader())
                        {
                            while (rdr.Read())
                            {
                                CompanyVendorKey data_key = CachingKey.GetKeyFromSqlDataReader<CompanyVendorKey>(rdr);
                                Dictionary<string, object> data = GetDataFromSqlDataReader(rdr);
                                tmpCache.Add(data_key, data);
                            }
                        }
                    }
                }
                this._vendor1099sCache = new Dictionary<CompanyVendorKey, List<Dictionary<string, object>>>();
                foreach (CompanyVendorKey key in tmpCache.Keys)
                {
                    // Example: a row with key (company C, vendor V) is stored under each key in
                    // this list. A later GetVendor1099s(C) finds it only if one of those keys
                    // equals (C, null).
                    List<CompanyVendorKey> keyCombinations = key.GenerateAllNullKeyCombinations<CompanyVendorKey>();
                    foreach (CompanyVendorKey keyCombination in keyCombinations)
                    {
                        if (!this._vendor1099sCache.ContainsKey(keyCombination))
                        {
                            this._vendor1099sCache.Add(keyCombination, new List<Dictionary<string, object>>());
                        }
                        this._vendor1099sCache[keyCombination].Add(tmpCache[key]);
                    }
                }
            }
            // No rows yields nothing, for the snapshot or for the key.
            if (this._vendor1099sCache.Count > 0 && this._vendor1099sCache.ContainsKey(areaKey))
            {
                // A company with no rows in the snapshot yields an empty sequence rather than an
                // exception.
                foreach (Dictionary<string, object> row in this._vendor1099sCache[areaKey])
                {
                    yield return row;
                }
            } 
        }

        /// <summary>
        /// Same as GetVendor1099s but backed by its own procedure and cache field, so loading one
        /// form type never fills another.
        /// </summary>
        public IEnumerable<Dictionary<string, object>> GetVendor1098Cs(string companyID)
        {
            var areaKey = new CompanyVendorKey(companyID, null );

            // The cache field is set only after the query has run, so a failed load is retried.
            if (this._vendor1098CsCache == null)
            {
                var tmpCache = new Dictionary<CompanyVendorKey, Dictionary<string, object>>();
                using (SqlConnection conn = new SqlConnection(this.ConnectionString))
                {
                    conn.Open();
                    using (SqlCommand cmd = new SqlCommand("ESP_GetVendor1098Cs", conn))
                    {
                        cmd.CommandType = CommandType.StoredProcedure;
                        cmd.Parameters.AddWithValue("@SnapshotID", this.SnapshotID);
                        cmd.Parameters.AddWithValue("@CompanyID", null );
                        cmd.Parameters.AddWithValue("@VendorID", null );
                        using (SqlDataReader rdr = cmd.ExecuteReader())
                        {
                            while (rdr.Read())
                            {
                                CompanyVendorKey data_key = CachingKey.GetKeyFromSqlDataReader<CompanyVendorKey>(rdr);
                                Dictionary<string, object> data = GetDataFromSqlDataReader(rdr);
                                // Duplicate keys throw here, before the cache field is assigned.
                                tmpCache.Add(data_key, data);
                            }
                        }
                    }
                }
                this._vendor1098CsCache = new Dictionary<CompanyVendorKey, List<Dictionary<string, object>>>();
                foreach (CompanyVendorKey key in tmpCache.Keys)
                {
                    List<CompanyVendorKey> keyCombinations = key.GenerateAllNullKeyCombinations<CompanyVendorKey>();
                    foreach (CompanyVendorKey keyCombination in keyCombinations)
                    {
                        if (!this._vendor1098CsCache.ContainsKey(keyCombination))
                        {
                            this._vendor1098CsCache.Add(keyCombination, new List<Dictionary<string, object>>());
                        }
                        // Each list may collect rows from many source keys. With two vendors under
                        // one company, the (company, null) bucket, if it is generated, ends up
                        // holding both rows.
                        this._vendor1098CsCache[keyCombination].Add(tmpCache[key]);
                    }
                }
            }
            // No rows yields nothing, for the snapshot or for the key.
            if (this._vendor1098CsCache.Count > 0 && this._vendor1098CsCache.ContainsKey(areaKey))
            {
                // Because the lookup runs inside the iterator, the cache is checked when
                // enumeration starts, not when GetVendor1098Cs was called.
                foreach (Dictionary<string, object> row in this._vendor1098CsCache[areaKey])
                {
                    yield return row;
                }
            } 
        }


        /// <summary>
        /// Fifth copy of the pattern. The methods share no helper, so a change to the load or key
        /// rules has to be made in each one.
        /// </summary>
        public IEnumerable<Dictionary<string, object>> GetVendor1098Es(string companyID)
        {
            var areaKey = new CompanyVendorKey(companyID, null );

            // The cache field is set only after the query has run, so a failed load is retried.
            if (this._vendor1098EsCache == null)
            {
                var tmpCache = new Dictionary<CompanyVendorKey, Dictionary<string, object>>();
                using (SqlConnection conn = new SqlConnection(this.ConnectionString))
                {
                    conn.Open();
                    using (SqlCommand cmd = new SqlCommand("ESP_GetVendor1098Es", conn))
                    {
                        cmd.CommandType = CommandType.StoredProcedure;
                        cmd.Parameters.AddWithValue("@SnapshotID", this.SnapshotID);
                        cmd.Parameters.AddWithValue("@CompanyID", null );
                        cmd.Parameters.AddWithValue("@VendorID", null );
                        using (SqlDataReader rdr = cmd.ExecuteReader())
                        {
                            while (rdr.Read())
                            {
                                CompanyVendorKey data_key = CachingKey.GetKeyFromSqlDataReader<CompanyVendorKey>(rdr);
                                Dictionary<string, object> data = GetDataFromSqlDataReader(rdr);
                                // Rows that map to the same key make Add throw, and the 1098E
                                // cache remains null for the next attempt.
                                tmpCache.Add(data_key, data);
                            }
                        }
                    }
                }
                this._vendor1098EsCache = new Dictionary<CompanyVendorKey, List<Dictionary<string, object>>>();
                foreach (CompanyVendorKey key in tmpCache.Keys)
                {
                    List<CompanyVendorKey> keyCombinations = key.GenerateAllNullKeyCombinations<CompanyVendorKey>();
                    foreach (CompanyVendorKey keyCombination in keyCombinations)
                    {
                        if (!this._vendor1098EsCache.ContainsKey(keyCombination))
                        {
                            this._vendor1098EsCache.Add(keyCombination, new List<Dictionary<string, object>>());
                        }
                        // Appends the row reference rather than a copy, at a cost of one Add per
                        // generated key for each row.
                        this._vendor1098EsCache[keyCombination].Add(tmpCache[key]);
                    }
                }
            }
            // No rows yields nothing, for the snapshot or for the key.
            if (this._vendor1098EsCache.Count > 0 && this._vendor1098EsCache.ContainsKey(areaKey))
            {
                // A company that appears in the snapshot still yields nothing unless one of its
                // generated keys equals the lookup key, since only ContainsKey decides.
                foreach (Dictionary<string, object> row in this._vendor1098EsCache[areaKey])
                {
                    yield return row;
                }
            } 
        }
    }
}
