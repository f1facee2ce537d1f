/*
 * Pulls payroll data out of a Dynamics SL company database and uploads it in segmented files.
 * GetGSCPayCheckData drives the whole run: it stores the connection details in static fields and
 * installs the GO objects from an embedded script when they are missing. It then runs the fill
 * procedures, builds one INSERT…SELECT per sync object, empties and refills each "<Origin>TABLE"
 * staging table, and splits the rows into 10,000-row segments. Each segment becomes a file on a
 * five-thread pool and is uploaded on a twenty-thread pool. CreateBulkToSyncFile and RunSqlFile
 * connect with the static fields, so those fields must be set first.
 */
#pragma warning disable 649
using Syvetix;
using Syvetix.GSUtils;
using GOSyncUtils;
using IGOConnector;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Data.Odbc;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Xml.XPath;
using System.Xml.Serialization;
using System.Threading;
using SL_GOConnector.Properties;
#pragma warning restore 649


namespace SL_GOConnector
{
    public class SLConnector : IGOConnectorDataSource
    {
        /// <summary>
        /// Static, so every instance shares these connection details. GetGSCPayCheckData overwrites
        /// them on each call, and the pool workers and RunSqlFile read them from there.
        /// </summary>
        public static string Server;
        public static string Database;
        public static string Username;
        public static string Password;
        /// <summary>
        /// Written by FillBulkInsertTable on pool worker threads and read by GetGSCPayCheckData
        /// once the pool drains; volatile keeps the write visible across threads.
        /// </summary>
        private volatile bool fillFailed;

        /// <summary>
        /// Builds a SQL-authentication connection string and returns the connection unopened;
        /// callers open and dispose it.
        /// </summary>
        public SqlConnection GetNewSqlConnection(string server, string database, string username, string password)
        {
            SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder();
            builder.DataSource = server;
            builder.InitialCatalog = database;
            builder.UserID = username;
            builder.Password = password;
            return new SqlConnection(builder.ConnectionString);
        }
        
        /// <summary>
        /// Expects a dictionary whose first entry has the SQL to run as its key and server,
        /// database, username and password, in that order, as its value. Any other object does
        /// nothing. Failures are logged with the SQL and end the sync once every insert has run.
        /// </summary>
        private void FillBulkInsertTable(object o)
        {
            // Starts empty so that a failure before the key is read logs an empty statement
            // instead of a stale one.
            string sql = "";
            try
            {
                if (o is Dictionary<string, string[]>)
                {
                    // Only the first entry is read, and its value must hold at least four elements
                    // in the order server, database, username, password.
                    string[] serverInfo = (o as Dictionary<string, string[]>).Values.ToArray()[0];
                    sql = (o as Dictionary<string, string[]>).Keys.ToArray()[0];
                    using (SqlConnection scon = this.GetNewSqlConnection(serverInfo[0], serverInfo[1], serverInfo[2], serverInfo[3]))
                    {
                        if (scon.State != System.Data.ConnectionState.Open)
                            scon.Open();
                        
                        SqlCommand comd = new SqlCommand(sql, scon);
                        comd.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.WriteToLog(string.Format("Exception filling bulkToSyncTable.  Insert SQL: {0}", sql), ex);
                // Does not rethrow, so the remaining queued inserts still run; the caller checks
                // the flag after the pool is empty.
                fillFailed = true;
            }
        }        

        /// <summary>
        /// Returns null when it finishes; any exception is logged and rethrown to the caller. The
        /// run has three pool phases in sequence: staging inserts, file creation and uploads.
        /// </summary>
        public PaycheckData GetGSCPayCheckData(int parentCompanyID, int syncID, TheirCompany company, int yearToSync, string server, string database, string username, string password)
        {
            try
            {
                SLConnector.Server = server;
                SLConnector.Database = database;
                SLConnector.Username = username;
                SLConnector.Password = password;

                // A single worker makes the staging inserts run one at a time.
                GOThreadPool pool = new GOThreadPool(1);
                // The order of this list sets the order of truncation, insert generation and
                // segment queuing.
                List<SyncObject> syncObjects = this.GetObjectsToSyncUp();
                List<string> insertScripts = new List<string>();
                using (SqlConnection scon = this.GetNewSqlConnection(server, database, username, password))
                {
                    scon.Open();
                    // A company database without the GO objects gets them first.
                    if ((int)new SqlCommand("SELECT COUNT(*) FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME = 'GO_PayRunHistory'", scon).ExecuteScalar() == 0)
                        this.RunSqlFile(null, Resources.GO_SL_SQL, database);
                    // Runs on the same open connection; a failure in the procedures is rethrown
                    // and aborts the sync through the outer catch.
                    this.RunDataFillProcs(scon, company.TheirCompanyID);
                    // Returns one statement per sync object. If it hits an error it logs it and
                    // returns only the statements built so far.
                    insertScripts = this.BuildInsertStatements(syncObjects, scon);
                }

                using (SqlConnection scon = this.GetNewSqlConnection(server, database, username, password))
                {
                    if (scon.State != System.Data.ConnectionState.Open)
                        scon.Open();
                    foreach (var syncObj in syncObjects)
                    {
                        SqlCommand comd = new SqlCommand();
                        comd.Connection = scon;
                        // For Origin "GO_Employees" this empties GO_EmployeesTABLE only if it
                        // exists; a failure is logged and the loop moves on to the next table.
                        comd.CommandText = string.Format("IF EXISTS ( SELECT * FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME = '{0}TABLE' ) TRUNCATE TABLE {0}TABLE", syncObj.Origin);
                        try
                        {
                            comd.ExecuteNonQuery();
                        }
                        catch (Exception ex)
                        {                            
                            Logger.WriteToLog("Exception truncating a table", ex);
                        }
                    }
                }

                // Reset before queuing so a failure from an earlier call on this instance doesn't
                // carry over.
                fillFailed = false;
                foreach (var insert in insertScripts)
                {
                    Dictionary<string, string[]> message = new Dictionary<string,string[]>();
                    // Each message holds a single entry, the statement keyed to the credentials,
                    // which is the shape FillBulkInsertTable expects.
                    message.Add(insert, new string[] {server, database, username, password});
                    pool.QueueWorkItem(new KeyValuePair<object, System.Delegate>(message, new ParameterizedThreadStart(this.FillBulkInsertTable)));
                }
                // Spins until the pool reports no pending work, so every insert has finished
                // before the flag is read.
                while (pool.HasMoreWork()) { }
                pool.Dispose();
                // Thrown only after every insert has been attempted; the outer catch logs it and
                // rethrows.
                if (fillFailed)
                    throw new Exception("One or more bulk to sync tables could not be filled.");
                pool = new GOThreadPool(5);
                Dictionary<SyncObject, int> syncObjRows = new Dictionary<SyncObject, int>();
                using (SqlConnection con = this.GetNewSqlConnection(server, database, username, password))
                {
                    if (con.State != ConnectionState.Open) 
                        con.Open();
                    foreach (SyncObject obj in syncObjects)
                    {
                     SqlCommand comd = new SqlCommand();
                     comd.Connection = con;
                     comd.CommandText = string.Format("SELECT COUNT(*) FROM {0}TABLE", obj.Origin);
                     try
                     {
                         int count = (int)comd.ExecuteScalar();
                         // Segment count is count / 10000 + 1. For example, 25,000 rows give 3
                         // segments, exactly 20,000 also give 3 with an empty last range, and 0
                         // rows give 1. An object whose count fails is left out of the dictionary
                         // and gets no files.
                         syncObjRows.Add(obj, (count / 10000) + 1);
                     }
                     catch (Exception ex)
                     {
                         MultiLogger.WriteToLog("ABRIDGED_LOG", "Exception in the following SQL statement:", ex);
                     }                    
                    }                    
                }
                                
                List<BulkToSyncObject> bulkObjects = new List<BulkToSyncObject>();
                foreach (SyncObject syncObj in syncObjRows.Keys)
                {
                    for (int rowsIndex = 0; rowsIndex < syncObjRows[syncObj]; rowsIndex++)
                    {
                        BulkToSyncObject bulkObject = new BulkToSyncObject();
                        bulkObject.ParentCompanyID = parentCompanyID;
                        bulkObject.Segment = rowsIndex;
                        bulkObject.SyncID = syncID;
                        bulkObject.Transmitted = false;
                        bulkObject.SyncObj = syncObj;
                        bulkObject.CompanyID = company.TheirCompanyID;
                        // For segment 2 this selects RowNum BETWEEN 20001 and 30000, so the ranges
                        // assume RowNum starts at 1 and has no gaps.
                        bulkObject.Query = string.Format("SELECT * FROM {0}TABLE WHERE RowNum BETWEEN {1} and {2}", bulkObject.SyncObj.Origin, (10000 * (bulkObject.Segment) + 1), 10000 * (bulkObject.Segment + 1));
                        bulkObjects.Add(bulkObject);
                        // Each segment is queued as soon as it is built; CreateBulkToSyncFile sets
                        // FileLocation on the same object that the upload phase later reads from
                        // bulkObjects.
                        pool.QueueWorkItem(new KeyValuePair<object, System.Delegate>(bulkObject, new ParameterizedThreadStart(CreateBulkToSyncFile)));
                    }
                }

                while (pool.HasMoreWork()) { }

                pool.Dispose();
                // Uploads start only after the file-creation pool has drained, so every
                // FileLocation has been set or left empty by then.
                pool = new GOThreadPool(20);

                foreach (BulkToSyncObject bulkObj in bulkObjects)
                {
                    pool.QueueWorkItem(new KeyValuePair<object, Delegate>(bulkObj, new ParameterizedThreadStart(SendBulkToSyncFile)));
                }

                while (pool.HasMoreWork()) { }
                pool.Dispose();
            }
            catch (Exception ex)
            {
                Logger.WriteToLog("Exception syncing paycheck data", ex);
                throw;
            }
            // A successful run returns null; no PaycheckData is built here.
            return null;
        }

        /// <summary>
        /// Transmitted ends true when the file could not be created or the upload succeeded. The
        /// local file is deleted only after the upload succeeded.
        /// </summary>
        private void SendBulkToSyncFile(object obj)
        {
            BulkToSyncObject bulkObj = obj as BulkToSyncObject;
            // An empty location means file creation produced nothing. The segment is logged and
            // marked transmitted so it is not uploaded.
            if (string.IsNullOrEmpty(bulkObj.FileLocation))
            {
                Logger.WriteToLog(string.Format("Exception creating a bulk to sync file for table {0}", bulkObj.SyncObj.Origin));
                bulkObj.Transmitted = true;
                return;
            }
            // SyncID 42, Destination "Employees" and segment 3 give "42_Employees_3.dat".
            string fileName = string.Format("{0}_{1}_{2}.dat", bulkObj.SyncID, bulkObj.SyncObj.Destination, bulkObj.Segment);
            try
            {
                SyncUtils.SendBulkToSyncFile(webKey, bulkObj.ParentCompanyID, bulkObj.SyncID, bulkObj.FileLocation, fileName, true, bulkObj.SyncObj.Destination);
            }
            catch (Exception ex)
            {
                Logger.WriteToLog(string.Format("Exception sending a bulk to sync file for table {0}", bulkObj.SyncObj.Origin), ex);
                // After a failed upload, Transmitted stays false and the local file is kept.
                return;
            }
            try
            {
                File.Delete(bulkObj.FileLocation);
            }
            catch (Exception ex)
            {
                // A failed delete is only logged; the segment still counts as transmitted because
                // the upload went through.
                MultiLogger.WriteToLog("ABRIDGED_LOG", "Exception deleting a partial file.  Its encrypted and zipped so I'm just gonna log it and move on", ex);
            }
            bulkObj.Transmitted = true;
        }

        /// <summary>
        /// Runs on a pool worker and uses the shared static credentials, not values carried on the
        /// object. The connection is passed to the helper without being opened here. No exception
        /// is caught in this method.
        /// </summary>
        public void CreateBulkToSyncFile(object o)
        {
            BulkToSyncObject bulkObj = o as BulkToSyncObject;

            using (SqlConnection scon = this.GetNewSqlConnection(SLConnector.Server, SLConnector.Database, SLConnector.Username, SLConnector.Password))
            {                
                    bulkObj.FileLocation = SyncUtils.CreateBulkToSyncPartialFile(webKey, bulkObj.SyncID, bulkObj.ParentCompanyID, bulkObj.Segment, bulkObj.SyncObj.Destination, bulkObj.Query, bulkObj.CompanyID, scon, null);
            }
        }       
        
        /// <summary>
        /// Reads the dbo column list of each Origin table and builds "INSERT INTO
        /// [dbo].[OriginTABLE]( [A] , [B] )SELECT gs.[A] as [A], gs.[B] as [B] FROM Origin gs
        /// (NOLOCK)". The staging table must therefore have the same column names.
        /// </summary>
        private List<string> BuildInsertStatements(List<SyncObject> syncObjects, SqlConnection scon)
        {
            List<string> returnList = new List<string>();
            try
            {
                if (scon.State != ConnectionState.Open) 
                    scon.Open();
                List<string> headers = new List<string>();
                foreach (SyncObject obj in syncObjects)
                {
                    SqlCommand comd = new SqlCommand();
                    comd.Connection = scon;
                    StringBuilder tableBuilder = new StringBuilder();

                    StringBuilder insertBuild = new StringBuilder();
                    insertBuild.Append(string.Format("INSERT INTO [dbo].[{0}TABLE]( ", obj.Origin));
                    // DISTINCT over name, type, length, precision and scale; the rows come in
                    // whatever order the server returns them, and that order sets the column order
                    // of both lists.
                    comd.CommandText = string.Format("SELECT DISTINCT COLUMN_NAME, DATA_TYPE, CHARACTER_MAXIMUM_LENGTH, NUMERIC_PRECISION, NUMERIC_SCALE "
                                                    + " FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME = '{0}' and TABLE_SCHEMA = 'dbo' ", obj.Origin);
                    
                    string strSelectBuild = "";
                    string historySelect = "";
                    using (GSSqlDataReader dr = (GSSqlDataReader)comd.ExecuteReader())
                    {
                        while (dr.Read())
                        {
                            string columnName = dr.GetString("COLUMN_NAME");
                            string dataType = dr.GetString("DATA_TYPE");
                            int charMaxLength = dr.GetInt("CHARACTER_MAXIMUM_LENGTH");


                            // Builds a column definition such as "[Name] varchar(50)," into
                            // tableBuilder, which ends up in headers.
                            tableBuilder.Append(string.Format("[{0}] {1}", columnName, dataType));

                            // The Comments column is left out of historySelect only; it is still
                            // inserted and selected.
                            if (columnName != "Comments")
                                historySelect += " gs.[" + columnName + "], ";

                            strSelectBuild += ("gs.[" + columnName + "] as [" + columnName + "], ");

                            insertBuild.Append(" [" + columnName + "] ,");
                            if (dataType == "varchar" || dataType == "nvarchar" || dataType == "char")
                            {
                                tableBuilder.Append("(" + charMaxLength + ")");
                            }
                            else if (dataType == "numeric" || dataType == "decimal")
                            {
                                tableBuilder.Append("(" + dr.GetInt("NUMERIC_PRECISION") + "," + dr.GetInt("NUMERIC_SCALE") + ") ");
                            }
                            tableBuilder.Append(",");
                        }
                    }
                    // Cuts from the last comma to the end, so " gs.[A],  gs.[B], " becomes "
                    // gs.[A],  gs.[B]".
                    if (historySelect.Contains(','))
                        historySelect = historySelect.Remove(historySelect.LastIndexOf(','));
                    if (strSelectBuild.Contains(','))
                        strSelectBuild = strSelectBuild.Remove(strSelectBuild.LastIndexOf(','));

                    // Turns the trailing comma of the last " [col] ," into the closing
                    // parenthesis. With no columns the last character is the space after "(", so
                    // nothing is replaced.
                    insertBuild.Replace(',', ')', insertBuild.Length - 1, 1);
                    string deleteConditions = "";
                    // deleteConditions is empty, so the SELECT copies every row of the Origin
                    // table.
                    insertBuild.Append(string.Format("SELECT {2} FROM {0} gs (NOLOCK) {1} ", obj.Origin, deleteConditions, strSelectBuild));
                    headers.Add(tableBuilder.ToString());
                    returnList.Add(insertBuild.ToString());
                }
            }
            catch (Exception ex)
            {

                // The error is logged instead of thrown, so the caller gets whatever statements
                // were built before the failure.
                Logger.WriteToLog(string.Format("Exception building the bulk to sync table insert."), ex);
            }
            return returnList;
        }
        
        public override string ToString()
        {
            return "Dynamics SL";
        }

        /// <summary>
        /// Counts the PRTran rows that match the calendar-year filter. It allows 300 seconds for
        /// the query and logs the count before returning it.
        /// </summary>
        private int GetPaycheckCount(string connectionString)
        {
            using (SqlConnection connection = new SqlConnection(connectionString))
            {
                connection.Open();
                SqlCommand selectNow = new SqlCommand("select COUNT(*) from PRTran (NOLOCK) where CalYr = YEAR(GETDATE()) or CalYr = 2017", connection);
                selectNow.CommandTimeout = 300;
                int payRecordCount = (int)selectNow.ExecuteScalar();
                Syvetix.GSUtils.Logger.WriteToLog("Got a count from prtran of " + payRecordCount); 
                return payRecordCount;
            }
        }
        
        /// <summary>
        /// Expects con to be open already, because nothing here opens it. Returns nine slots and
        /// leaves index 3 blank. If no company row matches, every slot except index 3 stays null.
        /// </summary>
        public string[] GetCompanyInfo(SqlConnection con, string companyID, string NU)
        {
            string[] returnArray = new string[9];
            try
            {
                using (SqlCommand comd = new SqlCommand("select CpnyName, Addr1, Addr2, City, State, Zip, IASEmailAddress, Phone from vs_Company where CpnyID = @companyID", con))
                {
                    comd.Parameters.AddWithValue("@companyID", (object)companyID ?? DBNull.Value);
                    using (GSSqlDataReader dr = (GSSqlDataReader)comd.ExecuteReader())
                    {
                        if (dr.Read())
                        {
                            returnArray[0] = dr.GetString("CpnyName");
                            returnArray[1] = dr.GetString("Addr1");
                            returnArray[2] = dr.GetString("Addr2");
                            returnArray[3] = string.Empty;
                            returnArray[4] = dr.GetString("City");
                            returnArray[5] = dr.GetString("State");
                            returnArray[6] = dr.GetString("Zip");
                            returnArray[7] = dr.GetString("IASEmailAddress");
                            returnArray[8] = dr.GetString("Phone");
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // On error only indexes 0–6 are blanked, so the email and phone slots stay null.
                Logger.WriteToLog("Error getting CompanyInfo from DYNAMICS DB.", e);
                returnArray[0] = string.Empty;
                returnArray[1] = string.Empty;
                returnArray[2] = string.Empty;
                returnArray[3] = string.Empty;
                returnArray[4] = string.Empty;
                returnArray[5] = string.Empty;
                returnArray[6] = string.Empty;
            }

            return returnArray;
        }

        /// <summary>
        /// Runs the GO_FillPayRunHistory and GO_FillPayRunTransactionHistory procedures for the current company,
        /// then GO_RefreshDDAInfo to refresh the employees' direct deposit account info.
        /// </summary>
        /// <param name="con">A SqlConnection to the company's database</param>
        /// <param name="slCompanyId">The ID of the current company in the database (as opposed to the UI company ID in GO_Company_Info)</param>
        private void RunDataFillProcs(SqlConnection con, string slCompanyId)
        {
            try
            {
                if (con.State != System.Data.ConnectionState.Open)
                    con.Open();

                SqlCommand com = new SqlCommand("", con);
                com.CommandType = CommandType.StoredProcedure;
                // CommandTimeout is in seconds, so this allows 3,600,000 seconds per procedure.
                com.CommandTimeout = 3600000;
                // Both fill procedures share the @SLCompanyID parameter. It is cleared before
                // GO_RefreshDDAInfo, which is called with no parameters.
                com.Parameters.AddWithValue("@SLCompanyID", slCompanyId);

                com.CommandText = "GO_FillPayRunHistory";                
                MultiLogger.WriteToLog("ABRIDGED_LOG", "Filling Pay Run History");
                com.ExecuteNonQuery();

                MultiLogger.WriteToLog("ABRIDGED_LOG", "Filling Pay Run Transaction History");
                com.CommandText = "GO_FillPayRunTransactionHistory";
                com.ExecuteNonQuery();

                MultiLogger.WriteToLog("ABRIDGED_LOG", "Refreshing DDA info");
                com.CommandText = "GO_RefreshDDAInfo";
                com.Parameters.Clear();
                com.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                MultiLogger.WriteToLog("ABRIDGED_LOG", "Exception trying to fill the pay run transaction history", ex);
                // Rethrown so GetGSCPayCheckData stops before building or filling any staging
                // table.
                throw ex;
            }
        }
        
        #region Modified objects to sync up.  

        /// <summary>
        /// Each entry pairs a source object name, which also serves as the staging-table prefix
        /// (GO_Employees → GO_EmployeesTABLE), with an upload destination name and key columns.
        /// </summary>
        public List<SyncObject> GetObjectsToSyncUp()
        {
            List<SyncObject> objectsToSyncUp = new List<SyncObject>();
            objectsToSyncUp.Add(new SyncObject("GO_Employees", "Employees", new string[] { "EmployeeID" }));
            objectsToSyncUp.Add(new SyncObject("GO_Benefits", "Benefits", new string[] { "BenefitCodeID" }));
            objectsToSyncUp.Add(new SyncObject("GO_CompanyLocations", "Locations", new string[] { "LocationID", "CompanyID" }));
            objectsToSyncUp.Add(new SyncObject("GO_Deductions", "Deductions", new string[] { "DeductionCodeID", "CompanyID" }));
            objectsToSyncUp.Add(new SyncObject("GO_EmployeeAddresses", "EmployeeAddresses"));
            objectsToSyncUp.Add(new SyncObject("GO_PayCodes", "PayCodes", new string[] { "PayCodeID", "CompanyID" }));
            objectsToSyncUp.Add(new SyncObject("GO_PayRecords", "PayRecordsBase", new string[] { "DEX_ROW_ID", "CompanyID" }, true));
            objectsToSyncUp.Add(new SyncObject("GO_TaxDetail", "TaxDetailBase", new string[] { "DEX_ROW_ID", "Code", "SubType", "CompanyID" }, true));
            objectsToSyncUp.Add(new SyncObject("GO_EarningsDetail", "EarningsDetailBase", new string[] { "DEX_ROW_ID", "CompanyID" }, true));
            objectsToSyncUp.Add(new SyncObject("GO_BenefitDetail", "BenefitDetailBase", new string[] { "DEX_ROW_ID", "CompanyID" }, true));
            objectsToSyncUp.Add(new SyncObject("GO_DeductionDetail", "DeductionDetailBase", new string[] { "DEX_ROW_ID", "CompanyID" }, true));
            objectsToSyncUp.Add(new SyncObject("GO_EmployeeDirectDepositHistory", "EmployeeDirectDepositHistory", new string[] { "DEX_ROW_ID" }));
            objectsToSyncUp.Add(new SyncObject("GO_EmployeeInternetInfo", "EmployeeInternetInformation", new string[] { "DEX_ROW_ID" }));
            objectsToSyncUp.Add(new SyncObject("GO_StateExemptionInfo", "StateExemptions", new string[] { "EmployeeID", "State" }));
            return objectsToSyncUp;
        }

        /// <summary>
        /// Runs an SQL file line by line, splitting by the GO that SQL uses as a line delimiter
        /// </summary>
        /// <param name="prog">The progress bar that shows the caller the progress of the file running</param>
        /// <param name="sql">The string read from the SQL file</param>
        /// <param name="database">The database we will attempt to install this onto.</param>
        /// <returns></returns>
        private string RunSqlFile(ProgressBar prog, string sql, string database)
        {
            // Splits on '\r' and '\n' separately, so each CRLF yields an extra empty entry that is
            // appended as another blank line.
            string[] sqlLines = sql.Split(("\r\n").ToCharArray());
            List<string> sqlStatements = new List<string>();
            string sqlString = string.Empty;
            //All lines in the file that are not statement delimiters will be appended into one SQL statement.
            //It will be stored for later execuction.
            foreach (string line in sqlLines)
            {
                // A line is a delimiter only when its trimmed text is exactly "GO" in any case.
                // "go" counts but "GOTO" does not. Text after the last delimiter is never added to
                // the list.
                if (line.Trim().ToUpper().StartsWith("GO") && line.Trim().Length == 2)
                {
                    sqlStatements.Add(sqlString.Trim());
                    sqlString = string.Empty;
                }
                else
                {
                    sqlString = sqlString + line + "\r\n";
                }
            }

            //the sql array will now contain all individual SQL queries that need to be executed to perform the entire file update.
            //we will run each one in order.
            try
            {
                string localDB = database;

                // Connects with the static fields, not the database argument; that argument only
                // appears in the error message.
                using (SqlConnection connection = this.GetNewSqlConnection(SLConnector.Server, SLConnector.Database, SLConnector.Username, SLConnector.Password))
                {
                    connection.Open();
                    SqlCommand comd = new SqlCommand("", connection);
                    comd.CommandTimeout = 3600;
                    foreach (string statement in sqlStatements)
                    {
                        // Skips the empty batches produced by consecutive delimiters.
                        if (statement.Trim() == string.Empty)
                        {
                            continue;
                        }
                        comd.CommandText = statement;
                        try
                        {
                            comd.ExecuteNonQuery();
                        }
                        catch(Exception e)
                        {
                            // Logs the failing batch, then rethrows so the outer catch stops the
                            // remaining batches.
                            Logger.WriteToLog(string.Format("Script Error. Guilty script: {0}", comd.CommandText));
                            throw e;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.WriteToLog("Error running sql script", ex);
                // Failure is reported through the returned message, and success returns null.
                // GetGSCPayCheckData ignores this value.
                return "There was an error attempting to install the Syvetix tables on the Dynamics SL company database '" + database + "'.";
            }
            return null;
        }

        public static string GOServiceKey = "YOUR_WEB_SERVICE_KEY";
        /// <summary>
        /// The key passed to both SyncUtils calls for file creation and upload.
        /// </summary>
        public static string webKey = "YOUR_WEB_SERVICE_KEY";
        
        #endregion
    }
}
