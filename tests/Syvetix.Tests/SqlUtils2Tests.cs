/*
 * Checks the SqlUtils2 helpers on a new database filled by Data/SqlUtils2.sql. Each test gets its
 * own database and an open connection, closed on Dispose. The script's Checks table holds two rows
 * in CheckID order: E1 with all values set and E2 with nulls, which the assertions rely on. The
 * tests cover typed reader getters, scalar helpers, ExecuteToDataTable over several result sets,
 * stored procedure defaults, and errors passed up as SqlException.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using Xunit;

namespace Syvetix.Tests
{
    /// <summary>020's SqlUtils2 helpers on a database of the SQL Server stand-in (Data/SqlUtils2.sql).</summary>
    public class SqlUtils2Tests : IClassFixture<SqlServerStandIn>, IDisposable
    {
        readonly SqlConnection con;

        public SqlUtils2Tests(SqlServerStandIn server)
        {
            // A Guid-named database per test instance, so no test sees rows another test changed.
            string database = "Payroll" + Guid.NewGuid().ToString("N");
            server.RunScript("Data/SqlUtils2.sql", database);
            con = new SqlConnection(server.ConnectionString(database));
            con.Open();
        }

        public void Dispose() { con.Dispose(); }

        [Fact]
        public void TypedGettersReadColumnsAndDefaultNulls()
        {
            using (var cmd = new SqlCommand("SELECT PayType, Amount, CheckDate, Memo FROM Checks ORDER BY CheckID", con))
            using (SqlUtils2.GSSqlDataReader2 reader = (SqlUtils2.GSSqlDataReader2)cmd.ExecuteReader())
            {
                Assert.True(reader.Read());
                Assert.Equal((short)1, reader.GetShort("PayType"));
                Assert.Equal(1250.50m, reader.GetDecimal("Amount"));
                Assert.Equal(new DateTime(2020, 3, 31), reader.GetDateTime("CheckDate"));
                Assert.Equal("regular", reader.GetString("Memo"));
                // A smallint column read with GetInt throws instead of widening.
                Assert.Throws<InvalidCastException>(() => reader.GetInt("PayType"));
                Assert.True(reader.Read());
                // On the E2 row every column is null: the plain getters give their defaults, while
                // the nullable getter gives null.
                Assert.Equal((short)0, reader.GetShort("PayType"));
                Assert.Null(reader.GetShortNullable("PayType"));
                Assert.Equal(0m, reader.GetDecimal("Amount"));
                // A null date reads as SqlUtils2.DateMinValue, not DateTime.MinValue.
                Assert.Equal(SqlUtils2.DateMinValue, reader.GetDateTime("CheckDate"));
                Assert.Null(reader.GetString("Memo"));
                Assert.False(reader.Read());
            }
            Assert.Equal(2, SqlUtils2.ExecuteScalarInt("SELECT COUNT(*) FROM Checks", con));
            // A query that finds no row gives 0, not an exception.
            Assert.Equal(0, SqlUtils2.ExecuteScalarInt("SELECT CheckID FROM Checks WHERE EmployeeID = 'nobody'", con));
            Assert.Equal("E1", SqlUtils2.ExecuteScalarString("SELECT TOP 1 EmployeeID FROM Checks ORDER BY CheckID", con));
            Assert.Null(SqlUtils2.ExecuteScalarString("SELECT Memo FROM Checks WHERE EmployeeID = 'E2'", con));
            // SUM skips E2's null amount, leaving E1's 1250.50.
            Assert.Equal(1250.50m, SqlUtils2.ExecuteScalarDecimal("SELECT SUM(Amount) FROM Checks", con));
            // MAX over only a null date returns NULL, which becomes DateMinValue.
            Assert.Equal(SqlUtils2.DateMinValue, SqlUtils2.ExecuteScalarDateTime("SELECT MAX(CheckDate) FROM Checks WHERE EmployeeID = 'E2'", con));
        }

        [Fact]
        public void ExecuteToDataTableKeepsTypesNullsAndEveryResultSet()
        {
            // Two SELECTs in one batch; each has the Amount column twice.
            var cmd = new SqlCommand("SELECT EmployeeID, Amount, Amount, CheckDate FROM Checks ORDER BY CheckID " +
                                     "SELECT EmployeeID, Amount, Amount, CheckDate FROM Checks WHERE EmployeeID = 'E1'", con);
            DataTable table = SqlUtils2.ExecuteToDataTable(cmd);

            // The repeated Amount column is renamed with a trailing period rather than rejected.
            Assert.Equal(new[] { "EmployeeID", "Amount", "Amount.", "CheckDate" }, table.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
            Assert.Equal(new[] { typeof(string), typeof(decimal), typeof(decimal), typeof(DateTime) }, table.Columns.Cast<DataColumn>().Select(c => c.DataType));
            // Rows from both result sets are appended to one table: E1 and E2 from the first, then
            // E1 from the second.
            Assert.Equal(new[] { "E1", "E2", "E1" }, table.Rows.Cast<DataRow>().Select(r => (string)r["EmployeeID"]));
            // E2's null amount stays DBNull in the table rather than becoming a default.
            Assert.Equal(DBNull.Value, table.Rows[1]["Amount"]);
            Assert.Equal(1250.50m, table.Rows[2]["Amount."]);
        }

        [Fact]
        public void StoredProcedureTakesTheDefaultOfAnOmittedParameter()
        {
            var cmd = new SqlCommand("GetChecks", con) { CommandType = CommandType.StoredProcedure };
            cmd.Parameters.AddWithValue("@FirstCheckID", 1);
            // Without @EmployeeID the procedure uses that parameter's default and returns both
            // checks.
            Assert.Equal(new[] { "E1", "E2" }, SqlUtils2.ExecuteToDataTable(cmd).Rows.Cast<DataRow>().Select(r => (string)r["EmployeeID"]));

            cmd.Parameters.AddWithValue("@EmployeeID", "E2");
            // With E2 given, the scalar helper returns the first column of the only row.
            Assert.Equal("E2", SqlUtils2.ExecuteScalarString(cmd));
        }

        [Fact]
        public void SyntaxErrorComesBackAsSqlException()
        {
            var error = Assert.Throws<SqlException>(() => SqlUtils2.ExecuteScalarInt("SELEC COUNT(*) FROM Checks", con));
            // The error message names the misspelled keyword.
            Assert.Contains("SELEC", error.Message);
            // The same connection still works after the failed command.
            Assert.Equal(2, SqlUtils2.ExecuteScalarInt("SELECT COUNT(*) FROM Checks", con));
        }
    }
}
