using System;
using System.Collections.Generic;

namespace Syvetix.Tests
{
    /// <summary>
    /// Runs the government sites stand-in (stubs/GovSites: SSA BSO and IRS FIRE, built with the solution) for the
    /// internet filers under test. It is a fixture of <see cref="SyvetixServicesStandIn.Collection"/>, whose stand-in
    /// gives the filers their credentials:
    /// <code>
    /// [Collection(SyvetixServicesStandIn.Collection)]
    /// public class MyTests { public MyTests(SyvetixServicesStandIn services, GovSitesStandIn sites) { ... } }
    /// </code>
    /// <list type="bullet">
    /// <item><c>new GovSitesStandIn()</c> starts <c>mono GovSites.exe &lt;port&gt; &lt;StoreFolder&gt;</c> on a free port of
    /// 127.0.0.1, waits until it listens, and writes the appSetting WebAutomaterHostMap (s044a90.ssa.gov and fire.irs.gov
    /// sent to http://127.0.0.1:&lt;port&gt;) into this AppDomain's .config file, beside the web-service settings.</item>
    /// <item><c>Port</c>: the port it listens on.</item>
    /// <item><c>StoreFolder</c>: a new empty folder where it keeps the uploads: BSO/&lt;WFID&gt;/&lt;file name&gt; and
    /// FIRE/&lt;TEST|ORIG&gt;.&lt;TCC&gt;.&lt;nnnn&gt;.</item>
    /// <item><c>Dispose()</c> kills it by its process id and deletes StoreFolder.</item>
    /// </list>
    /// Its accounts are the rows of stubs/SyvetixServices/Data/keys.tsv (copied beside GovSites.exe at build).
    /// </summary>
    public sealed class GovSitesStandIn : IDisposable
    {
        readonly int processId;

        public int Port { get; }
        public string StoreFolder { get; }

        public GovSitesStandIn()
        {
            processId = SyvetixServicesStandIn.Start("GovSites", out int port, out string storeFolder);
            Port = port;
            StoreFolder = storeFolder;
            SyvetixServicesStandIn.WriteAppSettings(new Dictionary<string, string>
            {
                { "WebAutomaterHostMap", $"s044a90.ssa.gov=http://127.0.0.1:{Port};fire.irs.gov=http://127.0.0.1:{Port}" }
            });
        }

        public void Dispose()
        {
            SyvetixServicesStandIn.Stop(processId, StoreFolder);
        }
    }
}
