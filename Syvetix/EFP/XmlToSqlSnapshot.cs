/*
 * Loads an XML document into a new snapshot in SQL Server. The XML is first extracted into a
 * MagDataSet, which is then adjusted in place. Next, one header row is inserted into ESP_Snapshots
 * and its identity is read back. For each dataset table that has a mapping in MdsToEspTables, the
 * code reads the target table's column types and lengths from INFORMATION_SCHEMA and then inserts
 * every row, coercing each value to fit. The two static dictionaries hold the same table-name
 * mapping in both directions and are filled lazily on first access.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Text;
using System.Windows.Forms;
using XmlSourceIntegrator=Syvetix.EFP.XmlSourceIntegration;

namespace Syvetix.EFP
{
	public class XmlToSqlSnapshot
	{
		/// <summary>
		/// Returns the new SnapshotID. One connection and one command are reused for every
		/// statement, so parameters are cleared before each new statement.
		/// </summary>
		public static int LoadXmlToSqlSnapshot(byte[] xmlFile, string connectionString, int atlasID,
		                                       string jurisdiction, string type, string friendlyName, string submissionType)
		{
			XmlSourceIntegrator integration = new XmlSourceIntegrator();
			// New ProgressBar and Label controls, never placed on a form, are passed to fill
			// Extract's progress and status arguments.
			MagDataSet s = integration.Extract(new MemoryStream(xmlFile), new ProgressBar(), new ProgressBar(), new Label());
			
			// These three calls adjust the dataset before any row is read for insertion, so the
			// inserted rows reflect their results.
			s.CopyOld941ScheduleBIntoLiabilities(true);
			s.CopyOldPayrollTaxDepositsIntoLiabilities(true);
			s.Copy1099InfoFromBoxesToNewColumns(true);

			int snapshotID;

			using (SqlConnection conn = new SqlConnection(connectionString))
			{
				conn.Open();

				using (SqlCommand cmd = new SqlCommand("", conn))
				{
					cmd.CommandText =
						"insert into ESP_Snapshots (CreationDate, AtlasID, " +
						"FilingPaymentType, Type, Jurisdiction, FriendlyName, Frequency) " +
						"values (@CreationDate, @AtlasID, @FilingPaymentType, " +
						"@Type, @Jurisdiction, @FriendlyName, @Frequency)";

					DateTime dt = DateTime.Now;
					cmd.Parameters.AddWithValue("@CreationDate", dt);
					cmd.Parameters.AddWithValue("@AtlasID", atlasID);
					cmd.Parameters.AddWithValue("@FilingPaymentType", submissionType);
					cmd.Parameters.AddWithValue("@Type", type);
					cmd.Parameters.AddWithValue("@Jurisdiction", jurisdiction);
					// The suffix marks the snapshot's friendly name as coming from an XML load.
					cmd.Parameters.AddWithValue("@FriendlyName", friendlyName + " (Load From Xml)");
					cmd.Parameters.AddWithValue("@Frequency", "");
			
					cmd.ExecuteNonQuery();
					cmd.Parameters.Clear();
					cmd.CommandText = "select @@identity";

					// @@identity comes back as a numeric SQL value, which SqlClient returns as
					// decimal, so it is unboxed as decimal before it is narrowed to int.
					snapshotID = (int)(decimal)cmd.ExecuteScalar();
				
					foreach (string mdsTableName in MdsToEspTables.Keys)
					{
						string espTableName = MdsToEspTables[mdsTableName];
						cmd.CommandText =
							"select COLUMN_NAME, DATA_TYPE, CHARACTER_MAXIMUM_LENGTH " +
							"from INFORMATION_SCHEMA.COLUMNS where TABLE_NAME = @TableName";
						cmd.Parameters.Clear();
						cmd.Parameters.AddWithValue("@TableName", espTableName);

						Dictionary<string, string> dataTypes = new Dictionary<string, string>();
						Dictionary<string, int> columnMaxLengths = new Dictionary<string, int>();

						// Keyed by column name. Only columns whose CHARACTER_MAXIMUM_LENGTH is not
						// null, such as character types, get an entry in columnMaxLengths.
						using (SqlDataReader reader = cmd.ExecuteReader())
						{
							while (reader.Read())
							{
								dataTypes.Add(reader.GetString(0), reader.GetString(1));
								if (!reader.IsDBNull(2))
								{
									columnMaxLengths.Add(reader.GetString(0), reader.GetInt32(2));
								}
							}
						}

						// Mapped tables that are missing from the extracted dataset are skipped,
						// so they get no rows in this snapshot.
						if (s.Tables[mdsTableName] != null)
						{
							foreach (DataRow row in s.Tables[mdsTableName].Rows)
							{
								cmd.Parameters.Clear();

								string sql = String.Format("insert into [{0}] (SnapshotID", espTableName);
								string values = ") values (@SnapshotID";
								cmd.Parameters.AddWithValue("@SnapshotID", snapshotID);

								// The column list and the values list are built in step and follow
								// the dataset's column order. A dataset column is included only if
								// the target table has a column of the same name and the row's
								// value is not null.
								foreach (DataColumn col in row.Table.Columns)
								{
									// The target table stores parameter rows as Name/Value, so
									// ParameterName and ParameterValue are renamed here. They are
									// still checked below under their own names.
									if (row.Table.TableName == "CompanyEParameterInfo")
									{
										if (col.ColumnName == "ParameterName")
										{
											sql += ", Name";
											values += ", @Name";
											cmd.Parameters.AddWithValue("@Name", row[col]);
										}
										if (col.ColumnName == "ParameterValue")
										{
											sql += ", Value";
											values += ", @Value";
											cmd.Parameters.AddWithValue("@Value", row[col]);
										}
									}

									if (dataTypes.ContainsKey(col.ColumnName) && row[col] != null && row[col] != DBNull.Value)
									{
										// Truncation writes back into the dataset row. For
										// example, with a maximum length of 5, "ABCDEFG" becomes
										// "ABCDE".
										if (columnMaxLengths.ContainsKey(col.ColumnName))
										{
											string val = row[col].ToString();
											if (val.Length > columnMaxLengths[col.ColumnName])
											{
												row[col] = val.Substring(0, columnMaxLengths[col.ColumnName]);
											}
										}

										// The substring test also matches bigint, smallint and
										// tinyint. Example: "12.7" fails int parsing, parses as a
										// decimal, and is truncated to 12. Text that parses as
										// neither leaves the column out of the insert.
										if (dataTypes[col.ColumnName].Contains("int"))
										{
											int i = 0;
											if (!int.TryParse(row[col].ToString(), out i))
											{
												decimal d;
												if (!decimal.TryParse(row[col].ToString(), out d))
												{
													continue;
												}
												i = (int)d;
												row[col] = i;
											}
										}
										// The substring test matches date, datetime and
										// smalldatetime. A value that does not parse as a date
										// leaves the column out of the insert.
										if (dataTypes[col.ColumnName].Contains("date") && !DateTime.TryParse(row[col].ToString(), out dt))
										{
											continue;
										}

										if (dataTypes[col.ColumnName] == "bit")
										{
											string val = row[col].ToString();
											// Values starting with T, X, Y or 1 in any case count
											// as true, for example "Yes" or "x". Anything else,
											// such as "N" or "0", becomes false.
											if (val.ToUpper().StartsWith("T") || val.ToUpper().StartsWith("X") ||
											    val.ToUpper().StartsWith("Y") || val.ToUpper().StartsWith("1"))
											{
												if (col.ColumnName == "IsSubmitter")
												{
													row[col] = "1";
												}
												else
												{
													row[col] = true;
												}
											}
											else
											{
												row[col] = false;
											}
										}

										decimal amount;
										// Money or decimal columns whose text does not parse as a
										// decimal are left out of the insert.
										if ((dataTypes[col.ColumnName] == "money" || dataTypes[col.ColumnName] == "decimal") &&
										    !decimal.TryParse(row[col].ToString(), out amount))
										{
											continue;
										}
										sql += ", " + col.ColumnName;
										values += ", @" + col.ColumnName;
										cmd.Parameters.AddWithValue("@" + col.ColumnName, row[col]);
									}
								}

								cmd.CommandText = sql + values + ")";
								cmd.ExecuteNonQuery();
							}
						}
					}
					return snapshotID;
				}
			}
		}
		
		private static Dictionary<string, string> espToMdsTables = new Dictionary<string, string>();
		public static Dictionary<string, string> EspToMdsTables
		{
			get
			{
				// The table is filled only when it is empty, so the first caller builds it and
				// later calls return the same instance.
				if (espToMdsTables.Count == 0)
				{
					espToMdsTables.Add("ESP_Companies", "CompanyInfo");
					espToMdsTables.Add("ESP_Company1099Infos", "Company1099Info");
					espToMdsTables.Add("ESP_Company8027Infos", "Company8027Info");
					espToMdsTables.Add("ESP_Company940Infos", "Company940Info");
					espToMdsTables.Add("ESP_Company940StateCreditReductions", "Company940StateCreditReductions");
					espToMdsTables.Add("ESP_Company940ScheduleRs", "Company940ScheduleR");
					espToMdsTables.Add("ESP_Company941Infos", "Company941Info");
					espToMdsTables.Add("ESP_CompanyFederalW2Infos", "CompanyFederalW2Info");
					espToMdsTables.Add("ESP_CompanyLocalW2Infos", "CompanyLocalW2Info");
					espToMdsTables.Add("ESP_CompanyNewHireInfos", "CompanyNewHireInfo");
					espToMdsTables.Add("ESP_CompanyStateW2Infos", "CompanyStateW2Info");
					espToMdsTables.Add("ESP_CompanySutaInfos", "CompanySutaInfo");
					espToMdsTables.Add("ESP_Worksites", "CompanyWorksiteInfo");
					espToMdsTables.Add("ESP_CompanyWorkersCompensationInfos", "CompanyWorkersCompensationInfo");
					espToMdsTables.Add("ESP_Employees", "EmployeeInfo");
					espToMdsTables.Add("ESP_FederalW2s", "EmployeeFederalW2Info");
					espToMdsTables.Add("ESP_LocalW2s", "EmployeeLocalW2Info");
					espToMdsTables.Add("ESP_StateW2s", "EmployeeStateW2Info");
					espToMdsTables.Add("ESP_Sutas", "EmployeeSutaInfo");
					espToMdsTables.Add("ESP_StateOthers", "EmployeeStateOtherInfo");
					espToMdsTables.Add("ESP_Liabilities", "LiabilityInfo");
					espToMdsTables.Add("ESP_Payments", "PaymentInfo");
					espToMdsTables.Add("ESP_PaymentHistories", "PaymentHistoryInfo");
					espToMdsTables.Add("ESP_LiabilityDetails", "LiabilityDetailInfo");
					espToMdsTables.Add("ESP_ParametersAndValues", "CompanyEParameterInfo");
					espToMdsTables.Add("ESP_EncryptedFields", "CompanyEncryptedFieldInfo");
					espToMdsTables.Add("ESP_Totals", "TotalInfo");
					espToMdsTables.Add("ESP_Vendors", "VendorInfo");
					espToMdsTables.Add("ESP_Vendor1099s", "Vendor1099Info");
				}
				return espToMdsTables;
			}
		}
		
		private static Dictionary<string, string> mdsToEspTables = new Dictionary<string, string>();
		public static Dictionary<string, string> MdsToEspTables
		{
			get
			{
				if (mdsToEspTables.Count == 0)
				{
					// Builds the reverse map from EspToMdsTables. Dictionary.Add throws on a
					// duplicate key, so each dataset table name must appear only once as a value
					// above.
					foreach (string key in EspToMdsTables.Keys)
					{
						mdsToEspTables.Add(EspToMdsTables[key], key);
					}
				}
				return mdsToEspTables;
			}
		}
	}
}
