using System; 
using System.Windows.Forms;

using Syvetix.InternetFilers.com.syvetix.www;

namespace Syvetix.InternetFilers
{
	public abstract class InternetFiler : IDisposable
	{
		/// <summary>
		/// Stays MaxValue only until a constructor runs; both constructors assign it.
		/// </summary>
		private DateTime reportingDate = DateTime.MaxValue;
		protected static string webKey = "YOUR_WEB_SERVICE_KEY";
		private GSService webService;

		protected bool loggedin;
		protected string filename, efileid;

		protected Label lbCurrent;
		protected ProgressBar pbCurrent, pbTotal;
		protected bool feedback;
		protected Timer timer;

		#region Constructors
		public InternetFiler(DateTime rdate)
		{
			reportingDate = rdate;
		}


		public InternetFiler(DateTime rdate, Label lbCurrent, ProgressBar pbCurrent, ProgressBar pbTotal)
			: this(rdate)
		{
			// Null controls are replaced with detached ones, so derived classes can update
			// lbCurrent, pbCurrent and pbTotal without null checks whenever this constructor was
			// used.
			this.lbCurrent = (lbCurrent == null) ? new Label() : lbCurrent;
			this.pbCurrent = (pbCurrent == null) ? new ProgressBar() : pbCurrent;
			this.pbTotal = (pbTotal == null) ? new ProgressBar() : pbTotal;

			timer = new Timer();
			// Ticks every 250 ms; timer_Tick advances pbCurrent by one per tick.
			timer.Interval = 250;
			timer.Tick += new EventHandler(timer_Tick);

			feedback = true;
		}
		#endregion
		// ****************** PROPERTIES ************************
		#region Properties
		public abstract DateTime FilingDeadline
		{
			get;
		}

		/// <summary>
		/// Returns the EFile ID associated with the last submission.
		/// </summary>
		/// <remarks>
		/// For FTB/CA Tax Board, the Confirmation Number.
		/// For IRS, the Submission ID.
		/// For New York Tax Board, the File Reference ID.
		/// For State Employment Security, the WFID.
		/// </remarks>
		public string EFileID
		{
			get { return efileid; }
		}

		public DateTime ReportingDate {
			get { return reportingDate; }
		}
		#endregion
		// ****************** METHODS ************************
		#region Public Methods
		/// <summary>
		/// Logs the E-file submission information with a Syvetix web service.
		/// </summary>
		public void LogSubmission(EFileInfo einfo)
		{
			LogSubmission(einfo, null);
		}


		/// <summary>
		/// Logs the E-file submission information with a Syvetix web service.
		/// </summary>
		public void LogSubmission(EFileInfo einfo, string CompanyName)
		{
			initWebService();

			try
			{
				// ReturnFile and GSFFile are replaced in place with their compressed bytes, so the
				// caller's EFileInfo no longer holds the raw files after this call, and calling
				// twice with the same object would compress them again.
				einfo.ReturnFile = GSUtils.Crypto.CompressToBytes(einfo.ReturnFile);
				einfo.GSFFile = GSUtils.Crypto.CompressToBytes(einfo.GSFFile);
				webService.StoreEFileSubmissionEncrypted2(webKey, einfo, CompanyName);
			}
			catch(Exception e)
			{
				// Any failure, including one from compression, is rewrapped with a support
				// message; the original exception stays in InnerException.
				throw new Exception("An error occurred logging your E-File submission with Syvetix.  Please contact technical support immediately so that Syvetix can manually log your submission and ensure it has been submitted without errors.", e);
			}
		}


		/// <summary>
		/// Retrieves the last submission date for the given company and file type and subtype.
		/// </summary>
		public DateTime LastSubmitted(EFileInfo einfo)
		{
			initWebService();

			try
			{
				DateTime date = webService.GetLastEFileSubmission(webKey, einfo);

				// A returned date in year 9999 other than MaxValue itself is folded to MaxValue,
				// so callers can test for "never submitted" with one equality check against
				// MaxValue.
				if(date != DateTime.MaxValue && date.Year == DateTime.MaxValue.Year)
					date = DateTime.MaxValue;

				return date;
			}
			catch(Exception e)
			{
				throw new Exception(String.Format("An error occurred retrieving the last {0}{1} submission date for {2}.", einfo.TaxType, (einfo.SubType == null || einfo.SubType.Trim() == String.Empty) ? String.Empty : " (" + einfo.SubType + ")", einfo.CompanyName), e);
			}
		}


		/// <summary>
		/// Determines if a submission is late.
		/// </summary>
		/// <returns>The amount of late days if it is, -1 if it's on-time.</returns>
		public int DaysLate()
		{
			int daysLate = -1;

			// Both sides are whole dates, so filing on the deadline day itself is on time; one day
			// after it returns 1, not 0.
			if(DateTime.Now.Date > FilingDeadline)
				daysLate = (DateTime.Now.Date - FilingDeadline).Days;

			return daysLate;
		}


		/// <summary>
		/// Uploads the given filename to the internet filer.
		/// </summary>
		/// <remarks>
		/// If the upload is not a test, the EFileID property should
		/// be set upon completion.
		/// </remarks>
		/// <param name="filename"></param>
		/// <param name="test"></param>
		public abstract void UploadFile(string filename, bool test);


		/// <summary>
		/// Retrieves the status of a previous transmission
		/// </summary>
		/// <returns>A string representing the status of the submission</returns>
		/// <param name="error">Out error message</param>
		public abstract string GetStatus(string efileid, DateTime reportingDate, out string error);
		#endregion
		// ****************** PRIVATE METHODS ************************
		#region Private Methods
		/// <summary>
		/// Inits the GS Webservice. 
		/// </summary>
		private void initWebService()
		{
			// Created lazily and reused for every later call on this instance.
			if(webService == null)
				webService = new GSService();
		}


		/// <summary>
		/// Makes rolling bar smooth.
		/// </summary>
		private void timer_Tick(object sender, EventArgs e)
		{
			int t = pbCurrent.Value + 1;
			// Wraps to 0 past Maximum so the bar keeps cycling while the length of the work is
			// unknown.
			pbCurrent.Value = (t > pbCurrent.Maximum) ? 0 : t;

			Application.DoEvents();
		}
		#endregion


		public virtual void Dispose()
		{
			// The bars and label are only forced to completion when the timer was still running.
			if(timer != null && timer.Enabled)
			{
				timer.Stop();
				pbCurrent.Value = pbCurrent.Maximum;
				pbTotal.Value = pbTotal.Maximum;

				lbCurrent.Text = "Completed";
			}
		}
	}
}
