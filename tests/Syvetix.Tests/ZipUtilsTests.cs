/*
 * Round-trips data through ZipUtils, zipping either a file on disk or a byte array under a given
 * entry name. It then reads the data back either as the first entry's bytes with UnzipFile or as a
 * name-to-bytes map of every entry with UnzipFiles. The second test builds an archive with
 * DotNetZip directly, so ZipUtils is also checked on an archive it did not write.
 */
using System.IO;
using System.Text;
using Ionic.Zip;
using Syvetix.Utils;
using Xunit;

namespace Syvetix.Tests
{
    public class ZipUtilsTests
    {
        [Fact]
        public void ZipsAFileAndBytesAndUnzipsThem()
        {
            string path = Path.GetTempFileName();
            File.WriteAllText(path, "file body");

            byte[] fromFile = ZipUtils.ZipFile(path);
            Assert.Equal("file body", Encoding.ASCII.GetString(ZipUtils.UnzipFile(fromFile)));
            // A file zipped from disk keeps only its file name as the entry key, without the
            // temporary folder path.
            Assert.Equal(Path.GetFileName(path), Assert.Single(ZipUtils.UnzipFiles(fromFile)).Key);

            byte[] fromBytes = ZipUtils.ZipFile(Encoding.ASCII.GetBytes("bytes body"), "inner.txt");
            var entries = ZipUtils.UnzipFiles(fromBytes);
            Assert.Equal("bytes body", Encoding.ASCII.GetString(entries["inner.txt"]));
        }

        [Fact]
        public void UnzipsManyEntriesAndTheFirstAlone()
        {
            byte[] zipped;
            // The archive is saved into the stream before ToArray takes its bytes, and both are
            // disposed once the bytes are copied out.
            using (var zip = new ZipFile())
            using (var ms = new MemoryStream())
            {
                zip.AddEntry("one.txt", Encoding.ASCII.GetBytes("1"));
                zip.AddEntry("two.txt", Encoding.ASCII.GetBytes("22"));
                zip.Save(ms);
                zipped = ms.ToArray();
            }

            var all = ZipUtils.UnzipFiles(zipped);
            Assert.Equal(2, all.Count);
            Assert.Equal("22", Encoding.ASCII.GetString(all["two.txt"]));
            // UnzipFile is expected to return only the first entry added, one.txt, and ignore the
            // rest.
            Assert.Equal("1", Encoding.ASCII.GetString(ZipUtils.UnzipFile(zipped)));
        }
    }
}
