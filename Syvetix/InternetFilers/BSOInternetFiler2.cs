using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Text.RegularExpressions;
using System.Runtime.InteropServices;

using Syvetix.InternetFilers.com.syvetix.www;

using mshtml;
using Syvetix.GSUtils;

namespace Syvetix.InternetFilers
{
	internal class BSOInternetFiler2 : InternetFiler
	{
		// FOR REAL SSA SUBMISSIONS
		private static string mainpage = "https://www.ssa.gov/bso/bsowelcome.htm";
		private static string username = "YOUR_BSO_USERNAME";
		private static string password = "YOUR_BSO_PASSWORD";
		private bool finished = false;

		/// <summary>
		/// Retrieves Internet Connectivity Status in Windows
		/// </summary>
		/// <param name="Description">Out description</param>
		/// <param name="ReservedValue">n/a</param>
		/// <returns>T/F</returns>
		[DllImport("wininet.dll")]
		private extern static bool InternetGetConnectedState(out int Description,int ReservedValue);

		private CookieCollection cc;
		private string baseURL, referrer;
		private IHTMLDocument2 current;


		#region Constructors
		public BSOInternetFiler2(DateTime rdate)
			:base(rdate) { }


		public BSOInternetFiler2(DateTime rdate, Label current, ProgressBar pbCurrent, ProgressBar pbTotal)
			: base(rdate, current, pbCurrent, pbTotal) 
		{
			this.pbCurrent.Maximum = 100;
			this.pbCurrent.Value = 0;
		}


		/// <summary>
		/// Stops the ThreadedBar loop if the object is collected while a bar is still rolling.
		/// </summary>
		~BSOInternetFiler2()
		{
			finished = true;
		}
		#endregion
		// ****************** PROPERTIES ************************
		#region properties
		public override DateTime FilingDeadline
		{
			get
			{
				DateTime rdate = ReportingDate;
				// The deadline is March 31 of the year after the reporting year, for example
				// 2023-03-31 for a reporting date in 2022.
				return new DateTime(rdate.Year + 1, 3, 31).Date;
			}
		}
		#endregion
		// ****************** METHODS ************************
		#region Public Methods
		/// <summary>
		/// Uploads the given filename to the internet filer.
		/// </summary>
		public override void UploadFile(string filename, bool test)
		{
			try
			{
				// Each step below expects the page left in current by the one before: home, then
				// details, then submission, then acknowledgment.
				if(!loggedin)
					login();

				if(!loggedin)
					throw new Exception("We were unable to connect to the SSA in order to process your submission.  Please try again.  If the problem persists, contact Syvetix technical support.");

				if(feedback)
				{
					lbCurrent.Text = "Uploading file";
					StartRollingBar();
					pbTotal.Value += 1;
				}

				gotoUploadPage();
				Application.DoEvents();

				selectOptions(test);
				Application.DoEvents();

				sendFile(filename);
				Application.DoEvents();

				// Cleared first so a test upload, or a failure before getWFID returns, never leaves
				// the ID of an earlier filing.
				this.efileid = null;
				if(!test) efileid = getWFID();
			}
			catch
			{
				finished = true;
				throw;
			}

			if(feedback)
			{
				lbCurrent.Text = "Upload Successful";
				pbTotal.Value += 1;

				finished = true;
			}

			// Logout runs only when everything above succeeded; an exception leaves the session
			// open with loggedin still true.
			logout();

			if(feedback)
			{
				finished = true;
				pbTotal.Value += 1;
			}
		}


		/// <summary>
		/// Gets status of previous submission
		/// </summary>
		/// <param name="efileid">Internal EFIleId of stored submission</param>
		/// <param name="reportingDate">Reporting date of submission</param>
		/// <param name="error">String output error message</param>
		/// <returns>The processing status, empty if complete, null if unknown.</returns>
		public override string GetStatus(string efileid, DateTime reportingDate, out string error)
		{
			error = null;
			if(!loggedin)
				login();

			if(!loggedin)
				throw new Exception("We were unable to connect to the SSA in order to process your submission.  Please try again.  If the problem persists, contact Syvetix technical support.");

			// Determine where the link to the processing history page resides
			string url = null;
			IHTMLElementCollection links = current.links;
			foreach(IHTMLAnchorElement element in links)
			{
				// The href is read from the page held in current, which is the post-login home
				// page when login has just run.
				if(element.href.ToLower().IndexOf("bsohome.cfm") != -1)
				{
					url = element.href;
					break;
				}
			}

			if(url == null)
				throw new Exception("We were unable to obtain locate submission information for WFID " + efileid + ".");

			current = getHTMLDocFromURL(formatURL(url), false, null);
			if(current == null || current.title.ToLower().IndexOf("home") == -1)
				throw new Exception("We were unable to obtain locate submission information for WFID " + efileid + ".");

			// Go to the processing history page
			links = current.links;
			foreach(IHTMLAnchorElement element in links)
			{
				if(element.href.ToLower().IndexOf("submissionmain.cfm") != -1)
				{
					url = element.href;
					break;
				}
			}

			if(url == null)
				throw new Exception("We were unable to obtain locate submission information for WFID " + efileid + ".");

			current = getHTMLDocFromURL(formatURL(url), false, null);
			if(current == null || current.title.ToLower().IndexOf("selection") == -1)
				throw new Exception("We were unable to obtain locate submission information for WFID " + efileid + ".");

			// Find the action for the form using this url.
			IHTMLElementCollection forms = current.forms;
			IHTMLFormElement form = (IHTMLFormElement)forms.item(null, 0);
			url = form.action;

			// format post string
			string data = "FORM=4&FUNCTION=4&JSENABLED=N&MSK=&rcptyr=" + DateTime.Now.Year + "&tlcn1=" + efileid.Trim().ToUpper() + "&tlcn2=&tlcn3=&tlcn4=&tlcn5=&sort=1&continue=Continue...";

			// post
			current = getHTMLDocFromURL(formatURL(url), true, data);
			if(current == null || current.title.ToLower().IndexOf("information") == -1)
				throw new Exception("We were unable to obtain locate submission information for WFID " + efileid + ".");

			// process data
			string body = current.body.innerHTML.ToLower();
			if(body.IndexOf("no submissions for the wfid") != -1)
				throw new Exception("No submissions matched the WFID " + efileid + ".");

			int start = body.IndexOf("processing status:");
			if(start == -1)
				throw new Exception("We were unable to obtain locate submission information for WFID " + efileid + ".");

			// The status text is the span from the first '>' after the label to the first '<'
			// after it, which assumes the label itself is followed directly by a tag that closes
			// before the value.
			int beginIndex = body.IndexOf(">", start), endIndex = beginIndex == -1 ? -1 : body.IndexOf("<", beginIndex);
			if(beginIndex == -1 || endIndex == -1)
				throw new Exception("We were unable to obtain locate submission information for WFID " + efileid + ".");

			string status = body.Substring(beginIndex + 1, endIndex - beginIndex - 1).Trim().ToUpper();
			// DUPLICATE, RETURN and DELETE are passed back as they are; COMPLETE becomes an empty
			// string and anything else becomes null, matching the return contract in the summary.
			switch(status)
			{
				case "DUPLICATE":
				case "RETURN":
				case "DELETE":
					break;
				case "COMPLETE":
					status = string.Empty;
					break;
				default:
					status = null;
					break;
			}

			return status;
		}
		#endregion
		// ****************** PRIVATE METHODS ************************
		#region Private Methods
		/// <summary>
		/// Logs out of SSA BSO system.
		/// </summary>
		private void logout()
		{
			// Skips the request when no page has been loaded, or when not logged in and the
			// current page is not a BSO page.
			if(current == null || (!loggedin && current.title.ToLower().IndexOf("bso") == -1)) return;

			if(feedback)
			{
				lbCurrent.Text = "Logging out";
				StartRollingBar();
			}

			string url = null;
			IHTMLElementCollection links = current.links;
			foreach(IHTMLAnchorElement element in links)
			{
				if(element.name != null && element.name.ToLower().Trim() == "logout")
				{
					url = formatURL(element.href);
					break;
				}
			}

			// Cleared before the request so a failed logout still forces a full login next time.
			loggedin = false;
			if(url != null && url.Trim() != String.Empty)
				current = getHTMLDocFromURL(url + "&LogoutYes=Yes", false, null);

			if(feedback)
			{
				lbCurrent.Text = "Logout Successful";
				finished = true;
			}
		}


		/// <summary>
		/// Determines if the SSA is down during connections.
		/// </summary>
		private void checkForSystemError()
		{
			if(current != null && current.title.ToLower().IndexOf("error") != -1)
				throw new Exception("The SSA is currently experiencing technical difficulties with their system.  Please try your request at a later time.  If the problem persists, please contact Syvetix technical support.");
		}

		private void StartRollingBar()
		{
			finished = false;
			// A thread-pool thread advances the bar through the control's thread until finished is set; every
			// StartRollingBar queues another loop, and all of them stop on the same flag.
			System.Threading.ThreadPool.QueueUserWorkItem(new WaitCallback(ThreadedBar));
		}

		private void ThreadedBar(object o)
		{
			Thread.CurrentThread.Priority = ThreadPriority.AboveNormal;
			while(!finished)
			{
				try
				{
					pbCurrent.BeginInvoke(new MethodInvoker(stepBar));
				}
				catch(InvalidOperationException)
				{
					break;
				}
				Thread.Sleep(250);
			}
		}

		private void stepBar()
		{
			int t = pbCurrent.Value + 1;
			pbCurrent.Value = (t > pbCurrent.Maximum) ? 0 : t;
		}


		/// <summary>
		/// Logs into the SSA BSO system.
		/// </summary>
		private void login()
		{
			// Reuses the session only when the flag is set and the held page still looks like a
			// BSO page.
			if(loggedin && current != null && current.title.ToLower().IndexOf("bso") != -1) return;

			GSService service = new GSService();
			// The password comes from the web service on every login; the stored password field is
			// not sent.
			string secure = service.GetSSAPassword(webKey);

			if(feedback)
			{
				lbCurrent.Text = "Logging in";
				StartRollingBar();
			}

			// check for inet connection
			int d;
			if(!InternetGetConnectedState(out d, 0))
				throw new Exception("An Internet connection is required for electronic filing.  Please establish a connection and try again.");

			// first page...always terms of use
			acceptTermsOfUse();
			Application.DoEvents();

			// 2nd page is the login
			if(current == null || current.title.ToLower().IndexOf("login") == -1)
				throwCodeException("HTL");

			// validate form
			IHTMLElementCollection forms = current.forms; 
			// Exactly one form is expected; any change in page layout fails here with a code
			// instead of posting to the wrong form.
			if(forms == null || forms.length != 1)
				throwCodeException("HFC001");

			// action will be relative url, so we need the base url.
			IHTMLFormElement form = (IHTMLFormElement)forms.item(0, null);

			// post login
			string posting = "PWPIN=" + username + "&Password=" + Uri.EscapeDataString(secure) + "&SubmitPPW=Login&JSEnabled=y";
			// The form action is relative; baseURL was set from the URL of the terms post by
			// getHTMLDocFromURL.
			current = getHTMLDocFromURL(baseURL + form.action, true, posting.ToString());
			checkForSystemError();

			if(current == null || current.title.ToLower().IndexOf("bso") == -1) 
				throw new Exception("An unexpected error occurred authenticating with the SSA.  Please contact Syvetix technical support.");

			loggedin = true;

			if(feedback)
			{
				lbCurrent.Text = "Login Successful";
				finished = true;
			}
		}


		/// <summary>
		/// Retrieves the WFID from the reciept page.  Only called if the file was NOT a test.
		/// </summary>
		private string getWFID()
		{
			if(current == null || current.title.ToLower().IndexOf("acknow") == -1) 
				throw new Exception("Unable to associate your return with a WFID.  Please contact Syvetix technical support.");

			string body = current.body.innerHTML.ToLower();
			int index = body.IndexOf("(wfid)");
			if(index == -1)
				throw new Exception("Unable to associate your return with a WFID.  Please contact Syvetix technical support.");

			// extract
			int begin = body.IndexOf("<", index);
			// The text runs from "(wfid)" up to the next tag. Split on spaces and periods, the
			// third piece is the ID, for example "(wfid) is ab12." gives "ab12", returned
			// upper-cased.
			string wfid = body.Substring(index, begin - index);

			string[] split = wfid.Split(new char[]{' ', '.'});
			if(split.Length < 3)
				throw new Exception("Unable to associate your return with a WFID.  Please contact Syvetix technical support.");

			return split[2].Trim().ToUpper();
		}


		/// <summary>
		/// Sends file to SSA system.
		/// </summary>
		private void sendFile(string filename)
		{
			if(current == null || current.title.ToLower().IndexOf("submission") == -1) 
				throwCodeException("HTS");

			if(!File.Exists(filename))
				throw new Exception("The file " + filename + " does not exist.");

			IHTMLElementCollection forms = current.forms;
			// The submission page is expected to hold three forms, and the file is posted through
			// the first.
			if(forms == null || forms.length != 3)
				throwCodeException("HFC003");

			// action will be relative url, so we need the base url.
			IHTMLFormElement form = (IHTMLFormElement)forms.item(0, null);
			string url = formatURL(form.action);

			// The header value drops the first two dashes because each delimiter line in the body
			// is "--" followed by the boundary; the body lines already carry those two extra
			// dashes.
			string boundary = "-----------------------------7d41d42b201e2";

			StringBuilder output = new StringBuilder();
			output.Append(boundary);
			output.Append("\r\nContent-Disposition: form-data; ");
			output.Append("name=\"FileName\"; filename=\"");
			output.Append(filename);
			output.Append("\"");
			output.Append("\r\nContent-Type: text/plain\r\n\r\n");

			using(StreamReader sr = new StreamReader(filename))
			{
				string t = sr.ReadToEnd();
				output.Append(t);
			}

			output.Append("\r\n");
			output.Append(boundary);
			output.Append("\r\nContent-Disposition: form-data; ");
			output.Append("name=\"submit\"");
			output.Append("\r\n\r\nSubmit File Now\r\n");
			output.Append(boundary);
			// A trailing "--" after the last delimiter closes the multipart body.
			output.Append("--");

			current = getHTMLDocFromURL(url, true, output.ToString(), "multipart/form-data; boundary=" + boundary.Substring(2));
			checkForSystemError();

			if(current == null || current.title.ToLower().IndexOf("acknowledgment") == -1) 
				throw new Exception("An error occurred sending your electronic file to the SSA.  Please contact Syvetix technical support.");
		}


		/// <summary>
		/// Select file options before submitting the file:
		/// test or production.
		/// </summary>
		private void selectOptions(bool test)
		{
			if(current == null || current.title.ToLower().IndexOf("details") == -1) 
				throwCodeException("HTD");

			IHTMLElementCollection forms = current.forms;
			if(forms == null || forms.length != 2)
				throwCodeException("HFC002");

			// action will be relative url, so we need the base url.
			IHTMLFormElement form = (IHTMLFormElement)forms.item(0, null);
			string url = formatURL(form.action);			

			// post options
			string posting = "filetype=D&";
			// T posts a test file; D, the default, is a live submission.
			if(test) posting = "filetype=T&";
			posting += "Year=&TLCN=&recon=N&continue=Continue";

			current = getHTMLDocFromURL(url, true, posting.ToString());
			checkForSystemError();
		}


		/// <summary>
		/// Pass base page, relative url and return an absolute url.
		/// </summary>
		private string formatURL(string url)
		{
			if(url == null || url.Trim() == String.Empty)
				throw new ArgumentException("The URL to format cannot be null or empty.");
			else if(baseURL == null || baseURL.Trim() == String.Empty)
				throw new ArgumentException("The base URL to cannot be null or empty.");

			// Actions read from a document built in memory can resolve against about:blank; the
			// prefix is dropped so the relative path remains.
			if(url.ToLower().IndexOf("about:blank") != -1)
				url = url.Replace("about:blank", string.Empty);

			string urlStart = baseURL;
			// A root-relative path keeps only the scheme and host of the base; otherwise it is
			// appended to the base folder.
			if(url.Trim().StartsWith("/"))
			{
				Uri tmp = new Uri(urlStart);
				urlStart = tmp.Scheme + "://" + tmp.Host;
			}

			return urlStart + url;
		}


		/// <summary>
		/// Retrieves the login URL from the welcome page.
		/// </summary>
		private string getLoginURL()
		{
			// Loading the welcome page also sets baseURL, referrer and cookies for the rest of the
			// session.
			current = (HTMLDocumentClass)getHTMLDocFromURL(mainpage, false, null);

			checkForSystemError();

			if(current.title.ToLower().IndexOf("welcome") == -1) 
				throwCodeException("HTW");

			IHTMLElementCollection links = current.links;
			foreach(IHTMLAnchorElement element in links)
				if(element.href.ToLower().IndexOf("function=login") != -1)
					return element.href;

			return null;
		}


		/// <summary>
		/// Goes to and sets internal HTML Doc to SSA 'Submit Files' page
		/// </summary>
		private void gotoUploadPage()
		{
			if(current == null || current.title.ToLower().IndexOf("home") == -1)
				throwCodeException("HTH");

			string url = null;
			IHTMLElementCollection links = current.links;
			if(links == null)
				throw new Exception("An unexpected change occurred with the SSA.  Please contact Syvetix technical support.");

			foreach(IHTMLAnchorElement element in links)
			{
				if(element.name != null && element.name.Trim() != String.Empty && element.name.ToLower().Trim() == "submit files")
				{
					url = formatURL(element.href);
					break;
				}
			}

			if(url == null) 
				throwCodeException("NUU");

			current = getHTMLDocFromURL(url, false, null);
			checkForSystemError();
		}


		/// <summary>
		/// Throws an exception with an error code.
		/// </summary>
		private void throwCodeException(string code)
		{
			throw new Exception("An error occurred connecting to the SSA.  Please contact Syvetix support with the following error code: " + code + ".");
		}


		/// <summary>
		/// Accept terms of use to login page
		/// </summary>
		private void acceptTermsOfUse()
		{
			string url = getLoginURL();

			if(url == null)
			{
				if(current.body.outerHTML != null && current.body.outerHTML.IndexOf("maintenance") != -1)
				{
					string error = "The SSA is currently down indefinitely for maintenance.  Please visit http://www.ssa.gov/bso/bsowelcome.htm for more information.";
					// Picks up a date of the form "Weekday, Month day, year" from the maintenance
					// page to tell the user when to retry.
					Match match = Regex.Match(current.body.outerHTML, @"\w*?,\s\w*?\s\d*?,\s\d{4}", RegexOptions.IgnoreCase);
					if(match.Success)
						error = string.Format("The SSA is currently down for maintenance until {0}.  Please wait until this date before submitting your electronic file.", match.Value);

					throw new Exception(error);
				}

				throwCodeException("GLU");
			}

			// first login page
			HTMLDocumentClass doc = (HTMLDocumentClass)getHTMLDocFromURL(url, false, null);

			if(doc == null || doc.title.ToLower().IndexOf("privacy") == -1) 
				throwCodeException("HTP");

			IHTMLElementCollection forms = doc.forms;
			if(forms == null || forms.length != 1)
				throwCodeException("HFC001");

			// action will be relative url, so we need the base url.
			IHTMLFormElement form = (IHTMLFormElement)forms.item(0, null);

			// post against action.
			string posting = "attest=1&MSK=&FUNCTION=login&JAVASCRIPTENABLED=False&Accept=I+Accept";

			current = getHTMLDocFromURL(formatURL(form.action), true, posting);
			checkForSystemError();
		}


		/// <summary>
		/// Post or return data given a specific url.
		/// </summary>
		/// <param name="url">action url</param>
		/// <param name="post">post data?</param>
		/// <param name="query">url query</param>
		private IHTMLDocument2 getHTMLDocFromURL(string url, bool post, string query)
		{
			return getHTMLDocFromURL(url, post, query, null);
		}


		/// <summary>
		/// Post or return data given a specific url.
		/// </summary>
		/// <param name="url">action url</param>
		/// <param name="post">post data?</param>
		/// <param name="query">url query</param>
		/// <param name="encoding">content type</param>
		private IHTMLDocument2 getHTMLDocFromURL(string url, bool post, string query, string encoding)
		{
			if(url == null || url.Trim() == String.Empty)
				throw new ArgumentException("The URL specified cannot be null or empty.");

			if(post)
			{
				if(query == null || query.Trim() == String.Empty)
					throw new ArgumentException("The data to be posted cannot be null or empty.");
			}

			// generate the base URL.
			baseURL = url.Substring(0, url.LastIndexOf("/") + 1);

			// request
			HttpWebRequest request = null;
			try
			{
				request = (HttpWebRequest)WebRequest.Create(url);
				request.Referer = referrer;
				// A new container is built for each request and filled from cc, the only place
				// cookies are kept between requests.
				request.CookieContainer = new CookieContainer();
				if(cc != null && cc.Count > 0)
					request.CookieContainer.Add(cc);

				if(post)
				{
					// The length counts the bytes the writer sends in its UTF-8 encoding.
					request.ContentLength = Encoding.UTF8.GetByteCount(query);
					request.Method = "POST";
					request.ContentType = "application/x-www-form-urlencoded";
					if(encoding != null && encoding.Trim() != String.Empty) request.ContentType = encoding;
				}
			}
			catch(UriFormatException t)
			{
				t.ToString();
				throw new UriFormatException("The web address " + url + " is not a valid URL.");
			}
			catch(Exception e)
			{
				e.ToString();
				throw new Exception("An error occurred creating a web request for " + url + ".");
			}

			// send data (if applicable)
			if(post)
			{
				StreamWriter sw = null;
				try
				{
					sw = new StreamWriter(request.GetRequestStream());
					sw.Write(query);
				}
				catch
				{
					throw new Exception("An error occurred sending data to the SSA.  Please try again in a few minutes.  If the problem persists, please contact Syvetix technical support.");
				}
				finally
				{
					if(sw != null) sw.Close();
				}
			}

			// RESPONSE
			HttpWebResponse resp = null;
			try
			{
				resp = (HttpWebResponse)request.GetResponse();
				referrer = resp.ResponseUri.ToString();
				if(resp.Cookies.Count > 0)
				{
					if(cc == null) cc = resp.Cookies;
					else
					{
						// Merges by name: a cookie from the response replaces an older one with
						// the same name; cookies only in the response are added as well.
						CookieCollection tmp = new CookieCollection();
						foreach(Cookie cookie in cc)
						{
							bool found = false;
							foreach(Cookie cookie1 in resp.Cookies)
							{
								if(cookie.Name == cookie1.Name)
								{
									tmp.Add(cookie1);
									found = true;
									break;
								}
							}

							if(!found) tmp.Add(cookie);
						}
						tmp.Add(resp.Cookies);
						
						cc = tmp;
					}
				}


				// stream it
				StreamReader sr = null;
				try
				{
					sr = new StreamReader(resp.GetResponseStream());
					string data = sr.ReadToEnd();

					// return IHTMLDocument2
					HTMLDocumentClass doc = new HTMLDocumentClass();
					IHTMLDocument2 idoc = doc;

					// The markup is parsed into a detached MSHTML document so titles, forms and
					// links can be read; it is not shown anywhere.
					idoc.write(data);
					return doc;
				}
				catch(ProtocolViolationException e)
				{
					e.ToString();
					throw new Exception("A response from the SSA was not received when processing your request.  Please try again in a few minutes.");
				}
				catch
				{
					throw new Exception("An unknown error occurred receiving a response from the SSA.  Please try again in a few minutes.");
				}
				finally
				{
					if(sr != null)
						sr.Close();
				}
			}
			catch
			{
				throw;
			}
			finally
			{
				if(resp != null)
					resp.Close();
			}
		}


		public override void Dispose()
		{
			base.Dispose ();

			// The bars are filled and the label set only when a rolling bar was still marked
			// running.
			if(!finished)
			{
				finished = true;
				if(pbCurrent != null)
					pbCurrent.Value = pbCurrent.Maximum;
				if(pbTotal != null)
					pbTotal.Value = pbTotal.Maximum;
				if(lbCurrent != null)
					lbCurrent.Text = "Completed";
			}
		}
		#endregion
	}
}
