using System;
using System.IO;

namespace Syvetix.StandAloneFiler
{
    /// <summary>
    /// The stand-alone filer's start. It files one return of the filing catalogue from a MagDataSet XML file, or from a
    /// Great Plains company (server;database;user;password) read by DynamicsGpIntegration for that one filing:
    ///   StandAloneFiler.exe &lt;source&gt; &lt;atlasID&gt; &lt;submission type&gt; &lt;jurisdiction&gt; &lt;type&gt; &lt;begin&gt; &lt;end&gt; &lt;output folder&gt;
    /// Its settings (ESPConnectionString and the web services' URLs) are the appSettings of StandAloneFiler.exe.config.
    /// </summary>
    public static class Program
    {
        [STAThread]
        public static int Main(string[] args)
        {
            if (args.Length != 8)
            {
                Console.Error.WriteLine("usage: StandAloneFiler.exe <MagDataSet XML file, or server;database;user;password> <atlasID> <submission type> <jurisdiction> <type> <begin> <end> <output folder>");
                return 2;
            }
            try
            {
                DateTime begin = DateTime.Parse(args[5]), end = DateTime.Parse(args[6]);
                bool isFile = File.Exists(args[0]);
                byte[] xml;
                if (isFile)
                    xml = File.ReadAllBytes(args[0]);
                else
                {
                    string[] gp = args[0].Split(';');
                    if (gp.Length != 4)
                        throw new ArgumentException(args[0] + " is neither a MagDataSet XML file nor a Great Plains company (server;database;user;password).");
                    var stream = new MemoryStream();
                    new DynamicsGpIntegration(gp[0], gp[1], gp[2], gp[3]).Extract(args[3], args[4], args[2], begin, end).WriteXml(stream);
                    xml = stream.ToArray();
                }
                new StandAloneFiler().Run(xml, isFile ? Path.GetFullPath(args[0]) : null, int.Parse(args[1]), args[2], args[3], args[4], begin, end, Path.GetFullPath(args[7]));
                return 0;
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
                return 1;
            }
        }
    }
}
