using Microsoft.Win32;
using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Syvetix.GSUtils;
using Syvetix.InternetFilers.com.syvetix.www;
using WebAutomater;

namespace Syvetix.InternetFilers
{
	/// <summary>
	/// Files forms 1099/8027/1042S through the IRS FIRE system.
	/// </summary>
	public class FIREInternetFiler : InternetFiler
	{
		private const int maxNavTries = 4;//# of times to try navigation of a url that fails due to server issues
		public enum Type {_1099, _8027, _1042S, Unknown};
		private Type type;

		InternetExplorer ie;
		QueryPair[] queryPairs;
		string [] headers;
		string viewState;

		//Necessary Info to Connect to FIRE for upload/status
		private static string loginURL = "https://fire.irs.gov/firev1r/Logon.aspx";
		private static string logoutURL = "https://fire.irs.gov/FIREv1R/Secure/Logout.aspx";
		private static string mainURL = "https://fire.irs.gov/FIREv1R/Secure/MainMenu.aspx";
		private static string tccURL = "https://fire.irs.gov/FIREv1R/Secure/EnterTCCandEIN.aspx?Type=INTO";
		private static string contactURL = "https://fire.irs.gov/FIREv1R/Secure/VerifyYourFilingInformation.aspx?Type=INTO";
		private static string uploadTestURL = "https://fire.irs.gov/FIREv1R/Secure/UploadYourFile.aspx?Type=TEST";
		private static string uploadOrigURL = "https://fire.irs.gov/FIREv1R/Secure/UploadYourFile.aspx?Type=ORIG&AlphaCode=&ReplacementFilename=&DoneOREPL=true";
		private static string pinURL = "https://fire.irs.gov/FIREv1R/Secure/EnterYourPin.aspx?Type=ORIG&AlphaCode=&ReplacementFilename=&DoneOREPL=true";
		private static string username = "Syvetix Software";
		private static string password;
		private static string pin = "<FIRE_PIN>";
		private static string ein = "<EIN>";
		private string tcc;

		private static string contactName;
		private static string contactEmail;

		private static string tcc1099 = "<TCC_1099>";
		private static string tcc8027 = "<TCC_8027>";
		private static string tcc1042S = "<TCC_1042S>";

		private static string boundary = "-----------------------------7d33a911302b3";
//---------------------------------------------
		public override string ToString()
		{
			return "Fire Internet Filer" + type.ToString();
		}//ToString()
//---------------------------------------------	
		/// <summary>
		/// Helper function: only called from constructors
		/// </summary>
		private void OnConstruct(Type form)
		{
			if (ie == null) ie = new InternetExplorer();
			ie.Show();

			GSService gs = new GSService();
			password = gs.GetIRSPassword("<SERVICE_KEY>");
			contactName = gs.GetFIREContactName("<SERVICE_KEY>");
			contactEmail = gs.GetFIREContactEmail("<SERVICE_KEY>");

			type = form;//default form

			switch(form)
			{
				case Type._1099:
					tcc = gs.GetFireTCC("<SERVICE_KEY>","1099");
					break;
				case Type._8027:
					tcc = gs.GetFireTCC("<SERVICE_KEY>","8027");
					break;
				case Type._1042S:
					tcc = gs.GetFireTCC("<SERVICE_KEY>","1042S");
					break;
				default:
					break;
			}
		}//OnConstruct()
//---------------------------------------------		
		/// <summary>
		/// Constructs an FIREInternetFiler which will file the forms 1099/8027/1042S
		/// </summary>
		/// <param name="rdate"></param>
		/// <param name="form"></param>
		public FIREInternetFiler(DateTime rdate, Type form) : base(rdate)
		{
			OnConstruct(form);
		}//FIREInternetFiler()
//---------------------------------------------		
		/// <summary>
		/// Constructs an FIREInternetFiler with progress bar support
		/// </summary>
		/// <param name="rdate"></param>
		/// <param name="form"></param>
		/// <param name="curLabel"></param>
		/// <param name="curProgress"></param>
		/// <param name="totProgress"></param>
		public FIREInternetFiler(DateTime rdate, Label curLabel, ProgressBar curProgress, ProgressBar totProgress, Type form) : base(rdate, curLabel, curProgress, totProgress)
		{
			OnConstruct(form);

			//Max current progress bar to 100
			pbCurrent.Maximum = 100;
			pbCurrent.Value = 0;
		}//FIREInternetFiler()
//---------------------------------------------		
		/// <summary>
		/// Constructs an FIREInternetFiler with progress bar support
		/// </summary>
		/// <param name="rdate"></param>
		/// <param name="form"></param>
		/// <param name="curLabel"></param>
		/// <param name="curProgress"></param>
		/// <param name="totProgress"></param>
		/// <param name="ie"></param>
		public FIREInternetFiler(DateTime rdate, Label curLabel, ProgressBar curProgress, ProgressBar totProgress, Type form, InternetExplorer ie) : base(rdate, curLabel, curProgress, totProgress)
		{
			this.ie = ie;
			OnConstruct(form);

			//Max current progress bar to 100
			pbCurrent.Maximum = 100;
			pbCurrent.Value = 0;
		}//FIREInternetFiler()
//---------------------------------------------		
		/// <summary>
		/// Attempts to upload an input xml file to FIRE.
		/// </summary>
		/// <param name="filename">File to upload</param>
		/// <param name="test">true if file is to upload to the test server</param>
		public override void UploadFile(string filename, bool test)
		{							
			if (!File.Exists(filename))
			{
				//bad input
				throw new FileNotFoundException(string.Format("Unable to upload the file: {0}.  The file does not exist.", filename));
			}

			this.filename = filename;

			if (!loggedin)
			{
				//if we haven't already logged in.

				try
				{
					login();
				}
				catch (Exception caught)
				{
					caught.ToString();
					//internet or IRS is down, cannot upload this time
					throw;
				}
			}
	
			//NAVIGATE TO MAIN PAGE			

			if (feedback)
			{
				lbCurrent.Text = "Uploading file";
				timer.Start();
				pbTotal.Value += 1;
			}

			bool error;
			int tries;
			error = false;
			tries = 0;
			while(!error && tries < maxNavTries)
			{
				try
				{
					ie.Navigate(mainURL, "Main Menu");
					error = true;//if the navigation didn't cause any exceptions, then we succeeded and we break
				}
				catch(UnexpectedPageException caught)
				{
					//we need to retry.  if we have retried the maximum number of times, throw the exception up the stack						
					tries++;
					if(tries == maxNavTries)
						throw caught;
				}				
			}
			Logger.WriteToLog("Navigated to Main Menu URL: " + ie.URL + " , after " + tries + " attempts.");

			//NAVIGATE TO TCC PAGE

			viewState = ie.GetViewState(tccURL, "TCC", true);

			queryPairs = new QueryPair[4];

			queryPairs[0] = new QueryPair( "__VIEWSTATE", viewState );
			queryPairs[1] = new QueryPair( "txtTCC", tcc );
			queryPairs[2] = new QueryPair( "txtEIN", ein );
			queryPairs[3] = new QueryPair( "btnSubmit", "Submit" );

			error = false;
			tries = 0;
			while(!error && tries < maxNavTries)
			{
				try
				{
					ie.PostFormData(tccURL, queryPairs, "Filing Information");
					error = true;//if the navigation didn't cause any exceptions, then we succeeded and we break
				}
				catch(UnexpectedPageException caught)
				{
					//we need to retry.  if we have retried the maximum number of times, throw the exception up the stack						
					tries++;
					if(tries == maxNavTries)
						throw caught;
				}				
			}
			Logger.WriteToLog("Navigated to Filing Information URL: " + ie.URL + " , after " + tries + " attempts.");
			
			//NAVIGATE TO CONTACT INFO PAGE
			
			viewState = ie.GetViewState(true);
			
			queryPairs = new QueryPair[13];

			queryPairs[0] = new QueryPair( "__VIEWSTATE", viewState );
			queryPairs[1] = new QueryPair( "txtcompany", "Syvetix Software" );
			queryPairs[2] = new QueryPair( "txtaddress", "100 Example Parkway Ste 1" );
			queryPairs[3] = new QueryPair( "txtcity","Springfield" );
			queryPairs[4] = new QueryPair( "txtstate", "FL" );
			queryPairs[5] = new QueryPair( "txtzip", "00000" );
			queryPairs[6] = new QueryPair( "txtPhone","555");
			queryPairs[7] = new QueryPair( "txtPhone2", "555");
			queryPairs[8] = new QueryPair( "txtPhone3", "0100");
			queryPairs[9] = new QueryPair( "txtextension", "000" );
			queryPairs[10] = new QueryPair( "txtEmail", contactEmail );
			queryPairs[11] = new QueryPair( "txtcontact",contactName);			
			queryPairs[12] = new QueryPair( "btnAccept", "Accept" );

			headers = new string[1] {"Content-Type: application/x-www-form-urlencoded"};

			error = false;
			tries = 0;
			while(!error && tries < maxNavTries)
			{
				try
				{
					ie.PostFormData(contactURL, queryPairs, "Extension Type");
					error = true;//if the navigation didn't cause any exceptions, then we succeeded and we break
				}
				catch(UnexpectedPageException caught)
				{
					//we need to retry.  if we have retried the maximum number of times, throw the exception up the stack						
					tries++;
					if(tries == maxNavTries)
						throw caught;
				}				
			}
			Logger.WriteToLog("Navigated to Contact Info URL: " + ie.URL + " , after " + tries + " attempts.");		
			//NAVIGATE TO UPLOAD PAGE

			if (test)
			{
				error = false;
				tries = 0;
				while(!error && tries < maxNavTries)
				{
					try
					{
						viewState = ie.GetViewState(uploadTestURL, "upload", false);
						error = true;//if the navigation didn't cause any exceptions, then we succeeded and we break
					}
					catch(UnexpectedPageException caught)
					{
						//we need to retry.  if we have retried the maximum number of times, throw the exception up the stack						
						tries++;
						if(tries == maxNavTries)
							throw caught;
					}				
				}
				Logger.WriteToLog("Navigated to Test Upload URL: " + ie.URL + " , after " + tries + " attempts.");						
			}
			else
			{
				viewState = ie.GetViewState(uploadOrigURL, "pin", true);
			
				queryPairs = new QueryPair[3];

				queryPairs[0] = new QueryPair( "__VIEWSTATE", viewState );
				queryPairs[1] = new QueryPair( "txtPIN", pin );
				queryPairs[2] = new QueryPair( "Submit", "Submit" );

				error = false;
				tries = 0;
				while(!error && tries < maxNavTries)
				{
					try
					{
						ie.PostFormData(pinURL, queryPairs, "upload");
						error = true;//if the navigation didn't cause any exceptions, then we succeeded and we break
					}
					catch(UnexpectedPageException caught)
					{
						//we need to retry.  if we have retried the maximum number of times, throw the exception up the stack						
						tries++;
						if(tries == maxNavTries)
							throw caught;
					}				
				}
				Logger.WriteToLog("Navigated to Live Upload PIN URL: " + ie.URL + " , after " + tries + " attempts.");						
				viewState = ie.GetViewState(false);
			}



			//SUBMIT UPLOAD
			string uniqueID = getUniqueID();

			string url = (test) ? String.Format("https://fire.irs.gov/FIREv1R/Secure/UploadYourFile.aspx?Type=TEST&ReplacementFilename=&UploadID={0}", uniqueID) 
								: String.Format("https://fire.irs.gov/FIREv1R/Secure/UploadYourFile.aspx?Type=ORIG&ReplacementFilename=&UploadID={0}", uniqueID);
	
			string MIME = getMIME(test);

            //Retry logic for upload.
            try
            {
                error = false;
                tries = 0;
                while (!error && tries < maxNavTries)
                {
                    try
                    {
                        ie.PostFormData(url, MIME, string.Format("Content-Type: multipart/form-data; boundary={0}\r\n", boundary.Substring(2)), "complete");
                        error = true;//if the navigation didn't cause any exceptions, then we succeeded and we break
                    }
                    catch (UnexpectedPageException caught)
                    {
                        //we need to retry.  if we have retried the maximum number of times, throw the exception up the stack						
                        tries++;
                        if (tries == maxNavTries)
                            throw caught;
                    }
                }
                Logger.WriteToLog("Navigated to Upload URL: " + ie.URL + " , after " + tries + " attempts.");
            }
            catch (UnexpectedPageException)
            {
                Match m = ie.GetMatch("Error\\sCode:\\sFAE", RegexOptions.IgnoreCase);
                if (m.Success)
                {
                    throw new Exception("An error occurred submitting your electronic return to the IRS.  Syvetix encountered IRS Error Code FAE which affects a small minority of clients submitting their returns electronically via the Internet.  The IRS is aware of this issue and is working to resolve it, however, the current fix is to try submitting at a later time or using a different computer.");
                }
                throw;
            }
            catch
            {
                throw;
            }
			efileid = getEFileID(test);

			if (feedback)
			{
				lbCurrent.Text = "Upload Successful";
				timer.Stop();
				pbTotal.Value += 1;
			}

			//LOG OUT
			if (loggedin)
			{				 
				logout();
			}//if loggedin then logout

			if (feedback)
				pbTotal.Value += 1;
		
		}//UploadFile()
//---------------------------------------------		
		public override DateTime FilingDeadline
		{
			get
			{
				DateTime reportingDate = this.ReportingDate;

				return (new DateTime(reportingDate.Year + 1, 3 , 31)).Date;
			}
		}//FilingDeadline
//---------------------------------------------		
		public override string GetStatus(string efileid, DateTime reportingDate, out string error)
		{		
			error = null;

			if (efileid == null || efileid.Trim().Length == 0)
				return null;

			if (!loggedin)
			{
				//if we haven't already logged in.

				try
				{
					login();
				}
				catch (Exception caught)
				{
					caught.ToString();
					//internet or IRS is down, cannot upload this time
					throw;
				}
			}

			ie.Navigate(String.Format("https://fire.irs.gov/firev1r/Secure/FileStatus2.aspx?file={0}&Year=0", efileid.Trim().ToUpper()), "status");

			Match matchError;
			Match matchGood;
			Match matchTooSoon;
			
			matchError = ie.GetMatch("System Error", RegexOptions.IgnoreCase);
			if (matchError.Success)
			{
				return null;
			}

			matchGood = ie.GetMatch(@"(?<!NOT\s+)\bACCEPTABLE", RegexOptions.IgnoreCase);
			if (matchGood.Success)
			{
				return "GOOD";
			}
			
			matchTooSoon = ie.GetMatch("AFTER FILE", RegexOptions.IgnoreCase);
			if (matchTooSoon.Success)
			{
				return "Not yet processed";
			}

			return "BAD";
		}//GetStatus()

//---------------------------------------------		
//---------------------------------------------		
		//Private helper functions

		/// <summary>
		///  Logs in to the FIRE system.
		/// </summary>
		private void login()
		{
			Logger.WriteToLog("Starting Login to FIRE system");
		
			GSService gs = new GSService();
			string pw = gs.GetIRSPassword("<SERVICE_KEY>");

			if (feedback)
			{
				lbCurrent.Text = "Logging in";
				timer.Start();
			}

			//First we need to navigate to the login page to get the viewstate.
			bool error;
			int tries;

			try
			{
				error = false;
				tries = 0;
				while(!error && tries < maxNavTries)
				{
					tries++;
					try
					{
						viewState = ie.GetViewState(loginURL, "IRS FIRE Login", true);
						error = true;//if the navigation didn't cause any exceptions, then we succeeded and we break
					}
					catch(UnexpectedPageException caught)
					{
						//we need to retry.  if we have retried the maximum number of times, throw the exception up the stack					
						if(tries == maxNavTries)
							throw caught;
					}				
				}
			}
			catch (UnexpectedPageException caught)
			{
				caught.ToString();
				if (ie.Title != null)
				{
					if (ie.Title.ToUpper().IndexOf("UNAVAILABLE") != -1)
					{
						throw new Exception("The IRS is currently down indefinitely for maintenance.  Please visit http://fire.irs.gov for more information.");
					}
				}
				throw;
			}
			catch
			{
				throw;
			}
			Logger.WriteToLog("Navigated to Login Page URL: " + ie.URL + " , after " + tries + " attempts.");

			//Now post form with username/password
			queryPairs = new QueryPair[4];
			queryPairs[0] = new QueryPair("__VIEWSTATE", viewState);
			queryPairs[1] = new QueryPair("txtuserid", username);
			queryPairs[2] = new QueryPair("txtpassword", pw);
			queryPairs[3] = new QueryPair("btnlogin", "Login");


			error = false;
			tries = 0;
			while(!error && tries < maxNavTries)
			{
				tries++;
				try
				{
					ie.PostFormData(loginURL, queryPairs, "Important Bulletins");
					error = true;//if the navigation didn't cause any exceptions, then we succeeded and we break
				}
				catch(UnexpectedPageException caught)
				{
					//we need to retry.  if we have retried the maximum number of times, throw the exception up the stack						
					if(tries == maxNavTries)
						throw caught;
				}				
			}
			Logger.WriteToLog("Navigated to Bulletin Page URL: " + ie.URL + " , after " + tries + " attempts.");

			//Just to make sure.
			loggedin = true;

			if (feedback)
			{
				lbCurrent.Text = "Login Successful";
				timer.Stop();
			}
		}//login()
//---------------------------------------------		
		/// <summary>
		/// Logs out of FIRE if logged in.
		/// </summary>
		private void logout()
		{
			if (loggedin)
			{			
				if (feedback)
				{
					lbCurrent.Text = "Logging out";
					timer.Start();
				}

				bool error;
				int tries;
				error = false;
				tries = 0;
				while(!error && tries < maxNavTries)
				{
					tries++;
					try
					{
						ie.Navigate(logoutURL);
						error = true;//if the navigation didn't cause any exceptions, then we succeeded and we break
					}
					catch(UnexpectedPageException caught)
					{
						//we need to retry.  if we have retried the maximum number of times, throw the exception up the stack						
						if(tries == maxNavTries)
							throw caught;
					}				
				}
				Logger.WriteToLog("Navigated to Logout URL: " + ie.URL + " , after " + tries + " attempts.");
				loggedin = false;

				if (feedback)
				{
					lbCurrent.Text = "Logout Successful";
					timer.Stop();
				}
			}//if loggedin
		}//logout()
//---------------------------------------------		
		private string getMIME(bool test)
		{
			StringBuilder mime = new StringBuilder();
			
			mime.Append(formatMIMEPair("__VIEWSTATE", viewState));
			mime.Append(formatMIMEPair("Type2", (test) ? "TEST" : "ORIG"));

			// ISO-8859-1 reads each byte as one character, so a zip file's bytes reach the post as they are.
			using (StreamReader reader = new StreamReader(filename, Encoding.GetEncoding("iso-8859-1")))
			{
				string fileContents = reader.ReadToEnd();

				mime.AppendFormat("{0}\r\nContent-Disposition: form-data; name={1}; filename={2}\r\nContent-Type: {3}\r\n\r\n{4}\r\n",
									boundary, "\"filefield1\"", String.Format("\"{0}\"", filename), (filename.ToLower().EndsWith(".zip")) ? "application/x-zip-compressed" : "text/plain", 
									fileContents);
			}//using StreamReader

			mime.Append(formatMIMEPair("btnUpload", "Upload"));

			mime.Append(boundary);
			mime.Append("--\r\n");//appending a single dash sometimes generates a server error even if the submission goes through

			return mime.ToString();
		}//getMIME()
//---------------------------------------------		
		private string getEFileID(bool test)
		{			
			string beginingPattern = (test) ? "TEST" : "ORIG";
			
			Match m = ie.GetMatch(@"(?<filename>" + beginingPattern + @"\." + tcc + @"\.\d{4})", RegexOptions.IgnoreCase);

			if (!m.Success)
			{
				throw new NoIDException("An EFileID associated with the current submission could not be found.");
			}

			return m.Groups["filename"].Value;
		}//getEFileID()
//---------------------------------------------		
		private string getUniqueID()
		{						
			Match m = ie.GetMatch(@"theUniqueID\s=\s(?<id>\d*?);", RegexOptions.None);

			if (!m.Success)
			{
				throw new NoIDException("The Unique ID associated with the current submission could not be found.");
			}

			return m.Groups["id"].Value;
			
		}//getUniqueID()
//---------------------------------------------		
		private string formatMIMEPair(string variable, string sval)
		{
			return string.Format("{0}\r\nContent-Disposition: form-data; name={1}\r\n\r\n{2}\r\n", boundary, String.Format("\"{0}\"", variable), sval);
		}//formatMIMEPair()
//---------------------------------------------		
		public InternetExplorer IE
		{
			get
			{
				return ie;
			}
		}//IE
//---------------------------------------------
	}
}
