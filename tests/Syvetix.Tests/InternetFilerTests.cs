/*
 * Tests the BSO and FIRE internet filers against ScriptedSite, a local HttpListener that the
 * WebAutomaterHostMap app setting points both government hosts at while it lives. Each site test
 * scripts one page per request, runs a single filer call, then checks the recorded request lines:
 * retries on unexpected pages, session values carried into later URLs, the URL-encoded view state,
 * and the raw bytes of an uploaded zip. One test needs no site and checks submission logging and
 * the days-late count. Requests are kept as "METHOD path?query body" strings read as Latin-1, so a
 * body can be compared byte for byte with expected data.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Syvetix.InternetFilers;
using Syvetix.InternetFilers.com.syvetix.www;
using Syvetix.Utils;
using WebAutomater;
using Xunit;

namespace Syvetix.Tests
{
    /// <summary>
    /// Sharing the collection keeps these tests from running in parallel with the others in it,
    /// which matters because ScriptedSite rewrites a process-wide app setting.
    /// </summary>
    [Collection(SyvetixServicesStandIn.Collection)]
    public class InternetFilerTests
    {
        static readonly DateTime ReportingDate = new DateTime(DateTime.Now.Year - 1, 12, 31);

        public InternetFilerTests(SyvetixServicesStandIn services)
        {
        }

        [Fact]
        public void BsoRetriesAnUnexpectedPageAndReadsTheSessionFromThePageWhenTheUrlLacksIt()
        {
            // Counts GETs of the start page. The first two get Service Busy and the third gets the
            // privacy page, so the filer has to retry twice to get past it.
            int privacyPages = 0;
            // The main-menu link carries CFID, CFTOKEN and jsessionid in its href. Any request not
            // matched before it gets the timed-out page.
            using (var site = new ScriptedSite(request =>
                request.StartsWith("GET /acu/BSOIRESEAI/ ") ? Page(++privacyPages < 3 ? "Service Busy" : "BSO - Privacy Policy Statement.", "")
                : request.StartsWith("POST /acu/BSOIRESEAI/login ") ? Page("BSO - Login", "")
                : request.StartsWith("POST /acu/BSOIRESEAI/BSOHandler ") ? Page("BSO - Main Menu", "<a href=\"/apps7/bsocf7/bsohome.cfm?CFID=123&CFTOKEN=456&jsessionid=AB12\">Home</a>")
                : Page("BSO - Session Timed Out", "")))
            {
                var filer = new BSOInternetFiler(ReportingDate);
                // The status page comes back as Session Timed Out, so the call is expected to
                // throw; what matters is the requests made before that.
                Assert.Throws<UnexpectedPageException>(() => filer.GetStatus("WF0001", ReportingDate, out string error));

                Assert.Equal(3, privacyPages);
                // The URL the filer reached had no session, so these values must have been read
                // from the main menu page's link.
                Assert.StartsWith("GET /apps6z/BSO_StatusWeb/qwi/displaySubStatus.do?show=SubStartPage&CFID=123&CFTOKEN=456&jsessionid=AB12 ", site.Requests.Last());
            }
        }

        [Fact]
        public void FireLoginPostsTheViewStateUrlEncodedAndGivesUpAfterFourUnexpectedPages()
        {
            // Every request gets the login page again, so no login ever gets past it.
            using (var site = new ScriptedSite(request => Page("IRS FIRE Login", "<input type=\"hidden\" name=\"__VIEWSTATE\" value=\"dDw+MTs/Pz4=\" />")))
            {
                var filer = new FIREInternetFiler(ReportingDate, FIREInternetFiler.Type._1099);
                Assert.Throws<UnexpectedPageException>(() => filer.GetStatus("TEST.21A01.0001", ReportingDate, out string error));

                // One GET of the logon page plus four POSTs, so the filer gives up after the
                // fourth unexpected page.
                Assert.Equal(5, site.Requests.Count);
                Assert.StartsWith("GET /firev1r/Logon.aspx ", site.Requests[0]);
                // The view state's '+', '/' and '=' must appear percent-encoded as %2B, %2F and
                // %3D in every form post.
                Assert.All(site.Requests.Skip(1), r => Assert.StartsWith("POST /firev1r/Logon.aspx __VIEWSTATE=dDw%2BMTs%2FPz4%3D&txtuserid=", r));
            }
        }

        [Fact]
        public void LogsASubmissionAndTellsItsDateAndTheDaysLate()
        {
            var filer = new BSOInternetFiler(new DateTime(2020, 6, 30));
            // A fresh company name gives a log with no earlier submission, so LastSubmitted
            // reports DateTime.MaxValue.
            var info = new EFileInfo { TaxType = "W2", SubType = "", CompanyName = "Late Co " + Guid.NewGuid().ToString("N") };
            Assert.Equal(DateTime.MaxValue, filer.LastSubmitted(info));

            byte[] w2 = Encoding.ASCII.GetBytes("RA123456789");
            info.ReturnFile = w2;
            info.GSFFile = Encoding.ASCII.GetBytes("<gsf/>");
            DateTime before = DateTime.Now;
            // LogSubmission replaces ReturnFile with its zipped form; unzipping it below must give
            // back the original bytes.
            filer.LogSubmission(info);

            Assert.Equal(w2, ZipUtils.UnzipFile(info.ReturnFile));
            Assert.InRange(filer.LastSubmitted(info), before, DateTime.Now);
            // A reporting date of June 30, 2020 counts from March 31, 2021 to today. A reporting
            // date of today is not yet due and gives -1.
            Assert.Equal((DateTime.Now.Date - new DateTime(2021, 3, 31)).Days, filer.DaysLate());
            Assert.Equal(-1, new BSOInternetFiler(DateTime.Now).DaysLate());
        }

        [Fact]
        public void FireUploadsAZipFileAsItIs()
        {
            string zip = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".zip");
            byte[] bytes = ZipUtils.ZipFile(Encoding.ASCII.GetBytes("T2026 21A01"), "IRSTAX.txt");
            File.WriteAllBytes(zip, bytes);
            // One page with the titles and values that each step of a test upload looks for.
            using (var site = new ScriptedSite(request => Page("IRS FIRE Login - Important Bulletins - Main Menu - TCC - Filing Information - Extension Type - upload complete",
                "<input type=\"hidden\" name=\"__VIEWSTATE\" value=\"dDw+MTs/Pz4=\" /><script>theUniqueID = 7;</script>TEST.21A01.0001")))
            {
                // Passing true makes a test upload, which shows as Type=TEST in the URL.
                // UploadID=7 comes from theUniqueID in the page.
                new FIREInternetFiler(ReportingDate, FIREInternetFiler.Type._1099).UploadFile(zip, true);

                string upload = site.Requests.Single(r => r.StartsWith("POST /FIREv1R/Secure/UploadYourFile.aspx?Type=TEST&ReplacementFilename=&UploadID=7 "));
                // The zip must reach the multipart body unchanged. Latin-1 turns each byte into
                // one character, so the bytes can be found inside the recorded request string.
                Assert.Contains("Content-Type: application/x-zip-compressed\r\n\r\n" + Latin1.GetString(bytes) + "\r\n", upload);
            }
            File.Delete(zip);
        }

        /// <summary>
        /// Latin-1 maps each of the 256 byte values to one character and back, keeping binary
        /// bodies intact as strings.
        /// </summary>
        static readonly Encoding Latin1 = Encoding.GetEncoding("iso-8859-1");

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
            /// <summary>
            /// Read before the constructor overwrites the setting, so Dispose can put it back.
            /// </summary>
            readonly string hostMap = ConfigurationManager.AppSettings["WebAutomaterHostMap"];
            public readonly List<string> Requests = new List<string>();

            public ScriptedSite(Func<string, string> page)
            {
                this.page = page;
                int port = SyvetixServicesStandIn.FreePort();
                listener.Prefixes.Add($"http://127.0.0.1:{port}/");
                listener.Start();
                listener.BeginGetContext(Serve, null);
                // Both hosts go to the same port, so one listener serves the BSO and FIRE pages
                // alike.
                SyvetixServicesStandIn.WriteAppSettings(new Dictionary<string, string>
                {
                    { "WebAutomaterHostMap", $"s044a90.ssa.gov=http://127.0.0.1:{port};fire.irs.gov=http://127.0.0.1:{port}" }
                });
            }

            /// <summary>
            /// Listener callback for one request. It re-arms BeginGetContext before answering, so
            /// the next request is accepted while this one is still being served.
            /// </summary>
            void Serve(IAsyncResult result)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.EndGetContext(result);
                }
                catch (Exception)
                {
                    // EndGetContext throws once Stop has been called, which ends the chain of
                    // callbacks.
                    return; // stopped
                }
                listener.BeginGetContext(Serve, null);
                string request;
                using (var reader = new StreamReader(context.Request.InputStream, Latin1))
                    request = context.Request.HttpMethod + " " + context.Request.Url.PathAndQuery + " " + reader.ReadToEnd();
                // Callbacks run on pool threads, so additions to the shared list are locked.
                lock (Requests)
                    Requests.Add(request);
                // The scripted function chooses the page from the whole request string, including
                // the body.
                byte[] html = Encoding.UTF8.GetBytes(page(request));
                context.Response.ContentLength64 = html.Length;
                context.Response.OutputStream.Write(html, 0, html.Length);
                context.Response.Close();
            }

            /// <summary>
            /// Stopping the listener makes the pending callback return without serving. The host
            /// map is then restored to the value saved at construction.
            /// </summary>
            public void Dispose()
            {
                listener.Stop();
                SyvetixServicesStandIn.WriteAppSettings(new Dictionary<string, string> { { "WebAutomaterHostMap", hostMap } });
            }
        }
    }
}
