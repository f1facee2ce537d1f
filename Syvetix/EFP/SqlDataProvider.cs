/*
 * Loads several tax-form data sets from stored procedures into per-provider lookup caches, then
 * streams the rows that match a company, employee or state key. Each method follows the same path:
 * on first enumeration it runs its procedure or procedures with a null company filter and keys
 * every row with CachingKey.GetKeyFromSqlDataReader. It then files each row under every key that
 * GenerateAllNullKeyCombinations returns for that row's key. Later calls only look up their key in
 * the cached map. The caches are instance fields, so they hold whatever SnapshotID and
 * ConnectionString gave at first load.
 */
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Data;
namespace Syvetix.EFP
{
	public partial class SqlDataProvider : Syvetix.EFP.TotalMyselfDataProvider, IDataProvider
	{
		#region 9.4.0 APIS

		/// <summary>
		/// Returns the cached rows filed under (companyID, null). Because the body is an iterator,
		/// nothing runs at call time; the load, and any SQL exception, happen on the first MoveNext
		/// of the first enumeration.
		/// </summary>
		public IEnumerable<Dictionary<string, object>> GetCompanies940CreditReductions(string companyID)
		{
			// A row is returned only if the fan-out below produced this exact key. For example, a
			// row keyed (C1, S1) is found for C1 only when its generated combinations include (C1,
			// null).
			CompanyStateKey key = new CompanyStateKey(companyID, null);

			// The cache is filled once per provider on first use and never refreshed. It is
			// assigned only after loading, so a failure partway through leaves it null and the
			// next call loads again.
			if (this._companies940CreditReductionCache == null)
			{
				// Staging map holding one row dictionary per row key, filled completely before any
				// cache entry is built.
				Dictionary<CompanyStateKey, Dictionary<string, object>> temp = new Dictionary<CompanyStateKey, Dictionary<string, object>>();

				using (SqlConnection connection = new SqlConnection(this.ConnectionString))
				{
					connection.Open();

					using (SqlCommand command = new SqlCommand("ESP_GetCompany940StateCreditReductions", connection))
					{
						command.CommandType = System.Data.CommandType.StoredProcedure;
						// Stored procedure parameters are bound by name, so their order here does
						// not matter. The company filter is left null so that one load is shared
						// by later calls for any companyID.
						command.Parameters.AddWithValue("@CompanyID", null);
						command.Parameters.AddWithValue("@SnapshotID", this.SnapshotID);

						using (SqlDataReader reader = command.ExecuteReader())
						{
							while (reader.Read())
							{
								// The key is built from the row's own columns. Duplicate keys make
								// Add throw, which leaves the cache null.
								CompanyStateKey rowKey = CachingKey.GetKeyFromSqlDataReader<CompanyStateKey>(reader);
								Dictionary<string, object> rowData = this.GetDataFromSqlDataReader(reader);

								temp.Add(rowKey, rowData);
							}
						}
					}
				}

				// Each row is appended, as the same dictionary instance, to the list of every key
				// generated from its own key. One row can therefore sit in several lists, and a
				// change a caller makes to a returned dictionary is seen by later callers.
				this._companies940CreditReductionCache = new Dictionary<CompanyStateKey, List<Dictionary<string, object>>>();
				foreach (CompanyStateKey rowKey in temp.Keys)
				{
					List<CompanyStateKey> matchKeys = rowKey.GenerateAllNullKeyCombinations<CompanyStateKey>();

					foreach (CompanyStateKey matchKey in matchKeys)
					{
						// The first row for a generated key creates that key's list; later rows
						// that generate the same key append to it.
						if (!this._companies940CreditReductionCache.ContainsKey(matchKey))
						{
							this._companies940CreditReductionCache.Add(matchKey, new List<Dictionary<string, object>>());
						}

						this._companies940CreditReductionCache[matchKey].Add(temp[rowKey]);
					}
				}
			}

			// A key with no rows yields an empty sequence, never null.
			if (this._companies940CreditReductionCache.Count > 0 && this._companies940CreditReductionCache.ContainsKey(key))
			{
				foreach (var row in this._companies940CreditReductionCache[key])
				{
					yield return row;
				}

			}
		}

		/// <summary>
		/// Same load-then-fan-out pattern as the credit reductions, over
		/// ESP_GetCompany940ScheduleRs with CompanyClientKey, looked up by (companyID, null).
		/// </summary>
		public IEnumerable<Dictionary<string, object>> GetCompanies940ScheduleRs(string companyID)
		{
			CompanyClientKey key = new CompanyClientKey(companyID, null);

			if (this._companies940ScheduleRCache == null)
			{
				Dictionary<CompanyClientKey, Dictionary<string, object>> temp = new Dictionary<CompanyClientKey, Dictionary<string, object>>();

				using (SqlConnection connection = new SqlConnection(this.ConnectionString))
				{
					connection.Open();

					using (SqlCommand command = new SqlCommand("ESP_GetCompany940ScheduleRs", connection))
					{
						command.CommandType = System.Data.CommandType.StoredProcedure;
						command.Parameters.AddWithValue("@SnapshotID", this.SnapshotID);
						command.Parameters.AddWithValue("@CompanyID", null);

						using (SqlDataReader reader = command.ExecuteReader())
						{
							while (reader.Read())
							{
								CompanyClientKey rowKey = CachingKey.GetKeyFromSqlDataReader<CompanyClientKey>(reader);
								Dictionary<string, object> rowData = this.GetDataFromSqlDataReader(reader);

								// A repeated CompanyClientKey in the result throws here and leaves
								// this cache null, so the next enumeration reloads.
								temp.Add(rowKey, rowData);
							}
						}
					}
				}

				this._companies940ScheduleRCache = new Dictionary<CompanyClientKey, List<Dictionary<string, object>>>();
				foreach (CompanyClientKey rowKey in temp.Keys)
				{
					List<CompanyClientKey> matchKeys = rowKey.GenerateAllNullKeyCombinations<CompanyClientKey>();

					foreach (CompanyClientKey matchKey in matchKeys)
					{
						if (!this._companies940ScheduleRCache.ContainsKey(matchKey))
						{
							this._companies940ScheduleRCache.Add(matchKey, new List<Dictionary<string, object>>());
						}

						this._companies940ScheduleRCache[matchKey].Add(temp[rowKey]);
					}
				}
			}

			if (this._companies940ScheduleRCache.Count > 0 && this._companies940ScheduleRCache.ContainsKey(key))
			{
				foreach (var row in this._companies940ScheduleRCache[key])
				{
					yield return row;
				}

			}
		}

		/// <summary>
		/// Same pattern over ESP_GetCompanyWorkersCompensations, keyed by CompanyStateKey and
		/// looked up by (companyID, null). Its cache field is separate from the credit-reduction
		/// cache even though both use the same key type.
		/// </summary>
		public IEnumerable<Dictionary<string, object>> GetCompanyWorkerCompensations(string companyID)
		{
			CompanyStateKey key = new CompanyStateKey(companyID, null);

			if (this._companyWorkersCompensationCache == null)
			{
				Dictionary<CompanyStateKey, Dictionary<string, object>> temp = new Dictionary<CompanyStateKey, Dictionary<string, object>>();

				using (SqlConnection connection = new SqlConnection(this.ConnectionString))
				{
					connection.Open();

					using (SqlCommand command = new SqlCommand("ESP_GetCompanyWorkersCompensations", connection))
					{
						command.CommandType = System.Data.CommandType.StoredProcedure;
						command.Parameters.AddWithValue("@CompanyID", null);
						command.Parameters.AddWithValue("@SnapshotID", this.SnapshotID);

						using (SqlDataReader reader = command.ExecuteReader())
						{
							while (reader.Read())
							{
								CompanyStateKey rowKey = CachingKey.GetKeyFromSqlDataReader<CompanyStateKey>(reader);
								Dictionary<string, object> rowData = this.GetDataFromSqlDataReader(reader);

								temp.Add(rowKey, rowData);
							}
						}
					}
				}

				this._companyWorkersCompensationCache = new Dictionary<CompanyStateKey, List<Dictionary<string, object>>>();
				foreach (CompanyStateKey rowKey in temp.Keys)
				{
					List<CompanyStateKey> matchKeys = rowKey.GenerateAllNullKeyCombinations<CompanyStateKey>();

					foreach (CompanyStateKey matchKey in matchKeys)
					{
						if (!this._companyWorkersCompensationCache.ContainsKey(matchKey))
						{
							this._companyWorkersCompensationCache.Add(matchKey, new List<Dictionary<string, object>>());
						}

						this._companyWorkersCompensationCache[matchKey].Add(temp[rowKey]);
					}
				}
			}

			if (this._companyWorkersCompensationCache.Count > 0 && this._companyWorkersCompensationCache.ContainsKey(key))
			{
				foreach (var row in this._companyWorkersCompensationCache[key])
				{
					yield return row;
				}

			}
		}
		#endregion

		#region DE-9 APIs
		/// <summary>
		/// Same pattern over ESP_GetEmployees with CompanyEmployeeKey. The lookup is (companyID,
		/// null), so the sequence holds the rows filed under that company with a null second key
		/// part.
		/// </summary>
		public IEnumerable<Dictionary<string, object>> GetFederalEmployees(string companyID)
		{
			CompanyEmployeeKey key = new CompanyEmployeeKey(companyID, null);

			if (this._federalEmployeeCache == null)
			{
				Dictionary<CompanyEmployeeKey, Dictionary<string, object>> temp = new Dictionary<CompanyEmployeeKey, Dictionary<string, object>>();

				using (SqlConnection connection = new SqlConnection(this.ConnectionString))
				{
					connection.Open();

					using (SqlCommand command = new SqlCommand("ESP_GetEmployees", connection))
					{
						command.CommandType = System.Data.CommandType.StoredProcedure;
						command.Parameters.AddWithValue("@SnapshotID", this.SnapshotID);
						command.Parameters.AddWithValue("@CompanyID", null);

						using (SqlDataReader reader = command.ExecuteReader())
						{
							while (reader.Read())
							{
								CompanyEmployeeKey rowKey = CachingKey.GetKeyFromSqlDataReader<CompanyEmployeeKey>(reader);
								Dictionary<string, object> rowData = this.GetDataFromSqlDataReader(reader);

								temp.Add(rowKey, rowData);
							}
						}
					}
				}

				this._federalEmployeeCache = new Dictionary<CompanyEmployeeKey, List<Dictionary<string, object>>>();
				foreach (CompanyEmployeeKey rowKey in temp.Keys)
				{
					List<CompanyEmployeeKey> matchKeys = rowKey.GenerateAllNullKeyCombinations<CompanyEmployeeKey>();

					foreach (CompanyEmployeeKey matchKey in matchKeys)
					{
						if (!this._federalEmployeeCache.ContainsKey(matchKey))
						{
							this._federalEmployeeCache.Add(matchKey, new List<Dictionary<string, object>>());
						}

						this._federalEmployeeCache[matchKey].Add(temp[rowKey]);
					}
				}
			}

			if (this._federalEmployeeCache.Count > 0 && this._federalEmployeeCache.ContainsKey(key))
			{
				foreach (var row in this._federalEmployeeCache[key])
				{
					yield return row;
				}

			}
		}

		/// <summary>
		/// Unlike the other methods, the lookup uses all three arguments as given. The cache merges
		/// three procedures into one row per CompanyEmployeeStateKey before fanning out. Passing
		/// null for employeeID or state finds rows only where the fan-out generated a key with null
		/// in that position.
		/// </summary>
		public IEnumerable<Dictionary<string, object>> GetEmployeeForStateDetails(string companyID, string employeeID, string state)
		{
			CompanyEmployeeStateKey key = new CompanyEmployeeStateKey(companyID, employeeID, state);

			if (this._employeeForStateCache == null)
			{
				Dictionary<CompanyEmployeeStateKey, Dictionary<string, object>> temp = new Dictionary<CompanyEmployeeStateKey, Dictionary<string, object>>();

				using (SqlConnection connection = new SqlConnection(this.ConnectionString))
				{
					connection.Open();

					// One command and one connection are reused for three procedures in turn. Each
					// reader is disposed before the next ExecuteReader, since a SqlConnection
					// without MARS allows only one open reader.
					using (SqlCommand command = new SqlCommand())
					{
						command.Connection = connection;

						#region sutas
						// Clearing before each procedure keeps the earlier procedure's parameters
						// off the command; without it the same names would be added a second time.
						// The CommandType set here stays StoredProcedure for the two later calls.
						command.Parameters.Clear();
						command.CommandType = CommandType.StoredProcedure;
						command.CommandText = "ESP_GetEmployeesSutas";

						command.Parameters.AddWithValue("@SnapshotID", this.SnapshotID);
						command.Parameters.AddWithValue("@CompanyID", null);
						command.Parameters.AddWithValue("@EmployeeID", null);
						command.Parameters.AddWithValue("@State", null);

						using (SqlDataReader reader = command.ExecuteReader())
						{
							while (reader.Read())
							{
								CompanyEmployeeStateKey rowKey = CachingKey.GetKeyFromSqlDataReader<CompanyEmployeeStateKey>(reader);

								// A row whose key was already seen, in this or an earlier
								// procedure, has its columns added into the existing dictionary
								// instead of throwing. Duplicates are merged here rather than
								// failing as they do in the other methods.
								if (temp.ContainsKey(rowKey))
								{
									Dictionary<string, object> tempRow = temp[rowKey];
									tempRow = this.GetDataFromSqlDataReaderAndPlaceInExistingDictionary(reader, tempRow);
									// Stores whatever dictionary the merge returns, so this works
									// whether the merge updates the passed dictionary or builds a
									// new one.
									temp[rowKey] = tempRow;
								}
								else
								{
									Dictionary<string, object> rowData = this.GetDataFromSqlDataReader(reader);
									temp.Add(rowKey, rowData);
								}
							}
						}
						#endregion

						#region W-2S
						command.Parameters.Clear();
						command.CommandText = "ESP_GetEmployeesStateW2s";
						command.Parameters.AddWithValue("@SnapshotID", this.SnapshotID);
						command.Parameters.AddWithValue("@CompanyID", null);
						command.Parameters.AddWithValue("@EmployeeID", null);
						command.Parameters.AddWithValue("@State", null);

						using (SqlDataReader reader = command.ExecuteReader())
						{
							while (reader.Read())
							{
								CompanyEmployeeStateKey rowKey = CachingKey.GetKeyFromSqlDataReader<CompanyEmployeeStateKey>(reader);

								// Same merge rule: a W-2 row whose key was already loaded from the
								// SUTA results lands in that key's dictionary.
								if (temp.ContainsKey(rowKey))
								{
									Dictionary<string, object> tempRow = temp[rowKey];
									tempRow = this.GetDataFromSqlDataReaderAndPlaceInExistingDictionary(reader, tempRow);
									temp[rowKey] = tempRow;
								}
								else
								{
									Dictionary<string, object> rowData = this.GetDataFromSqlDataReader(reader);
									temp.Add(rowKey, rowData);
								}
							}
						}
						#endregion

						#region state breakdown
						command.Parameters.Clear();
						command.CommandText = "ESP_GetEmployeesStateOthers";
						command.Parameters.AddWithValue("@SnapshotID", this.SnapshotID);
						command.Parameters.AddWithValue("@CompanyID", null);
						command.Parameters.AddWithValue("@EmployeeID", null);
						command.Parameters.AddWithValue("@State", null);
		

						using (SqlDataReader reader = command.ExecuteReader())
						{
							while (reader.Read())
							{
								CompanyEmployeeStateKey rowKey = CachingKey.GetKeyFromSqlDataReader<CompanyEmployeeStateKey>(reader);

								// Same merge rule for the third result set, so one dictionary can
								// end up holding columns from all three procedures.
								if (temp.ContainsKey(rowKey))
								{
									Dictionary<string, object> tempRow = temp[rowKey];
									tempRow = this.GetDataFromSqlDataReaderAndPlaceInExistingDictionary(reader, tempRow);
									temp[rowKey] = tempRow;
								}
								else
								{
									Dictionary<string, object> rowData = this.GetDataFromSqlDataReader(reader);
									temp.Add(rowKey, rowData);
								}
							}
						}
						#endregion
					}
				}

				// The fan-out runs once, after all three procedures, so each merged dictionary is
				// filed under its generated keys only once.
				this._employeeForStateCache = new Dictionary<CompanyEmployeeStateKey, List<Dictionary<string, object>>>();
				foreach (CompanyEmployeeStateKey rowKey in temp.Keys)
				{
					List<CompanyEmployeeStateKey> matchKeys = rowKey.GenerateAllNullKeyCombinations<CompanyEmployeeStateKey>();

					foreach (CompanyEmployeeStateKey matchKey in matchKeys)
					{
						if (!this._employeeForStateCache.ContainsKey(matchKey))
						{
							this._employeeForStateCache.Add(matchKey, new List<Dictionary<string, object>>());
						}

						this._employeeForStateCache[matchKey].Add(temp[rowKey]);
					}
				}
			}

			// When no merged row was filed under the exact (companyID, employeeID, state) key, the
			// sequence is empty.
			if (this._employeeForStateCache.Count > 0 && this._employeeForStateCache.ContainsKey(key))
			{
				foreach (var row in this._employeeForStateCache[key])
				{
					yield return row;
				}

			}
		}
		#endregion
	}
}
