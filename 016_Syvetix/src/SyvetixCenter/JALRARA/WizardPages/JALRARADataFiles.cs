using System;
using System.IO;
using System.Windows.Forms;
using Microsoft.Win32;
using Syvetix.WizardControl;

namespace Syvetix.SyvetixCenter.JALRARA.WizardPages
{
	/// <summary>
	/// Wizard page for the folder of the JALRARA exports. It is kept as the registry value
	/// SourceData, which the core pack uploads from, and its companies and localities are read on Next.
	/// </summary>
	public class JALRARADataFiles : WizardPage
	{
		private const string ComponentKey = @"SOFTWARE\Syvetix\SyvetixCenter\Components\JALRARA";
		private Label label1;
		private TextBox txtFolder;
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
					txtFolder.Text = (string)key.GetValue("SourceData", txtFolder.Text);
			base.WizSetupPage(nd);
		}

		public override bool WizLeavingPage(NavigationDirection nd)
		{
			err.Text = "";
			if (!Directory.Exists(txtFolder.Text))
			{
				err.Text = "The folder does not exist.";
				return false;
			}
			state.SourceData = txtFolder.Text;
			state.di = CenterJALRARA.GetJALRARADataInfo(state.DataFiles());
			if (state.di.Companies.Count == 0)
			{
				err.Text = "No JALRARA data was found in this folder.";
				return false;
			}
			// A submitter chosen on an earlier run stays while its company is listed.
			if (!state.di.Companies.Contains(state.Submitter))
				state.Submitter = (JALRARACompanyInfo)state.di.Companies[0];
			using (RegistryKey key = Registry.LocalMachine.CreateSubKey(ComponentKey))
				key.SetValue("SourceData", state.SourceData);
			return base.WizLeavingPage(nd);
		}

		private void InitializeComponent()
		{
			this.label1 = new System.Windows.Forms.Label();
			this.txtFolder = new System.Windows.Forms.TextBox();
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
			// err
			// 
			this.err.ForeColor = System.Drawing.Color.Red;
			this.err.Location = new System.Drawing.Point(17, 130);
			this.err.Name = "err";
			this.err.Size = new System.Drawing.Size(411, 32);
			// 
			// JALRARADataFiles
			// 
			this.Controls.Add(this.err);
			this.Controls.Add(this.txtFolder);
			this.Controls.Add(this.label1);
			this.Name = "JALRARADataFiles";
			this.WizDescription = "Choose the folder of the payroll data to file.";
			this.WizTitle = "JALRARA Data Files";
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
