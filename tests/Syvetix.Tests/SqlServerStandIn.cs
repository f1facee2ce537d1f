using System;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using Syvetix.GSUtils;

namespace Syvetix.Tests
{
    /// <summary>
    /// Runs the SQL Server stand-in (stubs/SqlServer) for tests: on a free port with a fresh data folder, stopped (the
    /// process it started, by its id) when disposed. Use it as a class fixture (IClassFixture&lt;SqlServerStandIn&gt;)
    /// or with new; a database is created by the first connection to it.
    /// </summary>
    public sealed class SqlServerStandIn : IDisposable
    {
        static readonly string Folder = Path.GetDirectoryName(typeof(SqlServerStandIn).Assembly.Location);
        readonly string dataFolder = Path.Combine(Path.GetTempPath(), "sqlserver-" + Guid.NewGuid().ToString("N"));
        readonly Process process;

        /// <summary>"127.0.0.1,port": the server name for a connection string or GreatPlains.GetSqlConnection.</summary>
        public string Server { get; }

        /// <summary>One that refuses every login but ConnectionString's (sa, password "stand-in").</summary>
        public static SqlServerStandIn StartWithLogin() { return new SqlServerStandIn(true); }

        public SqlServerStandIn() : this(false) { }

        SqlServerStandIn(bool checkLogin)
        {
            int port = SyvetixServicesStandIn.FreePort();
            Server = "127.0.0.1," + port;
            string exe = Path.Combine(Folder, "SqlServer.exe");
            process = Process.Start(new ProcessStartInfo("mono", "\"" + exe + "\" " + port + " \"" + dataFolder + "\"" + (checkLogin ? " sa stand-in" : "")) { UseShellExecute = false, RedirectStandardOutput = true });
            for (int tries = 0; ; tries++)
            {
                try { using (new TcpClient("127.0.0.1", port)) return; }
                catch (SocketException) when (tries < 200) { Thread.Sleep(50); }
            }
        }

        public string ConnectionString(string database)
        {
            return "Data Source=" + Server + ";Initial Catalog=" + database + ";User ID=sa;Password=stand-in";
        }

        /// <summary>Runs a .sql file (a path relative to the test assembly's folder, e.g. "Data/x.sql") or T-SQL text on
        /// a database, batch by batch: a line "GO" ends a batch.</summary>
        public void RunScript(string sqlFileOrText, string database)
        {
            string sql = sqlFileOrText.EndsWith(".sql", StringComparison.OrdinalIgnoreCase)
                ? File.ReadAllText(Path.Combine(Folder, sqlFileOrText)) : sqlFileOrText;
            using (var connection = new SqlConnection(ConnectionString(database)))
            {
                connection.Open();
                SqlUtils.ExecuteScript(sql, connection);
            }
        }

        public void Dispose()
        {
            SqlConnection.ClearAllPools();
            if (!process.HasExited) process.Kill();
            process.WaitForExit();
            process.Dispose();
            if (Directory.Exists(dataFolder)) Directory.Delete(dataFolder, true);
        }
    }
}
