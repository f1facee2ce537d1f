using System.Collections.Generic;
using System.IO;

using Ionic.Zip;

namespace Syvetix.Utils {
    /// <summary>
    /// Static helpers that pack a single file into a zip archive held in memory and read entries
    /// back out as byte arrays.
    /// </summary>
    public static class ZipUtils {
        public static byte[] ZipFile(byte[] unzippedFile, string fileNameInArchive) {
            return ZipFile(new MemoryStream(unzippedFile), fileNameInArchive);
        }

        /// <summary>
        /// When no name is given, the entry is named after the file without its directory, so
        /// "C:\data\report.txt" is stored as "report.txt".
        /// </summary>
        public static byte[] ZipFile(string unzippedFilePath, string fileNameInArchive = null) {
            using (var fileStream = new FileStream(unzippedFilePath, FileMode.Open, FileAccess.Read)) {
                return ZipFile(fileStream,
                               fileNameInArchive ?? Path.GetFileName(unzippedFilePath));
            }
        }

        /// <summary>
        /// The entry reads from the stream only during Save, so the stream must still be open and
        /// readable then; this method does not dispose it.
        /// </summary>
        public static byte[] ZipFile(Stream unzippedStream, string fileNameInArchive) {
            using (var memoryStream = new MemoryStream()) {
                using (var zipFile = new ZipFile()) {
                    zipFile.AddEntry(fileNameInArchive, unzippedStream);
                    zipFile.Save(memoryStream);
                    return memoryStream.ToArray();
                }
            }
        }

        public static byte[] UnzipFile(byte[] zippedFile) {
            using (var memoryStream = new MemoryStream()) {
                using (var zipFile = Ionic.Zip.ZipFile.Read(new MemoryStream(zippedFile))) {
                    // Only the first entry is extracted; any further entries are ignored.
                    zipFile[0].Extract(memoryStream);
                    return memoryStream.ToArray();
                }
            }
        }

        /// <summary>
        /// Each entry is keyed by its path inside the archive, and Dictionary.Add throws if two
        /// entries share a FileName.
        /// </summary>
        public static Dictionary<string, byte[]> UnzipFiles(byte[] zippedFile) {
            var unzippedFiles = new Dictionary<string, byte[]>();

            using (var zipFile = Ionic.Zip.ZipFile.Read(new MemoryStream(zippedFile))) {
                foreach (var zipFileEntry in zipFile) {
                    // A fresh stream per entry keeps each entry's bytes separate.
                    using (var memoryStream = new MemoryStream()) {
                        zipFileEntry.Extract(memoryStream);
                        unzippedFiles.Add(zipFileEntry.FileName, memoryStream.ToArray());
                    }
                }
            }

            return unzippedFiles;
        }
    }
}
