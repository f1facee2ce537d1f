using System;
using System.Linq;
using IGOConnector;

namespace GOSync
{
    /// <summary>
    /// The GO sync's start: uploads a payroll company's data to GO through the connector of that name (its ToString,
    /// "Dynamics GP" or "Dynamics SL"), found in Syvetix.dll:
    ///   GOSync.exe &lt;connector name&gt; &lt;parent company ID&gt; &lt;sync ID&gt; &lt;their company ID&gt; &lt;year&gt; &lt;server&gt; &lt;database&gt; &lt;user&gt; &lt;password&gt;
    /// The GO web service's address is the appSetting GOWebServiceUrl in GOSync.exe.config.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 9)
            {
                Console.Error.WriteLine("usage: GOSync.exe <connector name> <parent company ID> <sync ID> <their company ID> <year> <server> <database> <user> <password>");
                return 2;
            }
            IGOConnectorDataSource connector = typeof(IGOConnectorDataSource).Assembly.GetTypes()
                .Where(t => t.IsClass && !t.IsAbstract && typeof(IGOConnectorDataSource).IsAssignableFrom(t))
                .Select(t => (IGOConnectorDataSource)Activator.CreateInstance(t))
                .FirstOrDefault(c => c.ToString() == args[0]);
            if (connector == null)
            {
                Console.Error.WriteLine("No GO connector is named \"" + args[0] + "\".");
                return 1;
            }
            try
            {
                connector.GetGSCPayCheckData(int.Parse(args[1]), int.Parse(args[2]), new TheirCompany(args[3], "", ""), int.Parse(args[4]),
                    args[5], args[6], args[7], args[8]);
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
