using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Syvetix.InternetFilers;
using Syvetix.InternetFilers.com.syvetix.www;
using Syvetix.Utils;
using WebAutomater;
using Xunit;

namespace Syvetix.Tests
{
    [Collection(SyvetixServicesStandIn.Collection)]
    public class InternetFilerTests
    {
        static readonly DateTime ReportingDate = new DateTime(DateTime.Now.Year - 1, 12, 31);
        readonly GovSitesStandIn sites;

        public InternetFilerTests(SyvetixServicesStandIn services, GovSitesStandIn sites)
        {
            this.sites = sites;
        }

        static string NewFile(string name, params string[] records)
        {
            string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "filer-" + Guid.NewGuid().ToString("N"))).FullName;
            File.WriteAllText(Path.Combine(dir, name), string.Join("\r\n", records) + "\r\n");
            return Path.Combine(dir, name);
        }

        static string W2File()
        {
            return NewFile("w2.txt", "RA123456789", "RE2025", "RW987654321", "RT1", "RF1");
        }

        int BsoUploads()
        {
            string folder = Path.Combine(sites.StoreFolder, "BSO");
            return Directory.Exists(folder) ? Directory.GetDirectories(folder).Length : 0;
        }

        [Fact]
        public void BsoUploadsAW2FileUnderAWfidAndReadsItsStatus()
        {
            string w2 = W2File();
            var filer = new BSOInternetFiler(ReportingDate);
            filer.UploadFile(w2, false);

            Assert.Matches("^[A-Z0-9]{6}$", filer.EFileID);
            Assert.Equal(File.ReadAllText(w2), File.ReadAllText(Path.Combine(sites.StoreFolder, "BSO", filer.EFileID, "w2.txt")));
            Assert.Equal("RECEIVED", new BSOInternetFiler(ReportingDate).GetStatus(filer.EFileID.ToLower(), ReportingDate, out string error));
        }

        [Fact]
        public void BsoTestModeWalksToTheFileSubmissionPageButUploadsNothing()
        {
            int before = BsoUploads();
            var filer = new BSOInternetFiler(ReportingDate, null, null, null);
            filer.UploadFile(W2File(), true);

            Assert.Null(filer.EFileID);
            Assert.Equal(before, BsoUploads());
        }

        [Fact]
        public void BsoLoginWithAWrongSsaPasswordFailsWithTheFilersError()
        {
            string keys = Path.Combine(Path.GetDirectoryName(typeof(InternetFilerTests).Assembly.Location)
                .Replace(Path.Combine("tests", "Syvetix.Tests"), Path.Combine("stubs", "SyvetixServices")), "Data", "keys.tsv");
            string data = File.ReadAllText(keys);
            File.WriteAllText(keys, data.Replace("SERVICE_KEY_PLACEHOLDER\tssa-pass-3", "SERVICE_KEY_PLACEHOLDER\tnot-the-password"));
            try
            {
                var filer = new BSOInternetFiler(ReportingDate);
                var e = Assert.Throws<PageFormatException>(() => filer.UploadFile(W2File(), false));
                Assert.Contains("Unable to locate the CFID", e.Message);
            }
            finally
            {
                File.WriteAllText(keys, data);
            }
        }

        [Fact]
        public void FireUploadCarriesThe1099TccAndStatusTellsAGoodFileFromABadOne()
        {
            // The TCC that the 1099 page (023) writes into the file, at positions 16-20 of the T record.
            string tcc = new GSService().GetFireTCC("YOUR_WEB_SERVICE_KEY", "1099");
            var filer = new FIREInternetFiler(ReportingDate, FIREInternetFiler.Type._1099);
            filer.UploadFile(NewFile("1099.txt", "T2025 123456789" + tcc, "A", "B", "C", "F"), true);

            Assert.Matches(@"^TEST\." + tcc + @"\.\d{4}$", filer.EFileID);
            Assert.Equal("GOOD", filer.GetStatus(filer.EFileID, ReportingDate, out string error));

            var original = new FIREInternetFiler(ReportingDate, FIREInternetFiler.Type._1099);
            original.UploadFile(NewFile("1099.txt", "T2025 123456789" + tcc, "A", "B"), false);
            Assert.Matches(@"^ORIG\." + tcc + @"\.\d{4}$", original.EFileID);
            Assert.Equal("BAD", original.GetStatus(original.EFileID, ReportingDate, out error));
        }

        [Fact]
        public void BsoRetriesAnUnexpectedPageAndReadsTheSessionFromThePageWhenTheUrlLacksIt()
        {
            int privacyPages = 0;
            using (var site = new ScriptedSite(request =>
                request.StartsWith("GET /acu/BSOIRESEAI/ ") ? Page(++privacyPages < 3 ? "Service Busy" : "BSO - Privacy Policy Statement.", "")
                : request.StartsWith("POST /acu/BSOIRESEAI/login ") ? Page("BSO - Login", "")
                : request.StartsWith("POST /acu/BSOIRESEAI/BSOHandler ") ? Page("BSO - Main Menu", "<a href=\"/apps7/bsocf7/bsohome.cfm?CFID=123&CFTOKEN=456&jsessionid=AB12\">Home</a>")
                : Page("BSO - Session Timed Out", "")))
            {
                var filer = new BSOInternetFiler(ReportingDate);
                Assert.Throws<UnexpectedPageException>(() => filer.GetStatus("WF0001", ReportingDate, out string error));

                Assert.Equal(3, privacyPages);
                Assert.StartsWith("GET /apps6z/BSO_StatusWeb/qwi/displaySubStatus.do?show=SubStartPage&CFID=123&CFTOKEN=456&jsessionid=AB12 ", site.Requests.Last());
            }
        }

        [Fact]
        public void FireLoginPostsTheViewStateUrlEncodedAndGivesUpAfterFourUnexpectedPages()
        {
            using (var site = new ScriptedSite(request => Page("IRS FIRE Login", "<input type=\"hidden\" name=\"__VIEWSTATE\" value=\"dDw+MTs/Pz4=\" />")))
            {
                var filer = new FIREInternetFiler(ReportingDate, FIREInternetFiler.Type._1099);
                Assert.Throws<UnexpectedPageException>(() => filer.GetStatus("TEST.21A01.0001", ReportingDate, out string error));

                Assert.Equal(5, site.Requests.Count);
                Assert.StartsWith("GET /firev1r/Logon.aspx ", site.Requests[0]);
                Assert.All(site.Requests.Skip(1), r => Assert.StartsWith("POST /firev1r/Logon.aspx __VIEWSTATE=dDw%2BMTs%2FPz4%3D&txtuserid=", r));
            }
        }

        [Fact]
        public void LogsASubmissionAndTellsItsDateAndTheDaysLate()
        {
            var filer = new BSOInternetFiler(new DateTime(2020, 6, 30));
            var info = new EFileInfo { TaxType = "W2", SubType = "", CompanyName = "Late Co " + Guid.NewGuid().ToString("N") };
            Assert.Equal(DateTime.MaxValue, filer.LastSubmitted(info));

            byte[] w2 = Encoding.ASCII.GetBytes("RA123456789");
            info.ReturnFile = w2;
            info.GSFFile = Encoding.ASCII.GetBytes("<gsf/>");
            DateTime before = DateTime.Now;
            filer.LogSubmission(info);

            Assert.Equal(w2, ZipUtils.UnzipFile(info.ReturnFile));
            Assert.InRange(filer.LastSubmitted(info), before, DateTime.Now);
            Assert.Equal((DateTime.Now.Date - new DateTime(2021, 3, 31)).Days, filer.DaysLate());
            Assert.Equal(-1, new BSOInternetFiler(DateTime.Now).DaysLate());
        }

        static string Page(string title, string body)
        {
            return "<html><head><title>" + title + "</title></head><body>" + body + "</body></html>";
        }

        /// <summary>
        /// A site on 127.0.0.1 whose pages the test writes, for the government sites' hosts while it lives: each
        /// request, as "METHOD path?query body", is kept in Requests and answered with the page the function gives.
        /// </summary>
        sealed class ScriptedSite : IDisposable
        {
            readonly HttpListener listener = new HttpListener();
            readonly Func<string, string> page;
            readonly string hostMap = ConfigurationManager.AppSettings["WebAutomaterHostMap"];
            public readonly List<string> Requests = new List<string>();

            public ScriptedSite(Func<string, string> page)
            {
                this.page = page;
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                int port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
                listener.Prefixes.Add($"http://127.0.0.1:{port}/");
                listener.Start();
                listener.BeginGetContext(Serve, null);
                SyvetixServicesStandIn.WriteAppSettings(new Dictionary<string, string>
                {
                    { "WebAutomaterHostMap", $"s044a90.ssa.gov=http://127.0.0.1:{port};fire.irs.gov=http://127.0.0.1:{port}" }
                });
            }

            void Serve(IAsyncResult result)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.EndGetContext(result);
                }
                catch (Exception)
                {
                    return; // stopped
                }
                listener.BeginGetContext(Serve, null);
                string request;
                using (var reader = new StreamReader(context.Request.InputStream))
                    request = context.Request.HttpMethod + " " + context.Request.Url.PathAndQuery + " " + reader.ReadToEnd();
                lock (Requests)
                    Requests.Add(request);
                byte[] html = Encoding.UTF8.GetBytes(page(request));
                context.Response.ContentLength64 = html.Length;
                context.Response.OutputStream.Write(html, 0, html.Length);
                context.Response.Close();
            }

            public void Dispose()
            {
                listener.Stop();
                SyvetixServicesStandIn.WriteAppSettings(new Dictionary<string, string> { { "WebAutomaterHostMap", hostMap } });
            }
        }
    }
}
