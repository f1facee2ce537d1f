/*
 * Checks two pieces that a GO sync depends on. SyncUtils.CreateBulkToSyncPartialFile writes one
 * table's query result as a zipped, tab-separated segment. GOThreadPool runs every queued item
 * across its threads. The first test creates and fills a table in a SqlServerStandIn database. The
 * second queues ten sleeping items, one of which throws, and spins until the pool reports no more
 * work.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Text;
using System.Threading;
using GOSyncUtils;
using Syvetix.Utils;
using Xunit;

namespace Syvetix.Tests
{
    /// <summary>
    /// The rules a GO sync rests on: how a segment file writes a row, and the pool that runs its steps.
    /// </summary>
    public class GOSyncRuleTests
    {
        [Fact]
        public void SegmentFileEscapesFieldsAndDropsTheLastColumn()
        {
            using (var sql = new SqlServerStandIn())
            using (var con = new SqlConnection(sql.ConnectionString("GO")))
            {
                con.Open();
                // One column for each kind of value the writer formats: text holding a tab and
                // CRLF, an empty string, two bits, bytes, NULL, and a final RowNum.
                new SqlCommand("CREATE TABLE Fields (Text varchar(20), Blank varchar(5), Flag bit, Unset bit, Bytes varbinary(10), Missing int, RowNum int)", con).ExecuteNonQuery();
                var insert = new SqlCommand("INSERT INTO Fields VALUES (@text, '', @flag, @unset, @bytes, NULL, 1)", con);
                insert.Parameters.AddWithValue("@text", "a\tb\r\nc");
                insert.Parameters.AddWithValue("@flag", true);
                insert.Parameters.AddWithValue("@unset", false);
                insert.Parameters.AddWithValue("@bytes", new byte[] { 10, 255 });
                insert.ExecuteNonQuery();

                var files = new List<string>();
                string file = SyncUtils.CreateBulkToSyncPartialFile("key", 9, 7, 0, "Fields", "SELECT * FROM Fields", "C", con, files);

                Assert.Equal("9_Fields_0.dat", Path.GetFileName(file));
                Assert.Equal(new[] { file }, files);
                byte[] rows = ZipUtils.UnzipFiles(File.ReadAllBytes(file))["Fields"];
                File.Delete(file);
                // The row starts with 9, the first number passed. The tab becomes a space and CRLF
                // becomes "||", the empty string a single space, the bits 1 and 0, the bytes
                // 0x-prefixed hex, and NULL an empty field; RowNum is left off.
                Assert.Equal("9\ta b||c\t \t1\t0\t0x0AFF\t" + Environment.NewLine, Encoding.UTF8.GetString(rows));
            }
        }

        [Fact]
        public void PoolHasWorkUntilEveryItemHasRunEvenWhenOneThrows()
        {
            int done = 0;
            ParameterizedThreadStart work = item =>
            {
                Thread.Sleep(50);
                if ((int)item == 4)
                    throw new InvalidOperationException("item 4 fails");
                Interlocked.Increment(ref done);
            };
            var pool = new GOThreadPool(3);
            for (int i = 0; i < 10; i++)
                pool.QueueWorkItem(new KeyValuePair<object, Delegate>(i, work));
            // Busy-waits, so the test ends only if HasMoreWork turns false even though item 4
            // threw.
            while (pool.HasMoreWork())
            {
            }
            pool.Dispose();
            // Nine of ten: item 4 throws before it reaches its increment.
            Assert.Equal(9, done);
        }
    }
}
