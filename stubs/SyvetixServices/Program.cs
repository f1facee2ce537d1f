// STAND-IN: not Syvetix's servers. One small SOAP 1.1 server on 127.0.0.1 that answers the calls of the project's
// proxies for GSService, Form94xWebService, the EFP web service and GOWebService, from the tab-separated data files
// in Data/ beside this program and from what it has stored itself (submissions and uploads).
//
//   mono SyvetixServices.exe <port> [store folder, default Stored/ beside this program]
//
// Calls are told apart by the name of the body's element, so any path on the port answers every service; replies
// carry a Content-Length (Mono's SOAP client reads no chunked replies). A web key that Data/keys.tsv does not list,
// or any other failure, is answered with a SOAP fault. A new web method is one more entry in Methods.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml;
using System.Xml.Linq;

namespace SyvetixServices
{
    static class Program
    {
        static readonly XNamespace Soap = "http://schemas.xmlsoap.org/soap/envelope/";
        static readonly XNamespace DataContracts = "http://schemas.datacontract.org/2004/07/Syvetix.EFP.WebService";
        static string dataFolder, storeFolder;

        /// <summary>
        /// The web methods by name: each gets the call's element and returns the content of its Result element
        /// (a string, or elements for an array), or null when the method returns nothing.
        /// </summary>
        static readonly Dictionary<string, Func<XElement, object>> Methods = new Dictionary<string, Func<XElement, object>>
        {
            // GSService
            { "GetSSAPassword", call => Account(call, "key")["SSAPassword"] },
            { "GetIRSPassword", call => Account(call, "key")["IRSPassword"] },
            { "GetFIREContactName", call => Account(call, "key")["FIREContactName"] },
            { "GetFIREContactEmail", call => Account(call, "key")["FIREContactEmail"] },
            { "GetFireTCC", call => Account(call, "key")["TCC" + Arg(call, "formType")] },
            { "StoreEFileSubmissionEncrypted2", StoreSubmission },
            { "GetLastEFileSubmission", LastSubmission },
            { "GetAllPaAct32GSLocalTaxCodeMappings", call => {
                Account(call, "password");
                return Items(Table("paact32mappings.tsv"), call.Name.Namespace + "GSLocalTaxCodeMapping");
            } },
            // Form94xWebService: the FUTA credit reduction rates of the year that yearEnd falls in
            { "GetReductionRates", call => {
                Account(call, "passcode");
                string year = XmlConvert.ToDateTime(Arg(call, "yearEnd"), XmlDateTimeSerializationMode.RoundtripKind).Year.ToString();
                return Items(Table("reductionrates.tsv").Where(r => r["Year"] == year),
                    call.Name.Namespace + "StateReductionRate");
            } },
            // EFP web service
            { "GetTransmitterControlCode", call =>
                Table("transmittercodes.tsv").Single(r => r["FilingType"] == Arg(call, "filingType"))["TransmitterControlCode"] },
            { "GetAllDataProviderFields", call => Items(Table("dataproviderfields.tsv"), DataContracts + "DataProviderField") },
            { "GetAllFilingInfos", call => Items(Table("filings.tsv"), DataContracts + "FilingInfo") },
            // GOWebService
            { "UploadSyncDataFile", UploadSyncDataFile },
        };

        static void Main(string[] args)
        {
            string home = Path.GetDirectoryName(typeof(Program).Assembly.Location);
            dataFolder = Path.Combine(home, "Data");
            storeFolder = args.Length > 1 ? args[1] : Path.Combine(home, "Stored");
            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + int.Parse(args[0]) + "/");
            listener.Start();
            Console.WriteLine("SyvetixServices listening on http://127.0.0.1:{0}/, storing in {1}", args[0], storeFolder);
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                int status = 200;
                XElement reply;
                try
                {
                    XElement call = XDocument.Load(context.Request.InputStream).Root.Element(Soap + "Body").Elements().First();
                    Func<XElement, object> method;
                    if (!Methods.TryGetValue(call.Name.LocalName, out method))
                        throw new Exception("Unknown web method " + call.Name.LocalName);
                    object result = method(call);
                    reply = new XElement(call.Name + "Response",
                        result == null ? null : new XElement(call.Name.Namespace + (call.Name.LocalName + "Result"), result));
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine("SyvetixServices: " + e.Message);
                    status = 500;
                    reply = new XElement(Soap + "Fault", new XElement("faultcode", "soap:Client"), new XElement("faultstring", e.Message));
                }
                byte[] body = Encoding.UTF8.GetBytes(new XElement(Soap + "Envelope", new XAttribute(XNamespace.Xmlns + "soap", Soap),
                    new XElement(Soap + "Body", reply)).ToString(SaveOptions.DisableFormatting));
                context.Response.StatusCode = status;
                context.Response.ContentType = "text/xml; charset=utf-8";
                context.Response.ContentLength64 = body.Length;
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
        }

        /// <summary>
        /// Stores a submission as its info element with the key, company and time it came in.
        /// </summary>
        static object StoreSubmission(XElement call)
        {
            Account(call, "key");
            XElement info = Child(call, "info");
            info.SetAttributeValue("key", Arg(call, "key"));
            info.SetAttributeValue("company", Arg(call, "companyName") ?? Arg(info, "CompanyName"));
            info.SetAttributeValue("date", XmlConvert.ToString(DateTime.Now, XmlDateTimeSerializationMode.RoundtripKind));
            string folder = Directory.CreateDirectory(Path.Combine(storeFolder, "Submissions")).FullName;
            info.Save(Path.Combine(folder, DateTime.Now.Ticks + "-" + Guid.NewGuid().ToString("N") + ".xml"));
            return null;
        }

        /// <summary>
        /// The time of the last stored submission of the key for the info's company, tax type and subtype; the
        /// latest possible date when there is none.
        /// </summary>
        static object LastSubmission(XElement call)
        {
            Account(call, "key");
            XElement info = Child(call, "info");
            string folder = Path.Combine(storeFolder, "Submissions");
            DateTime last = !Directory.Exists(folder) ? DateTime.MaxValue : Directory.GetFiles(folder, "*.xml")
                .Select(XElement.Load)
                .Where(s => (string)s.Attribute("key") == Arg(call, "key") && (string)s.Attribute("company") == Arg(info, "CompanyName")
                    && (Arg(s, "TaxType") ?? "") == (Arg(info, "TaxType") ?? "") && (Arg(s, "SubType") ?? "") == (Arg(info, "SubType") ?? ""))
                .Select(s => XmlConvert.ToDateTime((string)s.Attribute("date"), XmlDateTimeSerializationMode.RoundtripKind))
                .DefaultIfEmpty(DateTime.MaxValue).Max();
            return XmlConvert.ToString(last, XmlDateTimeSerializationMode.RoundtripKind);
        }

        /// <summary>
        /// Saves an uploaded sync file under its file name in Uploads/ of the store folder.
        /// </summary>
        static object UploadSyncDataFile(XElement call)
        {
            Account(call, "key");
            string folder = Directory.CreateDirectory(Path.Combine(storeFolder, "Uploads")).FullName;
            File.WriteAllBytes(Path.Combine(folder, Path.GetFileName(Arg(call, "fileName"))), Convert.FromBase64String(Arg(call, "file")));
            return null;
        }

        /// <summary>
        /// The row of Data/keys.tsv for the key in the named argument; a key it does not list is refused.
        /// </summary>
        static Dictionary<string, string> Account(XElement call, string argument)
        {
            string key = Arg(call, argument);
            Dictionary<string, string> row = Table("keys.tsv").FirstOrDefault(r => r["Key"] == key);
            if (row == null)
                throw new Exception("Unknown web key: " + key);
            return row;
        }

        /// <summary>
        /// The rows of a tab-separated data file, each by its first line's column names; lines starting with # are notes.
        /// </summary>
        static List<Dictionary<string, string>> Table(string file)
        {
            string[] lines = File.ReadAllLines(Path.Combine(dataFolder, file)).Where(l => l.Trim().Length > 0 && !l.StartsWith("#")).ToArray();
            string[] names = lines[0].Split('\t');
            return lines.Skip(1).Select(l => l.Split('\t'))
                .Select(cells => names.Select((n, i) => new { n, v = i < cells.Length ? cells[i] : "" }).ToDictionary(c => c.n, c => c.v))
                .ToList();
        }

        /// <summary>
        /// One element per row, named itemName, with an element per non-empty column in itemName's namespace.
        /// </summary>
        static IEnumerable<XElement> Items(IEnumerable<Dictionary<string, string>> rows, XName itemName)
        {
            return rows.Select(r => new XElement(itemName,
                r.Where(c => c.Value.Length > 0).Select(c => new XElement(itemName.Namespace + c.Key, c.Value)))).ToList();
        }

        static XElement Child(XElement parent, string localName)
        {
            return parent.Elements().FirstOrDefault(e => e.Name.LocalName == localName);
        }

        static string Arg(XElement parent, string localName)
        {
            XElement child = Child(parent, localName);
            return child == null ? null : child.Value;
        }
    }
}
