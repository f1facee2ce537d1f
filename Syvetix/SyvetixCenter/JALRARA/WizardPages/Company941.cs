/*
 * Shows each company of the wizard state's data info as a grid row and copies the edited 941
 * values back to it when the page is left, matching rows to companies by index, so the table must
 * list them in state.di.Companies order.
 */
using System;
using System.Data;
using System.Windows.Forms;
using Syvetix.WizardControl;

namespace Syvetix.SyvetixCenter.JALRARA.WizardPages
{
	/// <summary>
	/// Wizard page for each company's 941 inputs that the JALRARA exports lack: whether it deposits
	/// monthly, and the quarter's deposits, EIC payments and social security tips.
	/// </summary>
	public class Company941 : WizardPage
	{
		private Label label1;
		private DataGridView grid;
		private DataTable table;
		TKOEFileWizardState state;

		public Company941()
		{
			InitializeComponent();
		}

		public override void WizSetupPage(NavigationDirection nd)
		{
			state = (TKOEFileWizardState)State;
			// Built anew on each setup, so coming back to the page shows the values already stored
			// on the companies.
			table = new DataTable();
			table.Columns.Add("Company");
			table.Columns.Add("Monthly depositor", typeof(bool));
			table.Columns.Add("Deposits", typeof(decimal));
			table.Columns.Add("EIC payments", typeof(decimal));
			table.Columns.Add("SS tips", typeof(decimal));
			foreach (JALRARACompanyInfo ci in state.di.Companies)
				table.Rows.Add(ci.ToString(), ci.MonthlyDepositor941, ci.QtrDeposits941, ci.QtrEICpayments941, ci.QtrSStips941);
			grid.DataSource = table;
			grid.Columns[0].ReadOnly = true;
			base.WizSetupPage(nd);
		}

		public override bool WizLeavingPage(NavigationDirection nd)
		{
			// Commits a cell still being edited, whose value would otherwise not reach the table.
			grid.EndEdit();
			for (int i = 0; i < table.Rows.Count; i++)
			{
				JALRARACompanyInfo ci = (JALRARACompanyInfo)state.di.Companies[i];
				ci.MonthlyDepositor941 = (bool)table.Rows[i][1];
				// A cleared cell holds DBNull, which the as cast turns into null and so into 0.
				ci.QtrDeposits941 = (table.Rows[i][2] as decimal?) ?? 0;
				ci.QtrEICpayments941 = (table.Rows[i][3] as decimal?) ?? 0;
				ci.QtrSStips941 = (table.Rows[i][4] as decimal?) ?? 0;
			}
			return base.WizLeavingPage(nd);
		}

		private void InitializeComponent()
		{
			this.label1 = new System.Windows.Forms.Label();
			this.grid = new System.Windows.Forms.DataGridView();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(8, 4);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(487, 36);
			this.label1.Text = "Enter each company's 941 information for the quarter.";
			// 
			// grid
			// 
			this.grid.AllowUserToAddRows = false;
			this.grid.AllowUserToDeleteRows = false;
			this.grid.Location = new System.Drawing.Point(8, 44);
			this.grid.Name = "grid";
			this.grid.Size = new System.Drawing.Size(488, 206);
			this.grid.TabIndex = 0;
			// 
			// Company941
			// 
			this.Controls.Add(this.grid);
			this.Controls.Add(this.label1);
			this.MacroStep = "Select Options";
			this.Name = "Company941";
			this.Size = new System.Drawing.Size(503, 280);
			this.WizDescription = "Enter the 941 information your payroll data does not hold.";
			this.WizTitle = "941 Information";
			this.ResumeLayout(false);
		}
	}
}
