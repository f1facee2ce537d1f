/*
 * Hosts a wizard control in a form and exposes it to a host program through a filing-wizard
 * plug-in interface. The host calls Init, which only sets a flag, and SetRegistration, which
 * stores the registration info. GetWizardState or ShowWizard then builds the wizard on first use
 * through InitMe, which loads the saved state, copies company data into it and gives it to a
 * factory. After that, InitNewReturn or InitOldReturnWithNewInfo fills the state, ShowWizard shows
 * the form modally, and GetFinalXML opens the file whose name the state holds.
 */
using System;
using System.IO;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Syvetix.SyvetixCenter;
using Syvetix.SyvetixCenter.JALRARA;
using Syvetix.WizardControl;
using Syvetix.WizardControl.WizardFactories;
using Syvetix.Registration;
using Syvetix.GSUtils;
using Syvetix.StandAloneFiler;


namespace Syvetix.SyvetixCenter.JALRARA
{
	/// <summary>
	/// Filing wizard form that the host loads as a plug-in. The host must call Init and
	/// SetRegistration before ShowWizard.
	/// </summary>
	public class JALRARAWizard : System.Windows.Forms.Form, IFilingWizard6
	{
		private IContainer components;
        private WizardControl.WizardControl wControl;
        /// <summary>
        /// Stays null until InitMe runs; GetWizardState and ShowWizard use a null value as the sign
        /// to build it, and WizardFactory returns null before then.
        /// </summary>
        private TKOEFileWizardFactory wf;
        private TKOEFileWizardState ws;
        /// <summary>
        /// Read by InitMe, InitNewReturn and InitOldReturnWithNewInfo, so each of them throws if
        /// SetRegistration has not stored a value.
        /// </summary>
        private RegistrationInfo ri;
        /// <summary>
        /// Only Init sets this, and ShowWizard refuses to show the form while it is false.
        /// </summary>
        private bool init = false;

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
					components.Dispose();
			}
			base.Dispose( disposing );
		}

		private void InitializeComponent() {
            this.wControl = new Syvetix.WizardControl.WizardControl();
            this.SuspendLayout();
            // 
            // wControl
            // 
            this.wControl.AllowQuit = true;
            this.wControl.DefaultButtonBackColor = System.Drawing.SystemColors.Control;
            this.wControl.DefaultButtonTextColor = System.Drawing.Color.Black;
            this.wControl.DefaultContentColor = System.Drawing.Color.White;
            this.wControl.DefaultDescriptionFont = new System.Drawing.Font("Microsoft Sans Serif", 8F);
            this.wControl.DefaultDescriptionFontColor = System.Drawing.Color.Black;
            this.wControl.DefaultDisplayButtons = new Syvetix.WizardControl.WizardButton[] {
        Syvetix.WizardControl.WizardButton.Finish,
        Syvetix.WizardControl.WizardButton.Back,
        Syvetix.WizardControl.WizardButton.Next};
            this.wControl.DefaultHeadingColor = System.Drawing.Color.White;
            this.wControl.DefaultNavigationColor = System.Drawing.SystemColors.Control;
            this.wControl.DefaultNavigationFadeColor = System.Drawing.Color.Empty;
            this.wControl.DefaultPageLayout = Syvetix.WizardControl.WizardPageLayout.Interior;
            this.wControl.DefaultPercentSplit = 0.77;
            this.wControl.DefaultSecondaryColor = System.Drawing.Color.Empty;
            this.wControl.DefaultSecondaryImage = null;
            this.wControl.DefaultSplitBottomColor = System.Drawing.SystemColors.Control;
            this.wControl.DefaultSplitBottomVisible = false;
            this.wControl.DefaultSplitFadeColor = System.Drawing.Color.Empty;
            this.wControl.DefaultSplitTopColor = System.Drawing.SystemColors.Control;
            this.wControl.DefaultThumbnail = null;
            this.wControl.DefaultThumbnailOrientation = Syvetix.WizardControl.Orientation.BottomRight;
            this.wControl.DefaultTitleFont = new System.Drawing.Font("Tahoma", 10F, System.Drawing.FontStyle.Bold);
            this.wControl.DefaultTitleFontColor = System.Drawing.Color.Black;
            this.wControl.DefaultTitleImage = null;
            this.wControl.DefaultTopImage = null;
            this.wControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.wControl.FlatButtons = false;
            this.wControl.HelpAvailable = false;
            this.wControl.HelpPath = null;
            this.wControl.IndentSections = true;
            this.wControl.Location = new System.Drawing.Point(0, 0);
            this.wControl.Name = "wControl";
            this.wControl.Size = new System.Drawing.Size(566, 393);
            this.wControl.TabIndex = 0;
            this.wControl.TopBarVisible = true;
            this.wControl.UseOldHelp = false;
            this.wControl.WizDescription = "label1";
            this.wControl.WizTitle = "label1";
            this.wControl.OnWizardQuit += new Syvetix.WizardControl.WizardFinishDelegate(this.wControl_OnWizardQuit);
            // 
            // JALRARAWizard
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(566, 393);
            this.Controls.Add(this.wControl);
            this.Name = "JALRARAWizard";
            this.Text = "JALRARAWizard";
            this.ResumeLayout(false);

		}

		public JALRARAWizard()
		{
            InitializeComponent();
            this.wControl.LookLikeLongHornAbout();
        }

        /// <summary>
        /// Requires SetRegistration to have run first, because ri is dereferenced here. Persist is
        /// set so the loaded wizard state is saved again.
        /// </summary>
        private void InitMe()
        {
            // The cast throws if LoadState returns an object of another type.
            ws = ((TKOEFileWizardState)Syvetix.WizardControl.WizardState.LoadState(typeof(TKOEFileWizardState)));
            ws.Persist = true;
            ws.companyName = ri.CompanyName;
            ws.reg = ri;
            StandAloneFiler.StandAloneFiler s = new StandAloneFiler.StandAloneFiler();
            // The factory gets the same state object that was just filled, together with a new
            // filer.
            wf = new TKOEFileWizardFactory(s, ws);
            // The control can be initialised only after the factory exists, so these steps must
            // stay in this order.
            wControl.Init(wf);

        }

        /// <summary>
        /// Writes into ws, so the state must already exist. GetWizardState creates it on first
        /// call.
        /// </summary>
        public void InitNewReturn(int atlasID, string submissionType, string jurisdiction, string type, string returnName,
            string agencyName, DateTime dueDate, DateTime reportingBeginDate, DateTime reportingEndDate, object[] infos)
        {
            ws.AtlasID = atlasID;
            ws.NewWizard = true;
            ws.SubmissionType = submissionType;
            ws.Jurisdiction = jurisdiction;
            ws.Type = type;
            ws.ReturnName = returnName;
            ws.AgencyName = agencyName;
            ws.DueDate = dueDate;
            ws.ReportingPeriodBeginDate = reportingBeginDate;
            ws.ReportingPeriodEndDate = reportingEndDate;
            // Registration is copied again here, so a SetRegistration call made after InitMe still
            // takes effect.
            ws.CompanyName = ri.CompanyName;
            ws.reg = ri;
            ws.OtherSubmissionInfo = infos;

        }

        public void InitOldReturnWithNewInfo(string submissionType, string jurisdiction, string type, DateTime reportingBeginDate, DateTime reportingEndDate)
        {
            // This path does not set AtlasID, ReturnName, AgencyName, DueDate or
            // OtherSubmissionInfo, so the values from the loaded state are kept.
            ws.NewWizard = false;
            ws.InitFilingPage = true;
            ws.SubmissionType = submissionType;
            ws.Jurisdiction = jurisdiction;
            ws.Type = type;
            ws.ReportingPeriodBeginDate = reportingBeginDate;
            ws.ReportingPeriodEndDate = reportingEndDate;
            ws.CompanyName = ri.CompanyName;
            ws.reg = ri;
        }

        public Object PayrollViewer
        {
            get
            {
                // A viewer is never offered, which matches SupportsPayrollViewer returning false.
                return null;
            }
        }

        /// <summary>
        /// Clears every report selection, filing-period flag and NewWizard. Dates, jurisdiction and
        /// return details are kept.
        /// </summary>
        public void ResetWizard()
        {
            ws.Report1099 = false;
            ws.Report401k = false;
            ws.Report940 = false;
            ws.Report941 = false;
            ws.ReportFedW2 = false;
            ws.ReportLocalW2 = false;
            ws.ReportNewHire = false;
            ws.ReportQuarterlyLocalW2 = false;
            ws.ReportSSNV = false;
            ws.ReportStateW2 = false;
            ws.ReportSuta = false;
            ws.AnnualFiling = false;
            ws.QuarterlyFiling = false;
            ws.DateRangeFiling = false;
            ws.NewWizard = false;
        }

        public bool SupportsPayrollViewer
        {
            get { return false; }
        }

        public Object WizardFactory 
		{
			get
			{
				return wf;
			}
		}
        public bool IsAbleToCombineCompanies
        {
            get { return false; }
        }

        /// <summary>
        /// Returns the reader's underlying stream still open, and the caller must dispose it.
        /// Returns null if the file cannot be opened; the error is logged.
        /// </summary>
        public Stream GetFinalXML()
        {
            // The name is read when this is called. A null or missing name makes the StreamReader
            // constructor throw, which the catch handles.
            String fname = ws.XMLfilename;
            try
            {
                StreamReader s = new StreamReader(fname);
                return s.BaseStream;                
            }
            catch(Exception ee)
            {
                Logger.WriteToLog(ee, "Error reading out.xml file. (" + fname + ").");

            }
            return null;
            

        }

        public Object GetNextPageOfPortion(int year, String portion, string currentpage)
        {
            TKOEFileWizardState r = (TKOEFileWizardState)this.wf.GetState();
            // Passes the call to the factory, so it throws if neither GetWizardState nor
            // ShowWizard has built the factory yet.
            return this.wf.GetNextPageOfPortion(year, portion, currentpage);
        }


        /// <summary>
        /// Builds the state on first call, so the host can fill it in before showing the wizard.
        /// </summary>
        public Object GetWizardState()
        {
            if (this.wf == null) this.InitMe();
            return this.wf.GetState();
        }

		/// <summary>
		/// Modal. Errors are logged, then rethrown wrapped so the host sees the failure.
		/// </summary>
		public void ShowWizard() 
		{
            // The init flag is checked before InitMe, so a call without Init fails without
            // building any state.
            if (init)
            {
                try
                {
                    // When GetWizardState ran earlier, the state the host filled in is kept and
                    // not loaded again.
                    if (wf == null) InitMe();
                    // Blocks until the form closes.
                    this.ShowDialog();
                }
                catch (Exception ee)
                {
                    Logger.WriteToLog(ee, "There was an error trying to show the EFileWizard.");
                    // Failures from InitMe are also caught here, so the host gets the same wrapped
                    // exception for setup errors and display errors.
                    throw new Exception("There was an error trying to show the EfileWizard", ee);
                }
            }
            else
            {
                throw new Exception("You have attempted to Show the JALRARA Filing Wizard without proper initialization. (Init must be called with proper arguments)");
            }
		}
        public String DisplayName
        {
            get
            {
                return "JALRARA Filing Wizard";
            }
        }

        public String ID
        {
            get
            {
                // SupportsPackage compares against the same value.
                return "JALRARA";
            }
        }

        /// <summary>
        /// The arguments are ignored; this only marks the wizard as ready to show.
        /// </summary>
        public void Init(String[] args)
        {
            // Because args is never read, a null array is accepted.
            init = true;
            return;
        }

        public void SetRegistration(Object ri)
        {
                // The cast throws for any object that is not a RegistrationInfo. A null value is
                // stored, and it fails only later, when CompanyName is read.
                this.ri = (RegistrationInfo)ri;
        }

        public bool SupportsPackage(string ID)
        {
            // Case-insensitive match. A null ID throws.
            return ID.ToUpper() == "JALRARA";
        }

        public string UpdateKey
        {
            get
            {
                return "\\SyvetixCenter\\JALRARA";
            }
        }

        /// <summary>
        /// Closing the form ends the modal ShowDialog call in ShowWizard.
        /// </summary>
        private void wControl_OnWizardQuit(object sender, Syvetix.WizardControl.WizardButton lastbutton)
        {
            this.Close();
        }
    }
}
