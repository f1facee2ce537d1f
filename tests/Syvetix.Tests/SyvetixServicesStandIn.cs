using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Xml.Linq;
using Xunit;

namespace Syvetix.Tests
{
    /// <summary>
    /// Runs the Syvetix web-services stand-in (stubs/SyvetixServices, built with the solution) for the code under test.
    /// <code>
    /// [Collection(SyvetixServicesStandIn.Collection)]
    /// public class MyTests { public MyTests(SyvetixServicesStandIn services) { ... } }
    /// </code>
    /// Test classes of that collection share one stand-in (and one <see cref="GovSitesStandIn"/>) and never run side by
    /// side, as the settings are process-wide. Outside a test class: <c>using (var services = new SyvetixServicesStandIn()) { ... }</c>.
    /// <list type="bullet">
    /// <item><c>new SyvetixServicesStandIn()</c> starts <c>mono SyvetixServices.exe &lt;port&gt; &lt;StoreFolder&gt;</c> on a
    /// free port of 127.0.0.1, waits until it listens, and writes the appSettings GSServiceUrl, Form94xWebServiceUrl,
    /// EFPWebServiceUrl and GOWebServiceUrl (http://127.0.0.1:&lt;port&gt;/&lt;service&gt;) into this AppDomain's .config
    /// file, so every proxy created afterwards calls it.</item>
    /// <item><c>Port</c>: the port it listens on.</item>
    /// <item><c>StoreFolder</c>: a new empty folder where it keeps what it is sent: Submissions/*.xml (one per
    /// StoreEFileSubmissionEncrypted2) and Uploads/&lt;fileName&gt; (UploadSyncDataFile).</item>
    /// <item><c>Dispose()</c> kills it by its process id and deletes StoreFolder.</item>
    /// </list>
    /// Its answers come from the data files in stubs/SyvetixServices/Data (keys.tsv lists the web keys it knows).
    /// </summary>
    public sealed class SyvetixServicesStandIn : IDisposable
    {
        public const string Collection = "SyvetixServices";
        static readonly string[] UrlSettings = { "GSServiceUrl", "Form94xWebServiceUrl", "EFPWebServiceUrl", "GOWebServiceUrl" };
        readonly int processId;

        public int Port { get; }
        public string StoreFolder { get; }

        public SyvetixServicesStandIn()
        {
            processId = Start("SyvetixServices", out int port, out string storeFolder);
            Port = port;
            StoreFolder = storeFolder;
            WriteAppSettings(UrlSettings.ToDictionary(key => key, key => $"http://127.0.0.1:{Port}/{key.Substring(0, key.Length - 3)}"));
        }

        public void Dispose()
        {
            Stop(processId, StoreFolder);
        }

        /// <summary>
        /// A port of 127.0.0.1 that nothing listens on now.
        /// </summary>
        internal static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        /// <summary>
        /// Starts <c>mono stubs/&lt;name&gt;/.../&lt;name&gt;.exe &lt;port&gt; &lt;storeFolder&gt;</c> on a free port of 127.0.0.1
        /// with a new empty store folder, waits until it listens (its first line of output) and gives its process id.
        /// </summary>
        internal static int Start(string name, out int port, out string storeFolder)
        {
            string testFolder = Path.GetDirectoryName(typeof(SyvetixServicesStandIn).Assembly.Location);
            string exe = Path.Combine(testFolder.Replace(Path.Combine("tests", "Syvetix.Tests"), Path.Combine("stubs", name)), name + ".exe");
            port = FreePort();
            storeFolder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), name.ToLower() + "-" + Guid.NewGuid().ToString("N"))).FullName;

            var process = Process.Start(new ProcessStartInfo("mono", $"\"{exe}\" {port} \"{storeFolder}\"")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            });
            if (process.StandardOutput.ReadLine() == null)
                throw new InvalidOperationException($"The {name} stand-in did not start: " + exe);
            return process.Id;
        }

        /// <summary>
        /// Writes the settings into the appSettings of this AppDomain's .config file, or of another program's (the other
        /// settings stay) and makes ConfigurationManager read that file again, so stand-ins that set other keys do not
        /// undo each other.
        /// </summary>
        internal static void WriteAppSettings(IDictionary<string, string> settings, string config = null)
        {
            config = config ?? AppDomain.CurrentDomain.SetupInformation.ConfigurationFile;
            XDocument doc = File.Exists(config) ? XDocument.Load(config) : new XDocument(new XElement("configuration"));
            XElement appSettings = doc.Root.Element("appSettings") ?? new XElement("appSettings");
            if (appSettings.Parent == null)
                doc.Root.Add(appSettings);
            foreach (KeyValuePair<string, string> setting in settings)
            {
                appSettings.Elements("add").Where(e => (string)e.Attribute("key") == setting.Key).Remove();
                appSettings.Add(new XElement("add", new XAttribute("key", setting.Key), new XAttribute("value", setting.Value)));
            }
            doc.Save(config);
            ConfigurationManager.RefreshSection("appSettings");
            // Mono: the first SOAP proxy installs System.Web's configuration system, which finds no .config in a test
            // AppDomain (there is no entry assembly), and RefreshSection rereads nothing. So System.Web's system is
            // installed now, once, and then replaced by a new client system that reads this AppDomain's .config.
            FieldInfo configSystem = typeof(ConfigurationManager).GetField("configSystem", BindingFlags.NonPublic | BindingFlags.Static);
            if (configSystem != null)
            {
                Type.GetType("System.Web.Configuration.WebConfigurationManager, System.Web, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")
                    .GetMethod("Init", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
                configSystem.SetValue(null, Activator.CreateInstance(
                    typeof(ConfigurationManager).Assembly.GetType("System.Configuration.ClientConfigurationSystem"), true));
            }
        }

        /// <summary>
        /// Kills the stand-in by its process id and deletes its store folder.
        /// </summary>
        internal static void Stop(int processId, string storeFolder)
        {
            try
            {
                Process.GetProcessById(processId).Kill();
            }
            catch (ArgumentException)
            {
                // already gone
            }
            Directory.Delete(storeFolder, true);
        }
    }

    [CollectionDefinition(SyvetixServicesStandIn.Collection)]
    public class SyvetixServicesCollection : ICollectionFixture<SyvetixServicesStandIn>, ICollectionFixture<GovSitesStandIn>
    {
    }
}
