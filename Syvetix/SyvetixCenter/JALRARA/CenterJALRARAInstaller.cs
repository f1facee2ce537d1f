/*
 * Hosts a two-page setup wizard, license agreement then registration, and reports whether it ended
 * successfully. The constructor loads a CenterJALRARAInstallerState, seeds its failed flag with
 * true, and hands it to the factory that builds the EULA and RegKey pages. Only RegKey clears the
 * flag. On quit, the form copies the flag into Failed and closes, and the caller reads Failed
 * afterwards.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;
using Microsoft.Win32;
using Syvetix.WizardControl;
using Syvetix.WizardControl.WizardFactories;
using System.Configuration.Install;

namespace Syvetix.SyvetixCenter.JALRARA
{
	/// <summary>
	/// Summary description for CenterJALRARAInstaller.
	/// </summary>
	public class CenterJALRARAInstaller : System.Windows.Forms.Form
	{
		private Syvetix.WizardControl.WizardControl wControl;

		private System.ComponentModel.IContainer components;
		/// <summary>
		/// RegKey casts its State to this type and clears failed there, while the quit handler
		/// reads ws.failed, so both must be the same object for success to show.
		/// </summary>
		private CenterJALRARAInstallerState ws;

		public bool Failed
		{
			get { return failed; }
		}
		private bool failed=true;

		public CenterJALRARAInstaller()
		{
			InitializeComponent();
		
			ws = (CenterJALRARAInstallerState)Syvetix.WizardControl.WizardState.LoadState(typeof(CenterJALRARAInstallerState));
			// Starting at true means any quit before RegKey finishes, such as Cancel on the
			// license page, counts as failure.
			ws.failed=failed;

			Syvetix.WizardControl.WizardFactories.DefaultWizardFactory factory = new DefaultWizardFactory(ws);
			factory.AddRange(new Syvetix.WizardControl.WizardPage[] {
														new EULA(),
														new RegKey() 
																	});

			wControl.Init(factory);
			factory.GetFirst();

		}


		/// <summary>
		/// lastbutton is not examined, so the outcome depends only on the state flag.
		/// </summary>
		private void wControl_OnWizardQuit(object sender, Syvetix.WizardControl.WizardButton lastbutton)
		{
			failed=ws.failed;
			Close();
		}


		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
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
			this.wControl.DefaultDisplayButtons = new WizardButton[] {WizardButton.Back, WizardButton.Next, WizardButton.Cancel};
			this.wControl.DefaultHeadingColor = System.Drawing.Color.White;
			this.wControl.DefaultNavigationColor = System.Drawing.SystemColors.Control;
			this.wControl.DefaultNavigationFadeColor = System.Drawing.Color.Empty;
			this.wControl.DefaultPageLayout = Syvetix.WizardControl.WizardPageLayout.Standard;
			this.wControl.DefaultPercentSplit = 0.77;
			this.wControl.DefaultSecondaryColor = System.Drawing.Color.Empty;
			this.wControl.DefaultSecondaryImage = null;
			this.wControl.DefaultSplitBottomColor = System.Drawing.SystemColors.Control;
			this.wControl.DefaultSplitBottomVisible = false;
			this.wControl.DefaultSplitFadeColor = System.Drawing.Color.Empty;
			this.wControl.DefaultSplitTopColor = System.Drawing.SystemColors.Control;
			this.wControl.DefaultThumbnail = null;
			this.wControl.DefaultThumbnailOrientation = Syvetix.WizardControl.Orientation.Left;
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
			this.wControl.Size = new System.Drawing.Size(551, 382);
			this.wControl.TabIndex = 0;
			this.wControl.TopBarVisible = true;
			this.wControl.UseOldHelp = false;
			this.wControl.WizDescription = "label1";
			this.wControl.WizTitle = "label1";
			this.wControl.OnWizardQuit += new Syvetix.WizardControl.WizardFinishDelegate(this.wControl_OnWizardQuit);
			// 
			// CenterJALRARAInstaller
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(551, 382);
			this.Controls.Add(this.wControl);
			this.Name = "CenterJALRARAInstaller";
			this.Text = "CenterJALRARAInstaller";
			this.ResumeLayout(false);

		}
		#endregion

	}

	/// <summary>
	/// Wizard page that shows the license agreement.
	/// </summary>
	public class EULA : Syvetix.WizardControl.WizardPage
	{
		private System.Windows.Forms.CheckBox chkagree;
		private System.Windows.Forms.RichTextBox richEULA;
		private System.Windows.Forms.PictureBox pictureBox10;
	
		private System.ComponentModel.IContainer components;

		public EULA()
		{
			InitializeComponent();
		}

		public override void WizSetupPage(NavigationDirection nd)
		{
			// Next follows the checkbox each time the page is shown, so coming back keeps an
			// earlier acceptance.
			if (!chkagree.Checked)
				WizButtonsDisableNext();
			else
				WizButtonsEnableNext();

			// Any error opening or reading the file is swallowed, leaving the text box empty.
			try
			{
				using(System.IO.StreamReader sr = new System.IO.StreamReader(System.Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles) + "\\Syvetix Software\\Syvetix Updater\\EULA (Filing Center).txt") )
				{
					richEULA.Text = sr.ReadToEnd();
				}
			}
			catch {}
			base.WizSetupPage(nd);
		}

		/// <summary>
		/// Leaving is refused while the box is unchecked, whatever the direction nd.
		/// </summary>
		public override bool WizLeavingPage(NavigationDirection nd)
		{
			if (!chkagree.Checked)
				return false;
			return true;
		}



		private void chkagree_CheckedChanged(object sender, System.EventArgs e)
		{
			if (chkagree.Checked)
				WizButtonsEnableNext();
			else
				WizButtonsDisableNext();
		}

		#region Component Designer generated code
		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.chkagree = new System.Windows.Forms.CheckBox();
			this.richEULA = new System.Windows.Forms.RichTextBox();
			this.pictureBox10 = new System.Windows.Forms.PictureBox();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox10)).BeginInit();
			this.SuspendLayout();
			// 
			// chkagree
			// 
			this.chkagree.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.chkagree.Location = new System.Drawing.Point(3, 270);
			this.chkagree.Name = "chkagree";
			this.chkagree.Size = new System.Drawing.Size(392, 24);
			this.chkagree.TabIndex = 6;
			this.chkagree.Text = "I have read and accept all the terms of the license agreement above.";
			this.chkagree.CheckedChanged += new System.EventHandler(this.chkagree_CheckedChanged);
			// 
			// richEULA
			// 
			this.richEULA.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.richEULA.Location = new System.Drawing.Point(3, 12);
			this.richEULA.Name = "richEULA";
			this.richEULA.ReadOnly = true;
			this.richEULA.Size = new System.Drawing.Size(493, 252);
			this.richEULA.TabIndex = 5;
			this.richEULA.Text = "";
			// 
			// pictureBox10
			// 
			this.pictureBox10.Location = new System.Drawing.Point(467, 12);
			this.pictureBox10.Name = "pictureBox10";
			this.pictureBox10.Size = new System.Drawing.Size(72, 50);
			this.pictureBox10.TabIndex = 4;
			this.pictureBox10.TabStop = false;
			// 
			// EULA
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.chkagree,
																		  this.richEULA,
																		  this.pictureBox10});
			this.Name = "EULA";
			this.Size = new System.Drawing.Size(516, 307);
			this.WizDescription = "Please read and consent to the EULA below.";
			this.WizTitle = "License Agreement";
			((System.ComponentModel.ISupportInitialize)(this.pictureBox10)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion
	}

	class CenterJALRARAInstallerState : Syvetix.WizardControl.WizardState
	{
		
		public	string RegKey;
		public	string CompanyName;
		public	string ZipCode;
		/// <summary>
		/// Set to true by the form's constructor and set to false only in RegKey.WizLeavingPage.
		/// </summary>
		public	bool failed;

		public CenterJALRARAInstallerState()
		{
		}
	}
}
