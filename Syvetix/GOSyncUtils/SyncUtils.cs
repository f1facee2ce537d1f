using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Text;
using IGOConnector.GOServiceSpace;
using Syvetix.GSUtils;
using Syvetix.Utils;

namespace GOSyncUtils
{
    /// <summary>
    /// Segment files of a GO sync: made from a query's rows, and uploaded to the GO web service.
    /// </summary>
    public static class SyncUtils
    {
        /// <summary>
        /// Writes the query's rows as the file &lt;syncID&gt;_&lt;destination&gt;_&lt;segment&gt;.dat in the current folder and
        /// gives its path, or null when it fails. The file is a zip of one entry named after the destination: one line
        /// a row, the sync ID and then every column but the last (the staging table's RowNum), separated by tabs. In
        /// strings tabs become spaces and line breaks '|', and an empty string a space; bytes are written as 0x and
        /// hex digits, a bool as 1 or 0. The file's path is added to filesToCleanUp, when given.
        /// </summary>
        public static string CreateBulkToSyncPartialFile(string webKey, int syncID, int parentCompanyID, int segment, string destination,
            string query, string companyID, SqlConnection con, List<string> filesToCleanUp)
        {
            try
            {
                if (con.State != ConnectionState.Open)
                    con.Open();
                var rows = new StringWriter();
                using (var command = new SqlCommand(query, con))
                using (var sdr = command.ExecuteReader())
                {
                    while (sdr.Read())
                    {
                        rows.Write(syncID);
                        for (int j = 0; j < sdr.FieldCount - 1; j++)
                        {
                            rows.Write("\t");
                            rows.Write(FileField(sdr[j]));
                        }
                        rows.WriteLine();
                    }
                }
                string fileName = Path.Combine(Environment.CurrentDirectory, String.Format("{0}_{1}_{2}.dat", syncID, destination, segment));
                File.WriteAllBytes(fileName, ZipUtils.ZipFile(Encoding.UTF8.GetBytes(rows.ToString()), destination));
                if (filesToCleanUp != null)
                    filesToCleanUp.Add(fileName);
                return fileName;
            }
            catch (Exception ex)
            {
                Logger.WriteToLog("Exception creating file.  Filename: " + destination, ex);
                return null;
            }
        }

        private static string FileField(object value)
        {
            if (value is string)
                return (string)value == "" ? " " : ((string)value).Replace("\t", " ").Replace("\r", "|").Replace("\n", "|");
            if (value is byte[])
                return "0x" + BitConverter.ToString((byte[])value).Replace("-", "");
            if (value is bool)
                return (bool)value ? "1" : "0";
            return Convert.ToString(value);
        }

        /// <summary>
        /// Uploads the file to the GO web service under the given name, for the destination table.
        /// </summary>
        public static void SendBulkToSyncFile(string webKey, int parentCompanyID, int syncID, string fileLocation, string fileName,
            bool compressed, string destination)
        {
            using (var ws = new GOWebService())
                ws.UploadSyncDataFile(webKey, parentCompanyID, syncID, File.ReadAllBytes(fileLocation), fileName, compressed, destination);
        }
    }
}
