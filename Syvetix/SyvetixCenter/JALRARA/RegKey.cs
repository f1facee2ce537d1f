/*
 * Wizard page that, on leaving, writes the registration key and company name under
 * HKEY_LOCAL_MACHINE and clears the shared failed flag. If the registry write throws, the page
 * shows an error and stays put. The next attempt then passes without writing.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.Win32;
using Syvetix.WizardControl;
using Syvetix.WizardControl.WizardFactories;

namespace Syvetix.SyvetixCenter.JALRARA
{
	/// <summary>
	/// Wizard page that collects the company name and registration key.
	/// </summary>
	public class RegKey : Syvetix.WizardControl.WizardPage
	{
		private System.Windows.Forms.TextBox reg1;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label err;
		private CenterJALRARAInstallerState localstate;
		private System.Windows.Forms.TextBox tbCompanyName;
		private System.Windows.Forms.Label label2;
		/// <summary>
		/// Set after a failed registry write so the next WizLeavingPage call skips the write and
		/// succeeds. It is cleared whenever the page is shown again.
		/// </summary>
		private bool ovrNext;
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;

		public RegKey()
		{
			InitializeComponent();
		}


		public override void WizSetupPage(NavigationDirection nd)
		{
			// WizLeavingPage writes through localstate, so this must run before the page can be
			// left.
			localstate = (CenterJALRARAInstallerState) State;

			ovrNext=false;
			base.WizSetupPage (nd);
		}

		public override bool WizLeavingPage(NavigationDirection nd)
		{
			err.Text="";
			Cursor=Cursors.WaitCursor;
			
			if (ovrNext)
			{
				localstate.failed=false;
				return true;
			}

			string regnumber = reg1.Text;

			try
			{
				// CreateSubKey opens the key or creates it. Writing under LocalMachine needs
				// administrative rights, and any failure lands in the catch.
				RegistryKey RK = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Syvetix\Mag.NET\RegKeys\GSC");
				RK.SetValue("RegKey", regnumber );

				RK = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Syvetix\SyvetixCenter\Components\JALRARA");
				RK.SetValue("CompanyName",tbCompanyName.Text);
				// The zip code is always stored as the constant "0", not taken from input.
				RK.SetValue("ZipCode","0");
			}
			catch
			{
				err.Text="There was a problem storing your registration information. Make sure you have install/adminstrative rights to this workstation. You may click next to skip this step and continue with the installation, however you may be required to re-enter this information later.";
				//step over this on the next click
				ovrNext=true;
				return false;
			}

			localstate.failed=false;
			return base.WizLeavingPage (nd);
		}


		private void reg1_Leave(object sender, System.EventArgs e)
		{
			TextBox tb=(TextBox)sender;
			// Upper-cases the key when focus leaves the box, before it is saved.
			tb.Text=tb.Text.ToUpper();
		}

		private void err_TextChanged(object sender, System.EventArgs e)
		{
			// The label is only 344 by 32, so the full message is also shown as a tooltip.
			ToolTip tt = new ToolTip();
			tt.SetToolTip(err,err.Text);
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
			this.reg1 = new System.Windows.Forms.TextBox();
			this.label4 = new System.Windows.Forms.Label();
			this.label1 = new System.Windows.Forms.Label();
			this.err = new System.Windows.Forms.Label();
			this.tbCompanyName = new System.Windows.Forms.TextBox();
			this.label2 = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// reg1
			// 
			this.reg1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.reg1.Font = new System.Drawing.Font("Times New Roman", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.reg1.Location = new System.Drawing.Point(22, 121);
			this.reg1.MaxLength = 0;
			this.reg1.Name = "reg1";
			this.reg1.Size = new System.Drawing.Size(256, 22);
			this.reg1.TabIndex = 33;
			this.reg1.Leave += new System.EventHandler(this.reg1_Leave);
			// 
			// label4
			// 
			this.label4.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
			this.label4.Location = new System.Drawing.Point(6, 97);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(112, 23);
			this.label4.TabIndex = 37;
			this.label4.Text = "Registration Key:";
			// 
			// label1
			// 
			this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
			this.label1.Location = new System.Drawing.Point(14, 12);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(256, 23);
			this.label1.TabIndex = 34;
			this.label1.Text = "Please supply the following information:";
			// 
			// err
			// 
			this.err.ForeColor = System.Drawing.Color.Red;
			this.err.Location = new System.Drawing.Point(3, 157);
			this.err.Name = "err";
			this.err.Size = new System.Drawing.Size(344, 32);
			this.err.TabIndex = 40;
			this.err.TextChanged += new System.EventHandler(this.err_TextChanged);
			// 
			// tbCompanyName
			// 
			this.tbCompanyName.Font = new System.Drawing.Font("Times New Roman", 9.75F);
			this.tbCompanyName.Location = new System.Drawing.Point(22, 58);
			this.tbCompanyName.Name = "tbCompanyName";
			this.tbCompanyName.Size = new System.Drawing.Size(256, 22);
			this.tbCompanyName.TabIndex = 41;
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Location = new System.Drawing.Point(6, 35);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(82, 13);
			this.label2.TabIndex = 42;
			this.label2.Text = "Company Name";
			// 
			// RegKey
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.label2);
			this.Controls.Add(this.tbCompanyName);
			this.Controls.Add(this.err);
			this.Controls.Add(this.reg1);
			this.Controls.Add(this.label4);
			this.Controls.Add(this.label1);
			this.Name = "RegKey";
			this.Size = new System.Drawing.Size(403, 250);
			this.WizDescription = "Enter your registration key.";
			this.WizTitle = "Registration Key";
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion
		
	}
}
