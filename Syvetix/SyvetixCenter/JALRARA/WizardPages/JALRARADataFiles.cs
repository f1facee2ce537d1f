/*
 * Fills the folder and worksite boxes from the component's registry key under HKLM, and the 1099
 * box from the wizard state, showing that box only for a 1099 return. Leaving needs an existing
 * folder whose data holds at least one company; a refusal shows its reason in err and keeps the
 * wizard on the page. The boxes are copied to the state before the company check, but the registry
 * is written only once both checks pass.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Microsoft.Win32;
using Syvetix.WizardControl;

namespace Syvetix.SyvetixCenter.JALRARA.WizardPages
{
	/// <summary>
	/// Wizard page for the folder of the JALRARA exports, the JALRARA and Oracle worksite files (either may
	/// be left empty) and, for a 1099 return, the 1099 file. The folder and the worksite files are kept as the
	/// registry values SourceData, JALRARAWorksites and OracleWorksites, which the core pack uploads from, and
	/// the folder's companies and localities are read on Next.
	/// </summary>
	public class JALRARADataFiles : WizardPage
	{
		private const string ComponentKey = @"SOFTWARE\Syvetix\SyvetixCenter\Components\JALRARA";
		private Label label1;
		private TextBox txtFolder;
		private Label lblJALRARAWorksites;
		private TextBox txtJALRARAWorksites;
		private Label lblOracleWorksites;
		private TextBox txtOracleWorksites;
		private Label lbl1099;
		private TextBox txt1099;
		private Label err;
		TKOEFileWizardState state;

		public JALRARADataFiles()
		{
			InitializeComponent();
		}

		public override void WizSetupPage(NavigationDirection nd)
		{
			state = (TKOEFileWizardState)State;
			using (RegistryKey key = Registry.LocalMachine.OpenSubKey(ComponentKey))
				if (key != null)
				{
					// A missing value leaves the box's text as it was, and so does a missing key.
					txtFolder.Text = (string)key.GetValue("SourceData", txtFolder.Text);
					txtJALRARAWorksites.Text = (string)key.GetValue("JALRARAWorksites", txtJALRARAWorksites.Text);
					txtOracleWorksites.Text = (string)key.GetValue("OracleWorksites", txtOracleWorksites.Text);
				}
			txt1099.Text = state.DataFile1099;
			lbl1099.Visible = txt1099.Visible = state.Report1099;
			base.WizSetupPage(nd);
		}

		public override bool WizLeavingPage(NavigationDirection nd)
		{
			// Cleared so that a message from an earlier refused try does not linger.
			err.Text = "";
			if (!Directory.Exists(txtFolder.Text))
			{
				err.Text = "The folder does not exist.";
				return false;
			}
			state.SourceData = txtFolder.Text;
			state.JALRARAWorksites = txtJALRARAWorksites.Text;
			state.OracleWorksites = txtOracleWorksites.Text;
			// Copied even while the 1099 box is hidden.
			state.DataFile1099 = txt1099.Text;
			state.di = CenterJALRARA.GetJALRARADataInfo(state.DataFiles());
			if (state.di.Companies.Count == 0)
			{
				err.Text = "No JALRARA data was found in this folder.";
				return false;
			}
			// A submitter chosen on an earlier run stays while its company is listed.
			if (!state.di.Companies.Contains(state.Submitter))
				state.Submitter = (JALRARACompanyInfo)state.di.Companies[0];
			// CreateSubKey makes the key when it is missing, so the values are kept from the first
			// run on.
			using (RegistryKey key = Registry.LocalMachine.CreateSubKey(ComponentKey))
			{
				key.SetValue("SourceData", state.SourceData);
				key.SetValue("JALRARAWorksites", state.JALRARAWorksites);
				key.SetValue("OracleWorksites", state.OracleWorksites);
			}
			return base.WizLeavingPage(nd);
		}

		private void InitializeComponent()
		{
			this.label1 = new System.Windows.Forms.Label();
			this.txtFolder = new System.Windows.Forms.TextBox();
			this.lblJALRARAWorksites = new System.Windows.Forms.Label();
			this.txtJALRARAWorksites = new System.Windows.Forms.TextBox();
			this.lblOracleWorksites = new System.Windows.Forms.Label();
			this.txtOracleWorksites = new System.Windows.Forms.TextBox();
			this.lbl1099 = new System.Windows.Forms.Label();
			this.txt1099 = new System.Windows.Forms.TextBox();
			this.err = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(17, 34);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(411, 43);
			this.label1.Text = "Enter the folder that holds your JALRARA export files (*.txt) and Oracle export files (*.orc).";
			// 
			// txtFolder
			// 
			this.txtFolder.Location = new System.Drawing.Point(20, 94);
			this.txtFolder.Name = "txtFolder";
			this.txtFolder.Size = new System.Drawing.Size(408, 20);
			this.txtFolder.TabIndex = 0;
			// 
			// lblJALRARAWorksites
			// 
			this.lblJALRARAWorksites.Location = new System.Drawing.Point(17, 124);
			this.lblJALRARAWorksites.Name = "lblJALRARAWorksites";
			this.lblJALRARAWorksites.Size = new System.Drawing.Size(411, 16);
			this.lblJALRARAWorksites.Text = "JALRARA worksite file (may be left empty):";
			// 
			// txtJALRARAWorksites
			// 
			this.txtJALRARAWorksites.Location = new System.Drawing.Point(20, 140);
			this.txtJALRARAWorksites.Name = "txtJALRARAWorksites";
			this.txtJALRARAWorksites.Size = new System.Drawing.Size(408, 20);
			this.txtJALRARAWorksites.TabIndex = 1;
			// 
			// lblOracleWorksites
			// 
			this.lblOracleWorksites.Location = new System.Drawing.Point(17, 168);
			this.lblOracleWorksites.Name = "lblOracleWorksites";
			this.lblOracleWorksites.Size = new System.Drawing.Size(411, 16);
			this.lblOracleWorksites.Text = "Oracle worksite file (may be left empty):";
			// 
			// txtOracleWorksites
			// 
			this.txtOracleWorksites.Location = new System.Drawing.Point(20, 184);
			this.txtOracleWorksites.Name = "txtOracleWorksites";
			this.txtOracleWorksites.Size = new System.Drawing.Size(408, 20);
			this.txtOracleWorksites.TabIndex = 2;
			// 
			// lbl1099
			// 
			this.lbl1099.Location = new System.Drawing.Point(17, 212);
			this.lbl1099.Name = "lbl1099";
			this.lbl1099.Size = new System.Drawing.Size(411, 16);
			this.lbl1099.Text = "1099 file:";
			// 
			// txt1099
			// 
			this.txt1099.Location = new System.Drawing.Point(20, 228);
			this.txt1099.Name = "txt1099";
			this.txt1099.Size = new System.Drawing.Size(408, 20);
			this.txt1099.TabIndex = 3;
			// 
			// err
			// 
			this.err.ForeColor = System.Drawing.Color.Red;
			this.err.Location = new System.Drawing.Point(17, 254);
			this.err.Name = "err";
			this.err.Size = new System.Drawing.Size(411, 24);
			// 
			// JALRARADataFiles
			// 
			this.Controls.Add(this.err);
			this.Controls.Add(this.txt1099);
			this.Controls.Add(this.lbl1099);
			this.Controls.Add(this.txtOracleWorksites);
			this.Controls.Add(this.lblOracleWorksites);
			this.Controls.Add(this.txtJALRARAWorksites);
			this.Controls.Add(this.lblJALRARAWorksites);
			this.Controls.Add(this.txtFolder);
			this.Controls.Add(this.label1);
			this.Name = "JALRARADataFiles";
			this.WizDescription = "Choose the folder of the payroll data to file and its worksite and 1099 files.";
			this.WizTitle = "JALRARA Data Files";
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
