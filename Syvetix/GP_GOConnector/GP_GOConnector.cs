/*
 * Stages Dynamics GP payroll data in SQL Server tables and uploads it in 10,000-row segments.
 * GetGSCPayCheckData drives the main path. It stores the connection settings in static fields and
 * makes sure the GO objects exist. It then writes the W2 year and company ID into GO_Extras,
 * empties each view's "<Origin>TABLE" staging table and refills it on a five-thread pool with
 * INSERT…SELECT statements built from the view's columns. It then counts rows and creates one file
 * per segment, and uploads those files on a twenty-thread pool. Fill failures reach the driver
 * through a volatile flag; CreatePartialFile, SendFile and SendPartialFile form a separate path
 * that writes tab-delimited zipped files.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Syvetix;
using Syvetix.GSUtils;
using ICSharpCode.SharpZipLib.Zip;
using IGOConnector;
using IGOConnector.GOServiceSpace;
using GOSyncUtils;

namespace GP_GOConnector
{
  /// <summary>
  /// A named filter that pairs a column with the values allowed for each company; equality and the
  /// display text both come from Name alone.
  /// </summary>
  [Serializable()]
  public class LimitingFactor
  {
    public string Name;
    public string ColumnName;
    /// <summary>
    /// Keyed by company, so each company can carry its own list of accepted column values.
    /// </summary>
    public Dictionary<TheirCompany, List<string>> LimitingValues;

    /// <summary>
    /// Starts every field non-null, with empty strings and an empty dictionary, so callers can add
    /// values without a null check.
    /// </summary>
    public LimitingFactor()
    {
        Name = "";
        ColumnName = "";
        LimitingValues = new Dictionary<TheirCompany,List<string>>();
    }

    /// <summary>
    /// Stores the given references as-is, so a null dictionary passed here stays null.
    /// </summary>
    public LimitingFactor( string name, string columnName, Dictionary<TheirCompany, List<string>> limitingValues) 
    {
      Name = name;
      ColumnName = columnName;
      LimitingValues = limitingValues;
    }
    
    public override string ToString() 
    {
        return Name;
    }

    /// <summary>
    /// Two factors with the same Name are equal even when their columns or values differ.
    /// </summary>
    public override bool Equals(object obj)
    {
        return ((obj is LimitingFactor) && (Name.Equals(((LimitingFactor)obj).Name)));
    }

  }
  /// <summary>
  /// The GP data source: finds the views to sync, fills their staging tables, splits them into
  /// segments and hands each segment to the sync utilities for file creation and upload.
  /// </summary>
  [Serializable()]
  public class GPConnector : IGOConnectorDataSource
  {

    /// <summary>
    /// These four are static so the worker callback CreateBulkToSyncFile, which gets only the
    /// segment object, can open its own connection; they hold whatever the most recent
    /// GetGSCPayCheckData call assigned.
    /// </summary>
    public static string Server;
    public static string Database;
    public static string Username;
    public static string Password;
    public bool ExtensiveLogging = true;

    /// <summary>
    /// Changed only through updateAvailableThreadCount under fileLock.
    /// </summary>
    private static int availableThreads = 4;
    private static string webKey = "WEB_SERVICE_KEY_PLACEHOLDER";
    /// <summary>
    /// Volatile because FillBulkInsertTable sets it on pool threads while the driving thread reads
    /// it after the pool drains.
    /// </summary>
    private volatile bool fillFailed;

    public GPConnector()
    {
    }

    public override string ToString()
    {
        return "Dynamics GP";
    }

    /// <summary>
    /// Builds a new list on each call. Each entry pairs a source view (Origin) with a destination
    /// name and the key columns; Deductions passes null keys and TaxDetail alone passes a fifth
    /// argument. Origin also names the staging table "&lt;Origin&gt;TABLE", and Destination names
    /// the segment files.
    /// </summary>
    public List<SyncObject> GetObjectsToSyncUp()
    {
      return new List<SyncObject>
        {
          new SyncObject("GO_EmployeesToSync", "Employees", new[] {"EmployeeID"}, false), 
          new SyncObject("GO_Benefits", "Benefits", new[] {"BenefitCodeID"}, false), 
          new SyncObject("GO_CompanyLocations", "Locations", new[] {"DEX_ROW_ID"}, false),
          new SyncObject("GO_Deductions", "Deductions", null, false), 
          new SyncObject("GO_EmployeeAddresses", "EmployeeAddresses", new[] {"EmployeeID", "EmployeeAddressID"}, false), 
          new SyncObject("GO_PayCodes", "PayCodes", new[] {"PayCodeID"}, false), 
          new SyncObject("GO_PayRecordsView", "PayRecordsBase", new[] {"DEX_ROW_ID","CompanyID"}, false),
          new SyncObject("GO_TaxDetail", "TaxDetailBase", new[] {"Code", "DEX_ROW_ID", "SubType", "CompanyID"}, true, "GO_TaxDetailTable"),
          new SyncObject("GO_EarningsDetail", "EarningsDetailBase", new[] {"DEX_ROW_ID","CompanyID"}, false),
          new SyncObject("GO_BenefitDetail", "BenefitDetailBase", new[] {"DEX_ROW_ID","CompanyID"}, false),
          new SyncObject("GO_DeductionDetail", "DeductionDetailBase", new[] {"DEX_ROW_ID","CompanyID"}, false),
          new SyncObject("GO_EmployeeDirectDepositHistory", "EmployeeDirectDepositHistory", new[] {"DEX_ROW_ID"}, false),
          new SyncObject("GO_EmployeeInternetInfo", "EmployeeInternetInformation", new[] {"DEX_ROW_ID"}, false),
          new SyncObject("GO_TimeOffCodes", "TimeOffCodes", new[] {"TimeOffCode"}, false),
          new SyncObject("GO_TimeOffValues", "TimeOffValues", new[] {"EmployeeID","TimeOffCode","DateObservedUTC","CheckNumber"}, false),
          new SyncObject("GO_Departments", "Departments", new[] { "DepartmentID" }, false),
          new SyncObject("GO_Positions", "Positions", new[] { "Position" }, false),
          new SyncObject("GO_StateExemptions", "StateExemptions", new[] { "EmployeeID", "State" }, false),
          new SyncObject("GO_EmployeePayCodes", "EmployeePayCodes", new[] { "EmployeeID", "PaycodeID" }, false)
        };
    }

    /// <summary>
    /// Runs the full staging and upload pass for one company and year. The connection arguments are
    /// copied into the static fields first, because later worker threads read them there. Any
    /// exception is logged and rethrown to the caller.
    /// </summary>
    public PaycheckData GetGSCPayCheckData(int pcid, int syncid, TheirCompany tc, int year, string server, string database, string username, string password)
    {
        try
        {
            Server = server;
            Database = database;
            Username = username;
            Password = password;


            // Five workers for filling the staging tables; the pool is disposed and replaced
            // before each later phase.
            GOThreadPool gtp = new GOThreadPool(5);

            var objectsList = GetObjectsToSyncUp();
            List<string> createStatements = new List<string>();
            using (SqlConnection con = GetNewSqlConnection(server, database, username, password))
            {
                if (con.State != ConnectionState.Open)
                    con.Open();
                // A company database without the GO objects gets them first.
                if ((int)new SqlCommand("SELECT COUNT(*) FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME = 'GO_Extras'", con).ExecuteScalar() == 0)
                    SqlUtils.ExecuteScript(Properties.Resources.GO_SyncSql, con);

                // The existing W2Year and CompanyID rows are removed before the inserts, so each
                // name appears once per run; a failed delete is only logged.
                var sc = new SqlCommand();
                sc.Connection = con;
                sc.CommandText = "DELETE FROM GO_Extras where Name in ( \'W2Year\' , \'CompanyID\')";
                try
                {
                    sc.ExecuteNonQuery();
                }
                catch (Exception ex)
                {
                    Logger.WriteToLog("Exception deleting existing GO_Extras data.  Current Sql is: " + sc.CommandText + Environment.NewLine, ex);
                }
                // This insert is not wrapped in its own try, so a failure here goes to the outer
                // catch and ends the run.
                sc.CommandText = String.Format("INSERT INTO GO_Extras(Name, Value) values ( \'W2Year\', \'{0}\')", year);
                sc.ExecuteNonQuery();
                // The company ID is passed as a parameter and converted to its string form,
                // because Value holds text.
                sc.CommandText = "INSERT INTO GO_Extras(Name, Value) values (\'CompanyID\', @CompanyID)";
                sc.Parameters.AddWithValue("@CompanyID", Convert.ToString((object)tc.TheirCompanyID));
                try
                {
                    sc.ExecuteNonQuery();
                }
                catch (Exception ex)
                {
                    Logger.WriteToLog("Exception inserting into GO_Extras.  Current SQL is: " + sc.CommandText + Environment.NewLine, ex);
                }

                // Uses the still-open connection. If building fails part way, only the statements
                // built before the failure come back, because BuildInsertStatements logs and
                // returns its partial list.
                createStatements = BuildInsertStatements(objectsList, con);
            }
            Logger.WriteToLog("Finished Building the insert statements.");

            // Empties every staging table before it is refilled, so rows from an earlier run are
            // not sent again.
            using (var tcon = GetNewSqlConnection(server, database, username, password))
            {
                if (tcon.State != ConnectionState.Open)
                    tcon.Open();
                foreach (var syncObject in objectsList)
                {
                    var tsc = new SqlCommand();
                    tsc.Connection = tcon;
                    // The EXISTS guard skips views whose staging table has not been created, so a
                    // missing table does not stop the loop.
                    tsc.CommandText =
                        String.Format(
                            "IF EXISTS ( SELECT * FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME = '{0}TABLE' ) TRUNCATE TABLE {0}TABLE",
                            syncObject.Origin);
                    try
                    {
                        tsc.ExecuteNonQuery();
                    }
                    catch (Exception ex)
                    {
                        Logger.WriteToLog("Exception truncating a table", ex);
                    }
                }
            }


            // Cleared before queuing so that only failures from this fill phase can trigger the
            // exception below.
            fillFailed = false;
            foreach (var insert in createStatements)
            {
                var pms = new Dictionary<string, string[]>();
                pms.Add(insert, new[] { server, database, username, password });
                Logger.WriteToLog("Queuing a new object to be created.  With the following parameters: Sql: " + insert);
                // Each work item is a one-entry dictionary from the SQL text to [server, database,
                // username, password], because the callback receives a single object;
                // FillBulkInsertTable unpacks it.
                gtp.QueueWorkItem(new KeyValuePair<Object, Delegate>(pms, new ParameterizedThreadStart(FillBulkInsertTable)));
            }
            // Loops until the pool reports no remaining work, so every staging table is filled
            // before the rows are counted.
            while (gtp.HasMoreWork())
            {
            }
            gtp.Dispose();
            // Checked only after the pool is disposed, so one failed fill stops the run before any
            // segment files are made from incomplete tables.
            if (fillFailed)
                throw new Exception("One or more bulk to sync tables could not be filled.");
            gtp = new GOThreadPool(5);

            //get the counts & put in queued work items
            Dictionary<SyncObject, int> tableCounts = new Dictionary<SyncObject, int>();
            // Counts each staging table to decide how many segment files it needs.
            using (SqlConnection mcon = GetNewSqlConnection(server, database, username, password))
            {
                if (mcon.State != ConnectionState.Open)
                    mcon.Open();

                foreach (var syncObject in objectsList)
                {
                    var msc = new SqlCommand();
                    msc.Connection = mcon;
                    msc.CommandText = String.Format("SELECT COUNT(*) FROM {0}TABLE", syncObject.Origin);
                    try
                    {
                        var count = (int)msc.ExecuteScalar();
                        // Integer division plus one gives the segment count. For example, 25,000
                        // rows give 25000/10000+1 = 3 segments, and 0 rows still give 1. If the
                        // count query throws, the object gets no entry and no segments.
                        tableCounts.Add(syncObject, (count / 10000) + 1); //here is the segment count!
                    }
                    catch (Exception ex)
                    {
                        MultiLogger.WriteToLog("ABRIDGED_LOG", "Exception in the following SQL statement:", ex);
                    }
                }
            }


            // Kept in a list so the same segment objects, with the FileLocation set during
            // creation, can be queued again for upload.
            var bulkObjects = new List<BulkToSyncObject>();
            foreach (var syncObject in tableCounts.Keys)
            {
                for (var i = 0; i < tableCounts[syncObject]; i++)
                {
                    var bulkToSyncObject = new BulkToSyncObject();
                    bulkToSyncObject.ParentCompanyID = pcid;
                    bulkToSyncObject.Segment = i;
                    bulkToSyncObject.SyncID = syncid;
                    bulkToSyncObject.Transmitted = false;
                    bulkToSyncObject.SyncObj = syncObject;
                    bulkToSyncObject.CompanyID = tc.TheirCompanyID;
                    // RowNum ranges are 1-based. Segment 0 covers rows 1–10000 and segment 2
                    // covers 20001–30000, so consecutive segments do not overlap.
                    bulkToSyncObject.Query = String.Format("SELECT * FROM {0}TABLE WHERE RowNum BETWEEN {1} and {2}", bulkToSyncObject.SyncObj.Origin, 10000 * bulkToSyncObject.Segment + 1, 10000 * (bulkToSyncObject.Segment + 1));
                    bulkObjects.Add(bulkToSyncObject);
                    // Creation runs on the five-thread pool, and upload waits until every file is
                    // made.
                    gtp.QueueWorkItem(new KeyValuePair<Object, Delegate>(bulkToSyncObject, new ParameterizedThreadStart(CreateBulkToSyncFile)));
                }
            }

            while (gtp.HasMoreWork())
            {
            }
            gtp.Dispose();

            // Twenty workers for uploads, more than the database phases use.
            gtp = new GOThreadPool(20);
            foreach (var b2so in bulkObjects)
            {
                gtp.QueueWorkItem(new KeyValuePair<Object, Delegate>(b2so, new ParameterizedThreadStart(SendBulkToSyncFile)));
            }

            while (gtp.HasMoreWork())
            { }
            gtp.Dispose();
        }
        catch (Exception ex)
        {
            Logger.WriteToLog("Exception gathering data", ex);
            throw ex;
        }
        return null;
    }

    /// <summary>
    /// Reads the company's name, address, contact and phone from SY01500 in the given system
    /// database, matched on INTERID. It returns nine entries in SELECT order. If no row matches,
    /// all nine stay null; if an exception occurs, it returns null.
    /// </summary>
    public string[] GetCompanyInfo(SqlConnection con, string companyID, string systemCatalogName)
    {
      var returnArray = new string[9];   
      try {
        // The system database name is placed into the SQL text as a three-part name prefix, while
        // the company ID goes in as a parameter.
        using (var sc = new SqlCommand(String.Format("select CMPNYNAM, ADDRESS1, ADDRESS2, ADDRESS3, CITY, STATE, ZIPCODE, ADRCNTCT, PHONE1 FROM {0}..SY01500 dyn where INTERID = @companyID", systemCatalogName), con))
        {
            // A null company ID is sent as an empty string, so the query runs and simply finds no
            // row.
            sc.Parameters.AddWithValue("@companyID", companyID ?? "");
            using (var sdr = (GSSqlDataReader)sc.ExecuteReader())
            {
                if (sdr.Read())
                {
                    returnArray[0] = sdr.GetString(0);
                    returnArray[1] = sdr.GetString(1);
                    returnArray[2] = sdr.GetString(2);
                    returnArray[3] = sdr.GetString(3);
                    returnArray[4] = sdr.GetString(4);
                    returnArray[5] = sdr.GetString(5);
                    returnArray[6] = sdr.GetString(6);
                    returnArray[7] = sdr.GetString(7);
                    returnArray[8] = sdr.GetString(8);
                }
            }
        }
      }
      catch (Exception e)
      {
        Logger.WriteToLog("Error getting CompanyInfo from DYNAMICS DB.", e);
        return null;
      }

      return returnArray;
    }

    //-- Additional Methods

    private void CreateBulkToSyncFile(Object o)
    {
        // Works on a pool thread. It opens its own connection from the static settings and stores
        // the path returned by SyncUtils, which SendBulkToSyncFile checks before uploading.
        var b2so = o as BulkToSyncObject;
        using (var con = GetNewSqlConnection(GPConnector.Server, GPConnector.Database, GPConnector.Username, GPConnector.Password))
        {
            b2so.FileLocation = SyncUtils.CreateBulkToSyncPartialFile(webKey, b2so.SyncID, b2so.ParentCompanyID, b2so.Segment, b2so.SyncObj.Destination, b2so.Query, b2so.CompanyID, con, null);
        }
    }

    private void SendBulkToSyncFile(Object o)
    {
        var b2so = o as BulkToSyncObject;
        // An empty path means creation did not produce a file. The segment is marked Transmitted
        // without an upload and the method returns.
        if (String.IsNullOrEmpty(b2so.FileLocation))
        {
            Logger.WriteToLog(String.Format("Exception creating a bulk to sync file for table {0}", b2so.SyncObj.Origin));
            b2so.Transmitted = true;
            return;
        }
        // For example, sync 7, destination Employees, segment 2 gives "7_Employees_2.dat".
        var destinationFileName = String.Format("{0}_{1}_{2}.dat", b2so.SyncID, b2so.SyncObj.Destination, b2so.Segment);
        try
        {
            SyncUtils.SendBulkToSyncFile(webKey, b2so.ParentCompanyID, b2so.SyncID, b2so.FileLocation, destinationFileName, true, b2so.SyncObj.Destination);
        }
        catch (Exception ex)
        {
            Logger.WriteToLog(String.Format("Exception sending a bulk to sync file for table {0}", b2so.SyncObj.Origin), ex);
            // A failed upload returns before the delete, so the local file stays and Transmitted
            // stays false.
            return;
        }
        // The local file is deleted only after the upload succeeded.
        try
        {
            File.Delete(b2so.FileLocation);
        }
        catch (Exception ex)
        {
            MultiLogger.WriteToLog("ABRIDGED_LOG", "Exception deleting a partial file.  Its encrypted and zipped so I'm just gonna log it and move on", ex);
        }
        // Transmitted is set here only after the upload succeeded.
        b2so.Transmitted = true;
    }


    /// <summary>
    /// Every connection in this class goes through here; callers still check State and call Open
    /// when it is not already open.
    /// </summary>
    private SqlConnection GetNewSqlConnection(string Server, string Database, string Username, string Password)
    {
      return GreatPlains.GetSqlConnection(Server, Database, Username, Password);
    }

    /// <summary>
    /// Writes one segment's query result as tab-delimited text, zips it into a file in the current
    /// directory and starts a thread that uploads it. It returns true once that thread starts,
    /// without waiting for the upload; any exception before then is logged and gives false.
    /// </summary>
    private static bool CreatePartialFile(string connectionString, string queryText, int syncid, string destinationTableName, int segment, ThreadObject so, int parentCompanyID)
    {
      try
      {
        Logger.WriteToLog(String.Format("Creating File for Table: {0}", destinationTableName));
        using (var mySqlConnection = new SqlConnection(connectionString))
        {
          mySqlConnection.Open();
          var mySqlCommand = new SqlCommand();
          mySqlCommand.Connection = mySqlConnection;
          mySqlCommand.CommandText = queryText;

          // The raw file name is the plain concatenation, so sync 7, table Employees, segment 2
          // gives "7Employees2.dat", without the underscores the zipped file uses.
          using (var fStream = File.Create(String.Concat(syncid, destinationTableName, segment, ".dat")))
          {
            using (var tsw = new StreamWriter(fStream))
            {
              using (var sdr = mySqlCommand.ExecuteReader())
              {
                while (sdr.Read())
                {
                  // Every line begins with the sync ID and a tab, ahead of the row's own values.
                  tsw.Write(syncid);
                  tsw.Write("\t");
                  // The bound is FieldCount-1, so the loop writes columns 0 through FieldCount-2.
                  for (int j = 0; j < (sdr.FieldCount - 1); j++)
                  {
                    // The runtime type name is taken per value and used to pick the byte array and
                    // boolean branches.
                    string type = sdr[j].GetType().ToString();
                    if (sdr[j] is string && sdr[j] != null)
                    {
                      //empty string causes problems in bulk inserts!
                      if (sdr[j] == string.Empty)
                      {
                        tsw.Write(" ");
                      }
                      else
                      {
                        //tabs and carriage returns/new lines causes problems in bulk inserts!
                        tsw.Write(sdr[j].ToString().Replace("\t", " ").Replace("\r", "|").Replace("\n", "|"));
                      }
                    }
                    else if (type == "System.Byte[]")
                    {
                      //blobs need to be converted to a hex byte array                    
                      var info = (byte[])sdr[j];
                      // Two hex characters per byte. For example, bytes 0x0A and 0xFF are written
                      // as "0x0AFF" after upper-casing.
                      var builder = new StringBuilder(info.Length * 2);
                      foreach (var by in info)
                      {
                        builder.AppendFormat("{0:x2}", by);
                      }
                      tsw.Write("0x" + builder.ToString().ToUpper());

                    }
                    else if (type == "System.Boolean")
                    {
                      // Booleans are written as 1 or 0 rather than True or False.
                      if ((bool)sdr[j])
                      {
                        tsw.Write("1");
                      }
                      else
                      {
                        tsw.Write("0");
                      }
                    }
                    else
                    {
                      // Any other value goes through TextWriter.Write(object), which uses
                      // ToString; a DBNull value writes as an empty field.
                      tsw.Write(sdr[j]);
                    }


                    // A tab follows every written column except the one at FieldCount-2, which is
                    // the last one written, so no line ends with a separator.
                    if (j < (sdr.FieldCount - 2)) tsw.Write("\t");
                  }
                  tsw.WriteLine();
                }
              }
            }
          }
          // The text file is read back whole so it can be compressed in memory; its name is also
          // queued for cleanup.
          var fileBytes = File.ReadAllBytes(String.Concat(syncid, destinationTableName, segment, ".dat"));
          if (filesToCleanUp != null)
            filesToCleanUp.Add(String.Concat(syncid, destinationTableName, segment, ".dat"));

          using (var oStm = new MemoryStream(fileBytes))
          {
            using (var outputMemStream = new MemoryStream())
            {
              using (var zipStream = new ZipOutputStream(outputMemStream))
              {
                // The zip holds a single entry named after the destination table, sized from the
                // raw bytes.
                var newEntry = new ZipEntry(destinationTableName)
                {
                  DateTime = DateTime.UtcNow,
                  Size = oStm.Length
                };

                zipStream.PutNextEntry(newEntry);
                zipStream.Write(oStm.ToArray(), 0, Convert.ToInt32(oStm.Length));
                zipStream.Finish();
                // The zipped output goes to "<current directory>\7_Employees_2.dat" for the
                // example above; SendFile reads this name back from the same directory.
                var fileName = String.Format("{0}\\{1}_{2}_{3}.dat",
                                          Environment.CurrentDirectory, syncid, destinationTableName, segment);
                var friendlyName = String.Format("{0}_{1}_{2}.dat", syncid, destinationTableName, segment);
                var streamWriter = File.Create(fileName);
                streamWriter.Write(outputMemStream.ToArray(), 0, Convert.ToInt32(outputMemStream.Length));
                streamWriter.Close();
                zipStream.Close();

                // The upload runs on its own thread, so several segments can upload while this
                // method returns.
                var tobject = new Thread(unused => SendFile(so, parentCompanyID, syncid, friendlyName));
                tobject.Start();
              }
            }
          }
        }
        return true;
      }
      catch (Exception ex)
      {
        Logger.WriteToLog("Exception creating file.  Filename: " + destinationTableName, ex);
        return false;
      }
    }

    /// <summary>
    /// Reads the zipped file from the current directory and uploads it through GOWebService.
    /// Transmitted is set only after the call returns; a failure is logged and leaves it unchanged.
    /// </summary>
    private static void SendFile(ThreadObject to, int pcid, int syncid, string fileName)
    {
      try
      {
        using (var ws = new GOWebService())
        {
          var upload = File.ReadAllBytes(Environment.CurrentDirectory + "\\" + fileName);
          ws.UploadSyncDataFile("WEB_SERVICE_KEY_PLACEHOLDER", pcid, syncid, upload, fileName, true, to.SyncObj.Destination);
        }
        Logger.WriteToLog(String.Format("Finished sending file: {0}", fileName));
        to.Transmitted = true;
      }
      catch (Exception ex)
      {
        Logger.WriteToLog("Error uploading file!", ex);
      }
    }

    /// <summary>
    /// Lock object for the thread counter below.
    /// </summary>
    private static object fileLock = new object();
    private static readonly List<string> filesToCleanUp = new List<string>();


    /// <summary>
    /// The Synchronized attribute locks on the type for this static method, and the body also locks
    /// fileLock, so each increment or decrement runs alone.
    /// </summary>
    [MethodImpl(MethodImplOptions.Synchronized)]
    public static void updateAvailableThreadCount(bool add)
    {
        lock (fileLock)
        {
            if (add)
                availableThreads++;
            else
                availableThreads--;
        }
    }

    /// <summary>
    /// For each view it reads the column list from INFORMATION_SCHEMA and builds an "INSERT INTO
    /// [dbo].[&lt;view&gt;TABLE](cols) SELECT cols FROM &lt;view&gt;" statement. It returns one
    /// statement per view, in the order of the objects list.
    /// </summary>
    private List<string> BuildInsertStatements(List<SyncObject> objects, SqlConnection scon)
    {
        var insertQueries = new List<string>();
        try
        {
        if (scon.State != ConnectionState.Open)
        scon.Open();
        var createStatements = new List<string>();
            foreach (var o in objects)
            {
                var sc = new SqlCommand();
                sc.Connection = scon;
                var builder = new StringBuilder();
                var insertBuilder = new StringBuilder();
                // The target table name adds TABLE to the view name, matching the truncate and
                // count queries.
                insertBuilder.Append(String.Format("INSERT INTO [dbo].[{0}TABLE]( ", o.Origin));
                // The view name is placed into the metadata query text; only dbo columns are read.
                sc.CommandText = String.Format("SELECT DISTINCT COLUMN_NAME, DATA_TYPE, CHARACTER_MAXIMUM_LENGTH, NUMERIC_PRECISION, NUMERIC_SCALE  FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME = '{0}' and TABLE_SCHEMA = 'dbo' ", o.Origin);
                String columns = "";
                String columnsTrunk = "";
                using (var sdr = (GSSqlDataReader)sc.ExecuteReader())
                {
                    while (sdr.Read())
                    {
                        var col = sdr.GetString("COLUMN_NAME");
                        var dataType = sdr.GetString("DATA_TYPE");
                        var length = sdr.GetInt("CHARACTER_MAXIMUM_LENGTH");
                        // A column definition is built per column with its length or precision,
                        // but only the INSERT statement is returned.
                        builder.Append(String.Format("[{0}] {1}", col, dataType));
                        if( col != "Comments" )
                            columnsTrunk += " gs.[" + col + "], " ;
                        columns += "gs.[" + col + "] as [" + col + "], ";
                        insertBuilder.Append(" [" + col + "] ,");
                        // Character types get their maximum length and numeric/decimal get
                        // precision and scale. For example, decimal with precision 19 and scale 5
                        // becomes "[col] decimal(19,5)".
                        if (dataType == "varchar" || dataType == "nvarchar" || dataType == "char")
                        {
                            builder.Append("(" + length + ")");
                        }
                        else if (dataType == "numeric" || dataType == "decimal")
                        {
                            builder.Append("(" + sdr.GetInt("NUMERIC_PRECISION") + "," + sdr.GetInt("NUMERIC_SCALE") + ") ");
                        }

                        builder.Append(",");

                    }
                }
                // Cuts the text from the last comma onward to drop the trailing ", ". For example,
                // "gs.[A] as [A], gs.[B] as [B], " becomes "gs.[A] as [A], gs.[B] as [B]".
                if (columnsTrunk.Contains(','))
                    columnsTrunk = columnsTrunk.Remove(columnsTrunk.LastIndexOf(','));
                if (columns.Contains(','))
                        columns = columns.Remove(columns.LastIndexOf(','));
                    
                // Turns the trailing comma after the last insert column into the closing
                // parenthesis of the column list.
                insertBuilder.Replace(',', ')', insertBuilder.Length-1, 1);
                var whereClause = "";
                // The insert list and the SELECT list come from the same reader loop, so their
                // columns line up in the same order.
                insertBuilder.Append(String.Format("SELECT {2} FROM {0} gs (NOLOCK) {1} ", o.Origin, whereClause, columns));
                createStatements.Add(builder.ToString());
                insertQueries.Add(insertBuilder.ToString());
            }
        }
        catch (Exception ex)
        {
            Logger.WriteToLog(String.Format("Exception building the bulk to sync table insert."), ex);
        }
        // On an exception this still returns every statement built before it.
        return insertQueries;
    }


    /// <summary>
    /// Pool callback. It unpacks the one-entry dictionary queued by GetGSCPayCheckData and runs its
    /// INSERT on a new connection. Any failure is logged with the SQL and sets fillFailed, which
    /// the driver checks after the pool drains.
    /// </summary>
    private void FillBulkInsertTable(Object o)
    {
        string sql = "";
        try
        {
            if (o is Dictionary<string, string[]>)
            {
                // The dictionary always holds one entry, so the first value gives the connection
                // settings and the first key gives the SQL.
                var pms = (o as Dictionary<string, string[]>).Values.ToArray()[0];
                sql = (o as Dictionary<string, string[]>).Keys.ToArray()[0];

                using (SqlConnection con = GetNewSqlConnection(pms[0], pms[1], pms[2], pms[3]))
                {
                    if (con.State != ConnectionState.Open)
                        con.Open();

                    var sc = new SqlCommand(sql, con);
                    sc.ExecuteNonQuery();
                }
            }
        }
        catch (Exception ex)
        {
            Logger.WriteToLog(String.Format("Exception filling bulkToSyncTable.  Insert SQL: {0}", sql), ex);
            fillFailed = true;
        }
    }

    /// <summary>
    /// Computes a 0-based row range for the thread object's segment and passes the query to
    /// CreatePartialFile.
    /// </summary>
    private void SendPartialFile(Object to)
    {
        using (var mySqlConnection = new SqlConnection((to as ThreadObject).Connection))
        {
            mySqlConnection.Open();

            var mySqlCommand = new SqlCommand();
            mySqlCommand.Connection = mySqlConnection;

            // Segment 2, for example, gives start 20000 and end 29999.
            var endSegment = ((to as ThreadObject).Segment * 10000) + 9999;
            var startSegment = ((to as ThreadObject).Segment * 10000);

            // The arguments are passed as end then start, so placeholder {2} puts the start first
            // in BETWEEN.
            mySqlCommand.CommandText = String.Format("SELECT * FROM {0}Table WHERE RowNum BETWEEN {2} and {1}",
                                                     (to as ThreadObject).SyncObj.Origin, endSegment, startSegment);
            (to as ThreadObject).SyncObj.Segment++;

            // The segment number passed on is read from the ThreadObject itself, not from the
            // SyncObj counter increased just above.
            CreatePartialFile((to as ThreadObject).Connection, mySqlCommand.CommandText,
                              (to as ThreadObject).SyncID, (to as ThreadObject).SyncObj.Destination,
                              (to as ThreadObject).Segment, (to as ThreadObject), (to as ThreadObject).PCID);

        }
    }
  }


    /// <summary>
    /// Holds a list of sync objects together with a sync ID and a connection string.
    /// </summary>
    public class MakeObject
    {
        public List<SyncObject> List { get; set; }
        public int SyncID { get; set; }
        public string ConnectionString { get; set; }
    }

}
