using System.IO;
using Syvetix.Utils;

namespace Syvetix.GSUtils
{
	/// <summary>
	/// Compression for files sent to Syvetix: a zip archive of one entry (ZipUtils).
	/// </summary>
	public class Crypto
	{
		public static byte[] CompressFileToBytes(string path)
		{
			return ZipUtils.ZipFile(path);
		}

		public static byte[] CompressToBytes(byte[] data)
		{
			return ZipUtils.ZipFile(data, "data");
		}
	}
}
