/*
 * Automates annual wage-file filing through a scripted browser session on the BSO site, and later
 * looks up a filing's processing status. UploadFile and GetStatus each attach a script-suppressing
 * handler to the browser, log in if needed, and then walk a fixed chain of page requests. login
 * fills cfid, cftoken and jsessionid, and every later URL carries those values, so login must run
 * before any other page step. uploadFile stores the filing id that the site returns, and GetStatus
 * takes such an id back to read its status. Almost every page step is retried on
 * UnexpectedPageException before the exception is passed up.
 */
using Syvetix.GSUtils;
using System;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Text.RegularExpressions;
using System.IO;
using AxSHDocVw;
using WebAutomater;

namespace Syvetix.InternetFilers
{
    /// <summary>
    /// InternetFiler subclass that drives the BSO site step by step through a WebAutomater
    /// InternetExplorer. It keeps the session values across calls, so one instance can upload and
    /// then query status without logging in again.
    /// </summary>
    public class BSOInternetFiler : InternetFiler
    {
        /// <summary>
        /// Upper bound on attempts for each retried page step. A step that fails four times with
        /// UnexpectedPageException rethrows on the fourth failure, and any other exception escapes
        /// on the first try.
        /// </summary>
        private const Int32 maxNavTries = 4;
        /// <summary>
        /// Static, so every instance logs in with the same account. It is sent as the PWPIN form
        /// field during login.
        /// </summary>
        private static string username = "YOUR_BSO_USER_ID";
        /// <summary>
        /// Static and filled by OnConstruct, so building any instance overwrites it for all
        /// instances.
        /// </summary>
        private static string password;
        
        /// <summary>
        /// Login chain in the order login uses it: privacy page, attestation post target, then
        /// credentials post target.
        /// </summary>
        private static string toLoginPriv = "https://s044a90.ssa.gov/acu/BSOIRESEAI/";
        private static string toLogin = "https://s044a90.ssa.gov/acu/BSOIRESEAI/login";
        private static string toPostLogin = "https://s044a90.ssa.gov/acu/BSOIRESEAI/BSOHandler";
        private static string toSubmitPriv = "https://s044a90.ssa.gov/apps7/bsocf7/ires/ires_priv_main.cfm";
        /// <summary>
        /// Relative path, not a full URL. uploadFile appends the session values and sends it as the
        /// serviceUrl form field, not as a request target.
        /// </summary>
        private static string SubmitPriv = "/bsocf7/owr/OWR_PrepareYourFile.cfm";
       
        /// <summary>
        /// Upload chain used by uploadFile. toSubmit2 is not referenced in this class.
        /// </summary>
        private static string toSubmit1 = "https://s044a90.ssa.gov/apps7/bsocf7/owr/OWR_PrepareYourFile.cfm";
        private static string toSubmit2 = "https://s044a90.ssa.gov/apps7/bsocf7/owr/OWR_UploadWageMain.cfm";
        private static string toSubmit3 = "https://s044a90.ssa.gov/apps7/bsocf7/owr/OWR_UploadFileMain.cfm";
        private static string toSubmit4 = "https://s044a90.ssa.gov/apps7/bsocf7/progressMeter";
        /// <summary>
        /// Relative path sent inside the multipart body as the redirect_to field, with the session
        /// values appended.
        /// </summary>
        private static string toSubmit5 = "/bsocf7/owr/OWR_ProcessWageMain.cfm";

        private static string toLogOut = "https://s044a90.ssa.gov/apps7/bsocf7/cmncfm/CmnLogout.cfm";


        /// <summary>
        /// Written as-is before each multipart part. The Content-Type header gets it with its first
        /// two characters removed, so each body delimiter is "--" plus the header boundary, as
        /// multipart requires.
        /// </summary>
        private static string boundary = "-----------------------------7d41d42b201e2";

        /// <summary>
        /// Status pages, requested in this order by GetStatus. Each request has the session values
        /// appended.
        /// </summary>
        private static string toStatusMain = "https://s044a90.ssa.gov/apps6z/BSO_StatusWeb/qwi/displaySubStatus.do?show=SubStartPage";
        private static string toStatusAttest = "https://s044a90.ssa.gov/apps6z/BSO_StatusWeb/qwi/attest.do";
        private static string toStatusGet = "https://s044a90.ssa.gov/apps6z/BSO_StatusWeb/qwi/submissionStatus.do";

        /// <summary>
        /// Session values read by getCFValues after login and appended to every later request. They
        /// stay null until the first login.
        /// </summary>
        private string cfid;
        private string cftoken;
        private string jsessionid;

        /// <summary>
        /// Uses wininet.dll to determine if there is an active internet connection. 
        /// </summary>
        [System.Runtime.InteropServices.DllImport("wininet.dll")]
        private extern static bool InternetGetConnectedState(out int Description, int ReservedValue);

       /// <summary>
       /// Gets the cookieData from the given website url.
       /// </summary>
       /// <param name="url">The website of which to check the cookieData from.</param>
       /// <param name="cookieName">Name of the cookie to save.</param>
       /// <param name="cookieData">The string that the cookieData will be written to.</param>
       /// <param name="size">Size of the cookieData normalized to int</param>
        [System.Runtime.InteropServices.DllImport("wininet.dll", SetLastError = true)]
        public static extern bool InternetGetCookie(string url, string cookieName, StringBuilder cookieData, ref int size);
        
        /// <summary>
        /// Gets the browser used to navigate the website during the uploading/logging in/logging out process.
        /// </summary>
        public InternetExplorer IE{get { return ie; }}
        /// <summary>
        /// Init variables for the password.
        /// </summary>
        private void OnConstruct()
        {
         // Asks the remote GSService for the password on each construction and writes it to the
         // shared static field, so a failing service call makes the constructor throw.
         com.syvetix.www.GSService service = new com.syvetix.www.GSService();
                     password = service.GetSSAPassword("SERVICE_KEY_PLACEHOLDER");
        }

        /// <summary>
        /// Created lazily by UploadFile or GetStatus when no browser was passed in. Also exposed
        /// through the IE property.
        /// </summary>
        private InternetExplorer ie;

        /// <summary>
        /// Constructor without UI controls. Any progress updates depend on the base class's
        /// feedback flag.
        /// </summary>
        public BSOInternetFiler(DateTime rdate)
            : base(rdate)
        {
            OnConstruct();
        }

        /// <summary>
        /// Constructor with UI feedback. It resets the current-step bar to a 0–100 range.
        /// </summary>
        public BSOInternetFiler(DateTime rdate, Label current, ProgressBar pbCurrent, ProgressBar pbTotal)
            : base(rdate, current, pbCurrent, pbTotal)
        {
            OnConstruct();
            this.pbCurrent.Maximum = 100;
            this.pbCurrent.Value = 0;
        }

        /// <summary>
        /// Same as the feedback constructor, but reuses a caller's browser, so UploadFile and
        /// GetStatus will not create their own.
        /// </summary>
        public BSOInternetFiler(DateTime rdate, Label current, ProgressBar pbCurrent, ProgressBar pbTotal, InternetExplorer ie)
            : base(rdate, current, pbCurrent, pbTotal)
        {
            OnConstruct();
            this.pbCurrent.Maximum = 100;
            this.pbCurrent.Value = 0;
            this.ie = ie;
        }

        #region Overrides

        /// <summary>
        /// The deadline falls in the year after the reporting year. For reporting year N it is
        /// March 31 of year N+1, with the time part dropped by Date.
        /// </summary>
        public override DateTime FilingDeadline
        {
            get {
                DateTime rd = ReportingDate;
                return new DateTime(rd.Year+1, 03, 31).Date; 
            }
        }

        /// <summary>
        /// Logs in if needed, uploads the file (unless test) and logs out; any exception stops the
        /// timer (when there are progress bars) and is rethrown.
        /// </summary>
        public override void UploadFile(string filename, bool test)
        {
            // Steps run in a fixed order: attach the handler, check the file, log in, upload, then
            // log out. The outer catch only stops the timer before rethrowing, so a failure part
            // way through skips logout and leaves loggedin as it was.
            try
            {
                Logger.WriteToLog("BSO Internet Filer to upload W2s started.");
                // modifications for progress bar
                if (feedback) pbTotal.Value = 0;
                //initialize the InternetExplorer
                if (ie == null)
                {
                    ie = new InternetExplorer();
                }
                // Subscribed on every call, before any navigation, so the script suppression is
                // active for the login pages too.
                ie.Loading += ie_Loading;
                Logger.WriteToLog("Setup Event Handlers to help disable Java Scripts so that javascript pop-ups are blocked.");
                
                // sanity check
                if (!File.Exists(filename))
                {
                    // Checked before login, so a missing file fails without touching the site.
                    throw new FileNotFoundException(string.Format("Unable to upload the file: {0}.  The file does not exist.", filename));
                }

                // save local copies
                this.filename = filename;

                // login and navigate to the correct page
                if (!loggedin)
                {
                    try
                    {
                        // Only runs when no earlier call left a session open, because login fills
                        // the session values that every later URL needs.
                        login();
                    }
                    catch (Exception ex)
                    {
                        ex.ToString();
                        throw;
                    }
                }

                // fillout the pages (includes file upload)
                if (feedback)
                {
                    lbCurrent.Text = "Uploading file";
                    Console.WriteLine(lbCurrent.Text);
                    Logger.WriteToLog(lbCurrent.Text);
                    // The timer runs only while the upload pages are being driven. The success
                    // path and the outer catch both stop it.
                    timer.Start();


                    // pbTotal advances by one at up to three points (start, success, logout). Each
                    // step is capped at Maximum, so a small Maximum simply saturates.
                    if (pbTotal.Value < pbTotal.Maximum) pbTotal.Value += 1;
                }

                // With test set, this walks the pages but skips the actual file post, so efileid
                // is not updated.
                uploadFile(test);

                if (feedback)
                {
                    lbCurrent.Text = "Upload Successful";
                    Console.WriteLine(lbCurrent.Text);
                    Logger.WriteToLog(lbCurrent.Text);
                    timer.Stop();

                    if (pbTotal.Value < pbTotal.Maximum) pbTotal.Value += 1;

                    Application.DoEvents();
                }

                // logout
                if (loggedin) logout();

                // Reached only after logout. A failure earlier goes straight to the catch below.
                if (feedback && pbTotal.Value < pbTotal.Maximum) pbTotal.Value += 1;
            }
            catch
            {
                // Only stops the timer. The exception is rethrown unchanged, and no logout is
                // attempted.
                if (feedback) timer.Stop();
                throw;
            }
        }

        /// <summary>
        /// Returns the status text shown for one filing id, or null when the id is blank or the
        /// status cell is not found. The out error is always set to null.
        /// </summary>
        public override string GetStatus(string efileid, DateTime reportingDate, out string error)
        {
            //init 
            bool f = false;
            Int32 tries = 0;

            Logger.WriteToLog("BSO Internet Filer to Get status of W2s started.");
            // modifications for progress bar
            if (feedback) pbTotal.Value = 0;
            //initialize the InternetExplorer
            if (ie == null)
            {
                ie = new InternetExplorer();
            }
            ie.Loading += ie_Loading;
            Logger.WriteToLog("Setup Event Handlers to help disable Java Scripts so that javascript pop-ups are blocked.");
            
            // Assigned before the blank-id check so the out parameter is set on every return path.
            error = null;

            // sanity check
            if (efileid == null || efileid.Trim().Length == 0)
            {
                // A blank id returns before login, so no request is made.
                return null;
            }

            // login and navigate to the correct page
            if (!loggedin)
            {
                try
                {
                    // Same login step as UploadFile. A session left open by an earlier call is
                    // reused.
                    login();
                }
                catch (Exception ex)
                {
                    ex.ToString();
                    throw;
                }
            }

            // have to hit this page to set a session variable(s)
            ie.Navigate(string.Format("{0}&CFID={1}&CFTOKEN={2}&jsessionid={3}", toStatusMain, cfid, cftoken, jsessionid), "specific");
            
            // and somehow (might be cause of the jsessionId) this page needs to be hit first
            f = false;
            // The main status page is requested once without retry to set session state, and then
            // the attestation is posted with up to four attempts before the status query.
            tries = 0;
            while (!f && tries < maxNavTries)
            {
                try
                {
                    ie.PostFormData(string.Format("{0}?CFID={1}&CFTOKEN={2}&jsessionid={3}", toStatusAttest, cfid, cftoken, jsessionid), new QueryPair[] { new QueryPair("attest", "YES"), new QueryPair("Accept", "I Accept") }, "selection");
                    f = true;
                }
                catch (UnexpectedPageException ex)
                {
                    tries++;
                    if (tries == maxNavTries) throw ex;
                }
            }
            

            // request the status of the submission
            ie.PostFormData(string.Format("{0}?CFID={1}&CFTOKEN={2}&jsessionid={3}", toStatusGet, cfid, cftoken, jsessionid),
                new QueryPair[] {
                    new QueryPair("receiptYear", DateTime.Now.Year.ToString()),
                    new QueryPair("wfids[0]", efileid.Trim().ToUpper()),
                    new QueryPair("wfids[1]", string.Empty),
                    new QueryPair("wfids[2]", string.Empty),
                    new QueryPair("wfids[3]", string.Empty),
                    new QueryPair("wfids[4]", string.Empty),
                    new QueryPair("sortBy", "Receipt+Date"),
                    new QueryPair("continue", "Continue")},
                "submission");

            // now find that file id
            Match m = ie.GetMatch(@"<td\s.*?headers=""Processing\sStatus"".*?>.*?<a\s.*?>(?<status>.*?)</a>.*?</td>", RegexOptions.IgnoreCase | RegexOptions.Singleline);

            // look for the status of the file
            if (m.Success)
            {
                // The query posts the trimmed, uppercased id in the first of five id slots, with
                // the receipt year taken from the current clock year. The regex takes the link
                // text of the first cell whose headers attribute is "Processing Status".
                // Uppercasing happens before the entity is replaced, so "Accepted&nbsp;Pending"
                // becomes "ACCEPTED&NBSP;PENDING" and then "ACCEPTED PENDING". This return skips
                // logout, so the session stays open for the next call.
                return m.Groups["status"].Value.Trim().ToUpper().Replace("&NBSP;", " ");
            }

            // if we didn't find it still logout
            if (loggedin) logout();

            // Only a miss logs out here, which clears loggedin so the next call logs in again.
            return null;
        }

        #endregion

        #region Utliity Functions


        /// <summary>
        /// Ends the session and always clears loggedin. Any error on the logout page is swallowed,
        /// so the flag is reset even when the site did not confirm the logout.
        /// </summary>
        private void logout()
        {
            Logger.WriteToLog("Begining Logout Procedure.");
            // Makes repeated calls harmless. Once the flag is false, nothing is requested.
            if (!loggedin)
            {
                return;
            }

            if (feedback)
            {
                lbCurrent.Text = "Logging out";
                Console.WriteLine(lbCurrent.Text);
                Logger.WriteToLog(lbCurrent.Text);
                Application.DoEvents();

                timer.Start();
            }

            try
            {
                // for some reason this page blows up intermittently
                // so all navigation steps are wrapped to provide multipile attempts
                bool f = false;
                int tries = 0;
                // Up to four attempts. A fourth UnexpectedPageException is rethrown but then
                // caught by the empty catch below.
                while (!f && tries < maxNavTries)
                {
                    try
                    {
                        ie.Navigate(string.Format("{0}?CFID={1}&CFTOKEN={2}&jsessionid={3}&LogoutYes=Yes", toLogOut, cfid, cftoken, jsessionid), "welcome");
                        f = true;
                    }
                    catch (UnexpectedPageException ex)
                    {
                        tries++;
                        if (tries == maxNavTries) throw ex;
                    }
                }
                // Logged only when one of the attempts succeeded.
                Logger.WriteToLog("Navigated to Welcome Page. URL: " + ie.URL);
            }
            catch
            {
            }
            // Cleared even after a failed logout, so the next UploadFile or GetStatus will log in
            // again.
            loggedin = false;

            if (feedback)
            {
                lbCurrent.Text = "Logout Successful";
                Console.WriteLine(lbCurrent.Text);
                Logger.WriteToLog(lbCurrent.Text);
                Application.DoEvents();

                timer.Stop();
            }

        }

        /// <summary>
        /// Accepts the privacy attestation, logs in and loads the session values.
        /// Make sure to follow closely to: http://www.socialsecurity.gov/employer/tester/#making_your
        /// </summary>
        private void login()
        {
            // Runs three retried steps in order: load the privacy page, post the attestation, post
            // the credentials. Then it reads the session values and only then sets loggedin, so a
            // failure anywhere leaves loggedin false.
            Logger.WriteToLog("Logging In");
            if (feedback)
            {
                lbCurrent.Text = "Logging in";
                Console.WriteLine(lbCurrent.Text);
                Logger.WriteToLog(lbCurrent.Text);
                timer.Start();

                Application.DoEvents();
            }
            bool f = false;
            int tries = 0;
            // Each step resets f and tries, so every step gets its own four attempts.
            while (!f && tries < maxNavTries)
            {
                try
                {
                    ie.Navigate(toLoginPriv, "BSO - Privacy Policy Statement.");
                    f = true;
                }
                catch (UnexpectedPageException ex)
                {
                    tries++;
                    if (tries == maxNavTries) throw ex;
                }
            }
            Logger.WriteToLog("Navigated to Privacy Policy Attestation.  URL: " + ie.URL);

            // hard coded to pass choose to attest and navigate to the next step - the login screen
            f = false;
            tries = 0;
            while (!f && tries < maxNavTries)
            {
                try
                {
                    // The attestation is posted as fixed form fields rather than by clicking
                    // through the page.
                    ie.PostFormData(toLogin, new QueryPair[] { new QueryPair("attest", "YES"), new QueryPair("Accept", "I Accept") }, "BSO - Login");
                    f = true;
                }
                catch (UnexpectedPageException ex)
                {
                    tries++;
                    if (tries == maxNavTries) throw ex;
                }
            }
            Logger.WriteToLog("Navigated to Login Screen. URL: " + ie.URL);

            // login
            f = false;
            tries = 0;
            while (!f && tries < maxNavTries)
            {
                try
                {
                    // Credentials go in as PWPIN and Password. The remaining three fields are sent
                    // with fixed values alongside them.
                    ie.PostFormData(toPostLogin, new QueryPair[]{
	                    new QueryPair("PWPIN", username), 						//user name 
	                    new QueryPair("Password", password),
	                    new QueryPair("SubmitPPW", "Login"), 					//these fields exist and have constant values.
	                    new QueryPair("TARGET", "null"),
	                    new QueryPair("JSEnabled", "y")}, string.Empty);
                    f = true;
                }
                catch (UnexpectedPageException ex)
                {
                    tries++;
                    if (tries == maxNavTries) throw ex;
                }
            }
            // The page reached after login must carry CFID, CFTOKEN and jsessionid, otherwise
            // getCFValues throws PageFormatException and login fails before loggedin is set.
            Logger.WriteToLog("Logged in and Navigated to Welcome Screen. URL: " + ie.URL);

            // load the CF values we need for our authentication
            getCFValues();

            // just save we are logged in
            loggedin = true;

            // Success feedback is shown only after the session values have been read.
            if (feedback)
            {
                lbCurrent.Text = "Login Successful";
                Console.WriteLine(lbCurrent.Text);
                Logger.WriteToLog(lbCurrent.Text);

                timer.Stop();
            }
        }

        /// <summary>
        /// Builds one form-data part as boundary, disposition line with the quoted name, blank
        /// line, then the value and CRLF. For variable "a" and value "1" the part is boundary,
        /// CRLF, Content-Disposition: form-data; name="a", two CRLFs, 1, CRLF.
        /// </summary>
        private string formatMIMEPair(string variable, string sval)
        {
            return string.Format("{0}\r\nContent-Disposition: form-data; name={1}\r\n\r\n{2}\r\n", boundary, string.Format("\"{0}\"", variable), sval);
        }

        /// <summary>
        /// Reads the three session values, each first from the current URL and then from the page
        /// body. It throws PageFormatException for the first one found in neither place, and fields
        /// already read keep their new values.
        /// </summary>
        private void getCFValues()
        {
            Logger.WriteToLog("Looking for CFValues.");
            // get the CFID from the URL
            Match m = Regex.Match(ie.URL, @"CFID=(?<id>\d*)");
            // Because \d* also matches zero digits, "CFID=" followed by a non-digit still succeeds
            // with an empty id.
            if (!m.Success)
            {
                Logger.WriteToLog("Did not obtain CFID from URL, attempting to locate in page body");
                // its also in the body of the page - just in case the URL stuff changes
                m = ie.GetMatch(@"CFID=(?<id>\d*)", RegexOptions.None);
            }
            if (!m.Success)
            {
                throw new PageFormatException(string.Format("Unable to locate the CFID value for the URL: {0}.", ie.URL));
            }

            // store teh CFID
            this.cfid = m.Groups["id"].Value.Trim();
            // CFTOKEN follows the same URL-then-body lookup and the same zero-digit rule.
            Logger.WriteToLog("Obtained CFID.");

            // get the CFTOKEN from the URL
            m = Regex.Match(ie.URL, @"CFTOKEN=(?<token>\d*)");
            if (!m.Success)
            {
                Logger.WriteToLog("Did not obtain CFTOKEN from URL, attempting to locate in page body");
                // its also in the body of the page - just in case the URL stuff changes
                m = ie.GetMatch(@"CFTOKEN=(?<token>\d*)", RegexOptions.None);
            }
            if (!m.Success)
            {
                throw new PageFormatException(string.Format("Unable to locate the CFTOKEN value for the URL: {0}.", ie.URL));
            }

            // store teh CFTOKEN
            this.cftoken = m.Groups["token"].Value.Trim();
            Logger.WriteToLog("Obtained CFTOKEN.");

            // get the jsessionid from the URL
            m = Regex.Match(ie.URL, @"jsessionid=(?<token>.*?)($|\s|"")");
            // Lazy capture up to the end of the text, whitespace or a double quote. A URL ending
            // "jsessionid=abc" gives "abc", and body text jsessionid=abc" also gives "abc".
            if (!m.Success)
            {
                Logger.WriteToLog("Did not obtain jsessionid from URL, attempting to locate in page body");
                // its also in the body of the page - just in case the URL stuff changes
                m = ie.GetMatch(@"jsessionid=(?<token>.*?)($|\s|"")", RegexOptions.None);
            }
            if (!m.Success)
            {
                throw new PageFormatException(string.Format("Unable to locate the jsessionid value for the URL: {0}.", ie.URL));
            }

            // store teh jsessionid
            this.jsessionid = m.Groups["token"].Value.Trim();
            Logger.WriteToLog("Obtained jsessionid.");
        }

        /// <summary>
        /// Runs three script statements in the loaded page, clearing the unload and load handlers
        /// and replacing window.print, so those pages cannot open prompts while they are being
        /// automated.
        /// </summary>
        public void SupressJavaPopup() {
            
            ie.ExecuteScript("window.onbeforeunload = null;", "javascript");
            ie.ExecuteScript("window.onload = null;", "javascript");
			ie.ExecuteScript("window.print = false;","javascript");
        }

        /// <summary>
        /// Attached in UploadFile and GetStatus, so suppression runs on each page load.
        /// </summary>
        void ie_Loading(object sender)
        {
            SupressJavaPopup();
        }

        void ie_DocumentComplete(object sender, DWebBrowserEvents2_DocumentCompleteEvent e)
        {
        }

        /// <summary>
        /// Same suppression, run after a navigation completes.
        /// </summary>
        void ie_NavigateComplete2(object sender, DWebBrowserEvents2_NavigateComplete2Event e)
        {
            SupressJavaPopup();
        }

        /// <summary>
        /// Setting cancel stops the browser from opening a new window.
        /// </summary>
        void ie_NewWindow(object sender, DWebBrowserEvents2_NewWindow2Event e)
        {
            e.cancel = true;
        }

        /// <summary>
        /// Walks the upload pages in order, carrying the session values on every URL: the prepare
        /// page, the attestation post, and the upload-options post with Recon=N and FileType=D.
        /// When test is false, it then posts the file as multipart data and reads the returned
        /// filing id into efileid.
        /// </summary>
        private void uploadFile(bool test)
        {
            Logger.WriteToLog("Begining W2 Upload.");
            // for some reason this page blows up intermittently
            // so all navigation steps are wrapped to provide multipile attempts
            bool f = false;
            int tries = 0;
            while (!f && tries < maxNavTries)
            {
                try
                {
                    // Retried like every navigation here. A fourth UnexpectedPageException leaves
                    // uploadFile and UploadFile.
                    ie.Navigate(string.Format("{0}?CFID={1}&CFTOKEN={2}&jsessionid={3}", toSubmit1, cfid, cftoken, jsessionid), "BSO - Privacy Policy Statement Specific");
                    f = true;
                }
                catch (UnexpectedPageException ex)
                {
                    tries++;
                    if (tries == maxNavTries) throw ex;
                }
            }
            Logger.WriteToLog("Navigated to submission Attestation page. URL: " + ie.URL);

            f = false;
            tries = 0;
            while (!f && tries < maxNavTries)
            {
                try
                {
                    // The attestation post carries the next page's path, with the session values,
                    // in the serviceUrl field rather than in the request URL.
                    ie.PostFormData(
                        string.Format("{0}?CFID={1}&CFTOKEN={2}&jsessionid={3}", toSubmitPriv, cfid, cftoken, jsessionid),
                        new QueryPair[] {
					    new QueryPair("attest", "1"),
						new QueryPair("MSK", string.Empty),
						new QueryPair("suite", "WageReporting"),
						new QueryPair("serviceUrl", string.Format("{0}?CFID={1}&CFTOKEN={2}&jsessionid={3}", SubmitPriv, cfid, cftoken, jsessionid)),
						new QueryPair("Accept", "I Accept"),
						new QueryPair("Cancel", string.Empty)}, string.Empty);
                    f = true;
                }
                catch (UnexpectedPageException ex)
                {
                    tries++;
                    if (tries == maxNavTries) throw ex;
                }
            }
            Logger.WriteToLog("Navigated to File Submission Page 1.  URL: " + ie.URL);



            // set the specifics of the file
            // file type, etc....
            f = false;
            tries = 0;
            while (!f && tries < maxNavTries)
            {
                try
                {
                    // Query values on this post choose the upload options, and the single Continue
                    // field submits the page.
                    ie.PostFormData(
                        string.Format("{0}?CFID={1}&CFTOKEN={2}&jsessionid={3}&Recon=N&FileType=D", toSubmit3, cfid, cftoken, jsessionid),
                        new QueryPair[] { new QueryPair("Continue", "Continue") }, "BSO - - File Submission");
                    f = true;
                }
                catch (UnexpectedPageException ex)
                {
                    tries++;
                    if (tries == maxNavTries) throw ex;
                }
            }

            Logger.WriteToLog("Navigate to file Submission Page 1. URL: " + ie.URL);

            // Test mode stops here, after reaching the upload page, so no file is sent and efileid
            // keeps its prior value.
            if (!test)
            {
                // now we can submit the contents of the 
                // file as multi-part form data
                StringBuilder b = new StringBuilder();

                // First part: redirect_to names the processing page, with the same session values
                // and options appended.
                b.Append(boundary);
                b.Append("\r\nContent-Disposition: form-data; ");
                b.Append("name=\"redirect_to\"\r\n\r\n");
                b.Append(string.Format("{0}?CFID={1}&CFTOKEN={2}&jsessionid={3}&Recon=N&FileType=D\r\n", toSubmit5, cfid, cftoken, jsessionid));

                // File part: the filename attribute is the path as passed to UploadFile, sent as
                // plain text.
                b.Append(boundary);
                b.Append("\r\nContent-Disposition: form-data; ");
                b.Append("name=\"FileName\"; filename=\"");
                b.Append(filename);
                b.Append("\"");
                b.Append("\r\nContent-Type: text/plain\r\n\r\n");

                // append the file contents to the form data string
                using (StreamReader sr = new StreamReader(filename, Encoding.GetEncoding("iso-8859-1")))
                {
                    // The file is read whole as ISO-8859-1, so each byte maps to one character of
                    // the body string.
                    string sf = sr.ReadToEnd();
                    b.Append(sf);
                }
                b.Append("\r\n");

                // hard quote the submit action to complete our form data upload
                b.Append(boundary);
                // Final part: a Submit field with value Submit, as the form's button would send.
                b.Append("\r\nContent-Disposition: form-data; ");
                b.Append("name=\"Submit\"\r\n\r\nSubmit\r\n");
                // The closing delimiter is the boundary followed by "--", which ends the multipart
                // body.
                b.Append(boundary);
                b.Append("--");

                // surl is used only in the error message if no WFID is found.
                string form = b.ToString();
                string surl = string.Format("{0}?CFID={1}&CFTOKEN={2}&jsessionid={3}&Recon=N&FileType=D", toSubmit4, cfid, cftoken, jsessionid);

                // for some reason this page blows up intermittently
                // so all navigation steps are wrapped to provide multipile attempts
                f = false;
                tries = 0;
                while (!f && tries < maxNavTries)
                {
                    try
                    {
                        // The header boundary drops the first two characters of the field,
                        // matching the "--"-prefixed delimiters written in the body.
                        ie.PostFormData(toSubmit4, form, string.Format("Content-Type: multipart/form-data; boundary={0}", boundary.Substring(2)), string.Empty);
                        f = true;
                    }
                    catch (UnexpectedPageException ex)
                    {
                        tries++;
                        if (tries == maxNavTries) throw ex;
                    }
                }
                Logger.WriteToLog("Navigated to Submission Completed Page. URL: " + ie.URL);
                // look for the wfid
                Match m = ie.GetMatch(@"\(WFID\):\s(?<wfid>[A-Za-z0-9]*)", RegexOptions.IgnoreCase);
                // The WFID is the run of letters and digits after "(WFID): " on the result page. A
                // page without it throws PageFormatException, and efileid is left unchanged.
                if (!m.Success)
                {
                    throw new PageFormatException(string.Format("Unable to locate the WFID for the URL: {0}.", surl));
                }
                // Stored in the base-class field so the id can later be passed to GetStatus.
                this.efileid = m.Groups["wfid"].Value.Trim();
            }
        }


        #endregion
    }
}
