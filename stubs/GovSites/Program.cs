// STAND-IN: not the SSA's or the IRS's sites. Small fakes, on 127.0.0.1, of the pages the internet filers walk: SSA
// Business Services Online (the s044a90 pages: log in, W-2 file upload, submission status, log out) and IRS FIRE
// (log in, TCC and EIN, filing information, PIN, upload, file status, log out). The filers reach them through the
// appSetting WebAutomaterHostMap of the program that runs them (s044a90.ssa.gov and fire.irs.gov sent here).
//
//   mono GovSites.exe <port> [store folder, default Stored/ beside this program]
//
// Accounts are the rows of Data/keys.tsv, the Syvetix web-services stand-in's data (copied here at build): BSO takes
// any user ID with a row's SSA password, FIRE any user ID with a row's IRS password, then only that row's TCCs and
// FIRE contact. Uploads are kept in the store folder: BSO/<WFID>/<file> and FIRE/<TEST|ORIG>.<TCC>.<nnnn>. Sessions
// live in a cookie (JSESSIONID, with CFID, CFTOKEN and jsessionid in BSO's URLs; ASP.NET_SessionId on FIRE), FIRE's
// forms carry a __VIEWSTATE that must come back as sent, and replies carry a Content-Length.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;

namespace GovSites
{
    static class Program
    {
        class Session
        {
            public string Id, CFID, CFTOKEN, Wfid, ViewState, Tcc, UploadType, UniqueID;
            public Dictionary<string, string> Account;
            public bool Attested, FileSubmission, StatusAttested, Verified;
        }

        class Call
        {
            public HttpListenerRequest Request;
            public HttpListenerResponse Response;
            public Dictionary<string, string> Form = new Dictionary<string, string>();
            public string Location;

            public string this[string field]
            {
                get { string value; return Form.TryGetValue(field, out value) ? value : null; }
            }

            public string Query(string name)
            {
                return Request.QueryString[name];
            }
        }

        static string dataFolder, storeFolder;
        /// <summary>
        /// Sessions are dropped only by the log-out pages and never time out here, unlike the real
        /// BSO and FIRE sites, which end idle sessions.
        /// </summary>
        static readonly Dictionary<string, Session> Sessions = new Dictionary<string, Session>();
        static readonly Random Random = new Random();

        /// <summary>
        /// The pages by method and path (lower case; the sites' paths are not case-sensitive).
        /// </summary>
        static readonly Dictionary<string, Func<Call, string>> Pages = new Dictionary<string, Func<Call, string>>
        {
            // BSO: log in
            { "GET /acu/bsoireseai/", c => {
                SessionOf(c, "JSESSIONID");
                return Page("BSO - Privacy Policy Statement.", Form("login", "attest", "Accept"));
            } },
            { "POST /acu/bsoireseai/login", c => c["attest"] == "YES" && c["Accept"] == "I Accept" ? LoginPage(null)
                : Page("BSO - Privacy Policy Statement.", "You must accept the statement to continue.") },
            { "POST /acu/bsoireseai/bsohandler", c => {
                Session s = SessionOf(c, "JSESSIONID");
                s.Account = c["SubmitPPW"] == "Login" && !string.IsNullOrEmpty(c["PWPIN"])
                    ? Accounts().FirstOrDefault(a => a["SSAPassword"] != "" && a["SSAPassword"] == c["Password"]) : null;
                if (s.Account == null)
                    return LoginPage("The User ID or Password you entered is not correct.");
                s.CFID = Random.Next(1000000, 9999999).ToString();
                s.CFTOKEN = Random.Next(10000000, 99999999).ToString();
                c.Location = "/apps7/bsocf7/bsohome.cfm" + CF(s);
                return "";
            } },
            { "GET /apps7/bsocf7/bsohome.cfm", c => BsoPage(c, s => Page("BSO - Main Menu", "Welcome to Business Services Online.")) },
            // BSO: W-2 upload
            { "GET /apps7/bsocf7/owr/owr_prepareyourfile.cfm", c => BsoPage(c, s => SpecificStatement("/apps7/bsocf7/ires/ires_priv_main.cfm" + CF(s))) },
            { "POST /apps7/bsocf7/ires/ires_priv_main.cfm", c => BsoPage(c, s => {
                s.Attested = c["attest"] == "1" && c["Accept"] == "I Accept" && c["suite"] == "WageReporting";
                return s.Attested ? Page("BSO - Prepare Your File", Form("/apps7/bsocf7/owr/OWR_UploadFileMain.cfm" + CF(s), "Continue"))
                    : SpecificStatement("/apps7/bsocf7/ires/ires_priv_main.cfm" + CF(s));
            }) },
            { "POST /apps7/bsocf7/owr/owr_uploadfilemain.cfm", c => BsoPage(c, s => {
                s.FileSubmission = s.Attested && c["Continue"] == "Continue" && c.Query("FileType") == "D";
                return s.FileSubmission ? Page("BSO - - File Submission", "<form method=\"post\" enctype=\"multipart/form-data\" "
                    + "action=\"/apps7/bsocf7/progressMeter\"><input type=\"file\" name=\"FileName\"><input type=\"submit\" name=\"Submit\"></form>")
                    : Page("BSO - Prepare Your File", "Accept the privacy statement and choose a file type first.");
            }) },
            { "POST /apps7/bsocf7/progressmeter", UploadW2 },
            { "GET /bsocf7/owr/owr_processwagemain.cfm", c => BsoPage(c, s => Page("BSO - Wage File Submission Acknowledgment",
                "Your file was received. Your Wage File Identifier (WFID): " + s.Wfid)) },
            { "GET /apps7/bsocf7/cmncfm/cmnlogout.cfm", c => BsoPage(c, s => {
                Sessions.Remove(s.Id);
                return Page("BSO - Welcome", "You have logged out.");
            }) },
            // BSO: submission status
            { "GET /apps6z/bso_statusweb/qwi/displaysubstatus.do", c => BsoPage(c, s => c.Query("show") == "SubStartPage"
                ? SpecificStatement("/apps6z/BSO_StatusWeb/qwi/attest.do" + CF(s)) : Page("BSO - Submission Status", "Unknown page.")) },
            { "POST /apps6z/bso_statusweb/qwi/attest.do", c => BsoPage(c, s => {
                s.StatusAttested = c["attest"] == "YES" && c["Accept"] == "I Accept";
                return s.StatusAttested ? Page("BSO - Status Selection", Form("/apps6z/BSO_StatusWeb/qwi/submissionStatus.do" + CF(s), "wfids[0]"))
                    : SpecificStatement("/apps6z/BSO_StatusWeb/qwi/attest.do" + CF(s));
            }) },
            { "POST /apps6z/bso_statusweb/qwi/submissionstatus.do", c => BsoPage(c, s => !s.StatusAttested || c["continue"] != "Continue"
                ? SpecificStatement("/apps6z/BSO_StatusWeb/qwi/attest.do" + CF(s)) : Page("BSO - Submission Status",
                "<table><tr><th id=\"WFID\">WFID</th><th id=\"Processing Status\">Processing Status</th></tr>" + string.Concat(
                    Enumerable.Range(0, 5).Select(i => (c["wfids[" + i + "]"] ?? "").ToUpper()).Where(w => Regex.IsMatch(w, "^[A-Z0-9]+$"))
                    .Where(w => Directory.Exists(Path.Combine(storeFolder, "BSO", w))
                        && Directory.GetCreationTime(Path.Combine(storeFolder, "BSO", w)).Year.ToString() == c["receiptYear"])
                    .Select(w => string.Format("<tr><td headers=\"WFID\">{0}</td><td headers=\"Processing Status\"><a href=\"#\">Received</a></td></tr>", w)))
                + "</table>")) },
            // FIRE: log in
            { "GET /firev1r/logon.aspx", c => LogonPage(SessionOf(c, "ASP.NET_SessionId"), null) },
            { "POST /firev1r/logon.aspx", c => {
                Session s = SessionOf(c, "ASP.NET_SessionId");
                s.Account = c["__VIEWSTATE"] == s.ViewState && c["btnlogin"] == "Login" && !string.IsNullOrEmpty(c["txtuserid"])
                    ? Accounts().FirstOrDefault(a => a["IRSPassword"] != "" && a["IRSPassword"] == c["txtpassword"]) : null;
                if (s.Account == null)
                    return LogonPage(s, "The User ID or Password is not valid.");
                c.Location = "/FIREv1R/Secure/Bulletins.aspx";
                return "";
            } },
            { "GET /firev1r/secure/bulletins.aspx", c => FirePage(c, s => Page("FIRE - Important Bulletins", "No bulletins.")) },
            { "GET /firev1r/secure/mainmenu.aspx", c => FirePage(c, s => Page("FIRE - Main Menu", "Send information returns.")) },
            // FIRE: upload
            { "GET /firev1r/secure/entertccandein.aspx", c => FirePage(c, s => Page("FIRE - Enter TCC and EIN", ViewState(s))) },
            { "POST /firev1r/secure/entertccandein.aspx", c => FirePage(c, s => {
                bool known = new[] { "TCC1099", "TCC8027", "TCC1042S" }.Any(k => s.Account[k] != "" && s.Account[k] == c["txtTCC"]);
                if (c["__VIEWSTATE"] != s.ViewState || !known || string.IsNullOrEmpty(c["txtEIN"]) || c["btnSubmit"] != "Submit")
                    return Page("FIRE - Enter TCC and EIN", "The TCC or EIN is not valid." + ViewState(s));
                s.Tcc = c["txtTCC"];
                return Page("FIRE - Verify Your Filing Information", ViewState(s));
            }) },
            { "POST /firev1r/secure/verifyyourfilinginformation.aspx", c => FirePage(c, s => {
                string[] fields = { "txtcompany", "txtaddress", "txtcity", "txtstate", "txtzip", "txtPhone", "txtPhone2", "txtPhone3", "txtextension" };
                s.Verified = s.Tcc != null && c["__VIEWSTATE"] == s.ViewState && fields.All(f => !string.IsNullOrEmpty(c[f]))
                    && c["txtcontact"] == s.Account["FIREContactName"] && c["txtEmail"] == s.Account["FIREContactEmail"] && c["btnAccept"] == "Accept";
                return s.Verified ? Page("FIRE - Choose File or Extension Type", "Original, replacement, test or extension.")
                    : Page("FIRE - Verify Your Filing Information", "The filing information is not complete." + ViewState(s));
            }) },
            { "GET /firev1r/secure/uploadyourfile.aspx", c => FirePage(c, s => {
                if (!s.Verified)
                    return Page("FIRE - Main Menu", "Enter your TCC and filing information first.");
                if (c.Query("Type") == "TEST")
                    return UploadPage(s, "TEST", null);
                s.UploadType = null;
                return Page("FIRE - Enter Your PIN", ViewState(s));
            }) },
            { "POST /firev1r/secure/enteryourpin.aspx", c => FirePage(c, s => s.Verified && c["__VIEWSTATE"] == s.ViewState
                && !string.IsNullOrEmpty(c["txtPIN"]) && c["Submit"] == "Submit" && c.Query("Type") == "ORIG"
                ? UploadPage(s, "ORIG", null) : Page("FIRE - Enter Your PIN", "The PIN is not valid." + ViewState(s))) },
            { "POST /firev1r/secure/uploadyourfile.aspx", UploadInformationReturns },
            { "GET /firev1r/secure/logout.aspx", c => {
                Sessions.Remove(SessionOf(c, "ASP.NET_SessionId").Id);
                return Page("FIRE - Logged Out", "You have logged out.");
            } },
            // FIRE: file status
            { "GET /firev1r/secure/filestatus2.aspx", c => FirePage(c, s => Page("FIRE - File Status", FileStatus(s, c.Query("file") ?? ""))) },
        };

        static void Main(string[] args)
        {
            string home = Path.GetDirectoryName(typeof(Program).Assembly.Location);
            dataFolder = Path.Combine(home, "Data");
            storeFolder = args.Length > 1 ? args[1] : Path.Combine(home, "Stored");
            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + int.Parse(args[0]) + "/");
            listener.Start();
            Console.WriteLine("GovSites listening on http://127.0.0.1:{0}/, storing in {1}", args[0], storeFolder);
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                var call = new Call { Request = context.Request, Response = context.Response };
                int status = 200;
                string html;
                try
                {
                    ReadForm(call);
                    Func<Call, string> page;
                    html = Pages.TryGetValue(context.Request.HttpMethod + " " + context.Request.Url.AbsolutePath.ToLowerInvariant(), out page)
                        ? page(call) : Page("Page Not Found", "There is no such page.");
                    if (page == null)
                        status = 404;
                    else if (call.Location != null)
                    {
                        status = 302;
                        context.Response.RedirectLocation = call.Location;
                    }
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine("GovSites: " + e);
                    status = 500;
                    html = Page("Server Fault", WebUtility.HtmlEncode(e.Message));
                }
                byte[] body = Encoding.UTF8.GetBytes(html);
                context.Response.StatusCode = status;
                context.Response.ContentType = "text/html; charset=utf-8";
                context.Response.ContentLength64 = body.Length;
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
        }

        /// <summary>
        /// BSO's upload: the W-2 file (EFW2 records, RA first and RF last) of a session on the file submission page is
        /// kept under a new WFID, then the browser is sent on to redirect_to, which shows it.
        /// </summary>
        static string UploadW2(Call c)
        {
            Session s = SessionOf(c, "JSESSIONID");
            string file = c["FileName"] ?? "";
            string[] records = file.Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries);
            if (s.Account == null || !s.FileSubmission || string.IsNullOrEmpty(c["redirect_to"]) || c["Submit"] != "Submit")
                return Page("BSO - Session Timed Out", "Log in and prepare your file again.");
            // Only the letters that open the first, last and some other records are checked here.
            // The real BSO upload also checks the EFW2 records' layout, such as their fixed
            // length, so it can reject a file that this stub keeps.
            if (records.Length == 0 || !records[0].StartsWith("RA") || !records.Last().StartsWith("RF")
                || !records.Any(r => r.StartsWith("RE")) || !records.Any(r => r.StartsWith("RW")))
                return Page("BSO - - File Submission", "The file is not a wage report: it must hold RA, RE, RW and RF records. Nothing was received.");
            string wfid;
            do
                wfid = new string(Enumerable.Range(0, 6).Select(i => "ABCDEFGHJKLMNPQRSTUVWXYZ0123456789"[Random.Next(34)]).ToArray());
            while (Directory.Exists(Path.Combine(storeFolder, "BSO", wfid)));
            string folder = Directory.CreateDirectory(Path.Combine(storeFolder, "BSO", wfid)).FullName;
            File.WriteAllText(Path.Combine(folder, FileName(c["FileName:filename"], "w2.txt")), file);
            s.FileSubmission = false;
            s.Wfid = wfid;
            c.Location = c["redirect_to"];
            return "";
        }

        /// <summary>
        /// FIRE's upload: the file sent from the upload page last shown (its view state, type and UploadID) is kept
        /// under the next FIRE file name of its type and TCC, which the reply shows.
        /// </summary>
        static string UploadInformationReturns(Call c)
        {
            return FirePage(c, s => {
                string type = c.Query("Type");
                if (s.UploadType == null || type != s.UploadType || c["Type2"] != type || c.Query("UploadID") != s.UniqueID
                    || c["__VIEWSTATE"] != s.ViewState || c["btnUpload"] != "Upload")
                    return Page("FIRE - Main Menu", "The upload was not started from its page.");
                if (string.IsNullOrEmpty(c["filefield1"]))
                    return UploadPage(s, type, "No file was received. Select a file to upload.");
                string folder = Directory.CreateDirectory(Path.Combine(storeFolder, "FIRE")).FullName;
                string name = string.Format("{0}.{1}.{2:0000}", type, s.Tcc, Directory.GetFiles(folder, type + "." + s.Tcc + ".*").Length + 1);
                File.WriteAllText(Path.Combine(folder, name), c["filefield1"]);
                s.UploadType = null;
                return Page("FIRE - Upload Complete", string.Format("Your file {0} was received as {1}. Check its status in a few days.",
                    WebUtility.HtmlEncode(FileName(c["filefield1:filename"], "")), name));
            });
        }

        /// <summary>
        /// The status of a file of the account's TCCs, processed on the spot: ACCEPTABLE when its records are those of
        /// a transmission (T first, with a TCC that some account holds at positions 16-20; A, B and C records; F
        /// last), NOT ACCEPTABLE and why otherwise.
        /// </summary>
        static string FileStatus(Session s, string name)
        {
            string path = Path.Combine(storeFolder, "FIRE", name);
            string[] tccs = s.Account.Where(a => a.Key.StartsWith("TCC") && a.Value != "").Select(a => a.Value).ToArray();
            if (!Regex.IsMatch(name, @"^(TEST|ORIG)\.[A-Z0-9]{5}\.\d{4}$") || !tccs.Contains(name.Split('.')[1]) || !File.Exists(path))
                return "No file was found with the file name " + WebUtility.HtmlEncode(name) + ".";
            string[] records = File.ReadAllLines(path).Where(r => r.Trim().Length > 0).ToArray();
            string tcc = records.Length > 0 && records[0].Length >= 20 ? records[0].Substring(15, 5) : "";
            // Only record letters and the T record's TCC are checked here, whereas the real FIRE
            // site also checks each record's fixed length and its fields.
            string fault = records.Length == 0 || !records[0].StartsWith("T") ? "the first record is not a T record"
                : !Accounts().Any(a => a.Where(k => k.Key.StartsWith("TCC")).Any(k => k.Value != "" && k.Value == tcc)) ? "the T record's TCC " + tcc + " is not issued"
                : !records.Last().StartsWith("F") ? "the last record is not an F record"
                : !new[] { "A", "B", "C" }.All(k => records.Any(r => r.StartsWith(k))) ? "it lacks A, B or C records"
                : null;
            return string.Format("<table><tr><td>{0}</td><td>{1}</td></tr></table>", name,
                fault == null ? "ACCEPTABLE" : "NOT ACCEPTABLE: " + fault);
        }

        static string LoginPage(string message)
        {
            return Page("BSO - Login", message + Form("BSOHandler", "PWPIN", "Password"));
        }

        static string SpecificStatement(string action)
        {
            return Page("BSO - Privacy Policy Statement Specific", Form(action, "attest", "Accept"));
        }

        static string LogonPage(Session s, string message)
        {
            return Page("IRS FIRE Login", message + ViewState(s) + Form("Logon.aspx", "txtuserid", "txtpassword"));
        }

        static string UploadPage(Session s, string type, string message)
        {
            s.UploadType = type;
            s.UniqueID = Random.Next(100000, 999999).ToString();
            return Page("FIRE - Upload Your File", message + ViewState(s) + "<script type=\"text/javascript\">var theUniqueID = " + s.UniqueID + ";</script>");
        }

        /// <summary>
        /// A BSO page of a logged-in session whose CFID, CFTOKEN and jsessionid came in the URL.
        /// </summary>
        static string BsoPage(Call c, Func<Session, string> page)
        {
            Session s = SessionOf(c, "JSESSIONID");
            return s.Account != null && c.Query("CFID") == s.CFID && c.Query("CFTOKEN") == s.CFTOKEN && c.Query("jsessionid") == s.Id
                ? page(s) : Page("BSO - Session Timed Out", "Log in again.");
        }

        /// <summary>
        /// A FIRE page of a logged-in session; others are sent to the log-in page.
        /// </summary>
        static string FirePage(Call c, Func<Session, string> page)
        {
            Session s = SessionOf(c, "ASP.NET_SessionId");
            if (s.Account != null)
                return page(s);
            c.Location = "/firev1r/Logon.aspx";
            return "";
        }

        static string CF(Session s)
        {
            return string.Format("?CFID={0}&CFTOKEN={1}&jsessionid={2}", s.CFID, s.CFTOKEN, s.Id);
        }

        /// <summary>
        /// The session of the cookie, or a new one with its cookie set.
        /// </summary>
        static Session SessionOf(Call c, string cookie)
        {
            Cookie sent = c.Request.Cookies[cookie];
            Session s;
            if (sent != null && Sessions.TryGetValue(sent.Value, out s))
                return s;
            s = new Session { Id = Guid.NewGuid().ToString("N").ToUpper() };
            Sessions[s.Id] = s;
            c.Response.AppendHeader("Set-Cookie", cookie + "=" + s.Id + "; path=/");
            return s;
        }

        /// <summary>
        /// A new view state for the session's next post, as its hidden field.
        /// </summary>
        static string ViewState(Session s)
        {
            byte[] state = new byte[200];
            Random.NextBytes(state);
            s.ViewState = "/wEP" + Convert.ToBase64String(state);
            return "<input type=\"hidden\" name=\"__VIEWSTATE\" id=\"__VIEWSTATE\" value=\"" + s.ViewState + "\" />";
        }

        static string Page(string title, string body)
        {
            return "<html><head><title>" + title + "</title></head><body>" + body + "</body></html>";
        }

        static string Form(string action, params string[] fields)
        {
            return "<form method=\"post\" action=\"" + action + "\">" + string.Concat(fields.Select(f => "<input name=\"" + f + "\">")) + "</form>";
        }

        static string FileName(string sent, string fallback)
        {
            string name = (sent ?? "").Split('/', '\\').Last();
            return name.Length > 0 ? name : fallback;
        }

        /// <summary>
        /// The posted fields: url-encoded, or multipart (a file part's name also under "name:filename").
        /// </summary>
        static void ReadForm(Call c)
        {
            if (!c.Request.HasEntityBody)
                return;
            string body, type = c.Request.ContentType ?? "";
            using (var reader = new StreamReader(c.Request.InputStream, Encoding.UTF8))
                body = reader.ReadToEnd();
            if (!type.StartsWith("multipart/form-data"))
            {
                foreach (string[] pair in body.Split('&').Select(p => p.Split(new[] { '=' }, 2)))
                    c.Form[WebUtility.UrlDecode(pair[0])] = pair.Length > 1 ? WebUtility.UrlDecode(pair[1]) : "";
                return;
            }
            string boundary = "--" + type.Substring(type.IndexOf("boundary=") + 9).Trim();
            foreach (string part in body.Split(new[] { boundary }, StringSplitOptions.None).Skip(1).TakeWhile(p => !p.StartsWith("--")))
            {
                int split = part.IndexOf("\r\n\r\n");
                string head = part.Substring(0, split), content = part.Substring(split + 4);
                string name = Regex.Match(head, "\\bname=\"(?<n>[^\"]*)\"").Groups["n"].Value;
                c.Form[name] = content.EndsWith("\r\n") ? content.Substring(0, content.Length - 2) : content;
                Match file = Regex.Match(head, "filename=\"(?<f>[^\"]*)\"");
                if (file.Success)
                    c.Form[name + ":filename"] = file.Groups["f"].Value;
            }
        }

        /// <summary>
        /// The rows of Data/keys.tsv by its column names; lines starting with # are notes.
        /// </summary>
        static List<Dictionary<string, string>> Accounts()
        {
            string[] lines = File.ReadAllLines(Path.Combine(dataFolder, "keys.tsv")).Where(l => l.Trim().Length > 0 && !l.StartsWith("#")).ToArray();
            string[] names = lines[0].Split('\t');
            return lines.Skip(1).Select(l => l.Split('\t'))
                .Select(cells => names.Select((n, i) => new { n, v = i < cells.Length ? cells[i] : "" }).ToDictionary(p => p.n, p => p.v))
                .ToList();
        }
    }
}
