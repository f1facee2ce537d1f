/*
 * Wizard page showing one grid of state, locality and local W2 ID, built by merging two
 * tab-separated files. Each time the page is shown it rebuilds the DataTable from disk and binds
 * it to the mapper. When the page is left, whatever rows that same table holds are written back to
 * the locality IDs file. Read and write errors are logged rather than thrown.
 */
using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Data;
using WizardControl=Syvetix.WizardControl;
using Center=Syvetix.SyvetixCenter.JALRARA;
using Syvetix.Controls;
using Syvetix.GSUtils;

namespace Syvetix.GPWizardCommon
{
	public class LocalW2Id : WizardControl.WizardPage
	{
		private Center.TKOEFileWizardState state;
		private DataTable localids;

		private Controls.GenericMapper localW2IDMapper;

		private System.ComponentModel.Container components = null;

		public LocalW2Id()
		{
			InitializeComponent();
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing && components != null )
				components.Dispose();
			base.Dispose( disposing );
		}

		public override void WizSetupPage(WizardControl.NavigationDirection nd)
		{
			state = this.State as Center.TKOEFileWizardState;
			CreateLocalTable();
			SetupMapper();
		}

		public override bool WizLeavingPage(WizardControl.NavigationDirection nd)
		{	
			//Need to write this to a file.
			WriteLocalIds();			
			// Navigation always proceeds, even if the write failed and was only logged.
			return true;
		}

		public override string WizGetHelp()
		{
			return "LocalW2IDs";
		}

		#region Class Methods

		//Reading the localID file.
		private void CreateLocalTable()
		{
			localids = new DataTable();
			// Ends up null if reading throws; WriteLocalIds then writes nothing.
			localids = ReadLocalIds();
		}

		private System.Data.DataTable ReadLocalIds()
		{
			DataTable table = null;			
			ArrayList localids = new ArrayList();

			//Read the JALRARA file first.
			try
			{				
				// Each line of the IDs file holds state, local code and ID, in that order.
				if (File.Exists(Center.CenterJALRARA.LocalityIDsFileName))
				{
					using (StreamReader sr = new StreamReader(Center.CenterJALRARA.LocalityIDsFileName))
					{
						while (!sr.EndOfStream)
						{
							string line = sr.ReadLine();
							string []val = line.Split("\t".ToCharArray());
							if (val.Length >= 3)
							{
								// A line is kept if any of the three fields is non-blank.
								if (val[0].Trim()!= string.Empty || val[1].Trim()!= string.Empty ||val[2].Trim()!= string.Empty)
								{
									LocalTaxID lt = new LocalTaxID(val[0], val[1], val[2]);
									// Contains uses Equals on State and LocalCode, so the first ID
									// read for a pair is the one kept.
									if (!localids.Contains(lt))
									{	
										// Drops pairs whose state contains "in" and whose locality
										// contains "marion", ignoring case; ("IN","Marion Co") is
										// dropped, ("OH","Marion") is kept.
										if(!lt.State.ToLower().Contains("in") || !lt.LocalCode.ToLower().Contains("marion"))
										{
											localids.Add(lt);
										}
									}
								}
							}
						}		
					}
				}
				else
					Logger.WriteToLog("Locality ID Data file does not exist.");

				//Now we read the config data file.
				if (File.Exists(Center.CenterJALRARA.LocalMappingFileName))
				{
					using (StreamReader sr = new StreamReader(Center.CenterJALRARA.LocalMappingFileName))
					{
						while (!sr.EndOfStream)
						{
							string line = sr.ReadLine();
							string []val = line.Split("\t".ToCharArray());
							if (val.Length >= 4)
							{
								if (val[0].Trim()!= string.Empty || val[1].Trim()!= string.Empty ||val[2].Trim()!= string.Empty || val[3].Trim()!= string.Empty)
								{
									// In the mapping file the locality is in column 1 and the
									// state in column 2, with no ID. A pair is added with a blank
									// ID only if it was not already read, so IDs loaded earlier
									// survive.
									LocalTaxID lt = new LocalTaxID(val[2], val[1], string.Empty);
									if (!localids.Contains(lt))
									{									
										localids.Add(lt);
									}
								}
							}
						}		
					}
				}
				else
					Logger.WriteToLog("Local Mapping Data file does not exist.");


				// Built only after both files are read; an exception before this point leaves the
				// result null.
				table = new DataTable();
				table.Columns.Add("StateID");
				table.Columns.Add("LocalCode");
				table.Columns.Add("LocalID");

				foreach (LocalTaxID lt in localids)
				{
					DataRow dr = table.NewRow();
					dr["StateID"] = lt.State;
					dr["LocalCode"] = lt.LocalCode;
					dr["LocalID"] = lt.LocalID;
					table.Rows.Add(dr);
				}
			}
			catch (Exception ex)
			{
				Logger.WriteToLog("Error reading locality ID file (" + Center.CenterJALRARA.LocalityIDsFileName + ").", ex);
			}
			return table;
		}

		private void WriteLocalIds()
		{
			string [] columns = new string [] {"StateID", "LocalCode", "LocalID"};
			if (localids == null)
				return;
			try
			{
				// Overwrites the IDs file, so the next load reads the merged and edited list.
				using (StreamWriter sw = new StreamWriter(Center.CenterJALRARA.LocalityIDsFileName, false /* erase previous contents */))
				{
					foreach (DataRow dr in localids.Rows)
						if (dr[columns[0]].ToString().Trim() != string.Empty && dr[columns[1]].ToString().Trim() != string.Empty)
							sw.WriteLine(dr[columns[0]] + "\t" + dr[columns[1]] + "\t" + dr[columns[2]]);
				}
			}
			catch (Exception ex)
			{				
				Logger.WriteToLog("Error writting locality ID file (" + Center.CenterJALRARA.LocalityIDsFileName + ").", ex);
			}
		}
		
		private void SetupMapper()
		{
			ArrayList mlColumns = new ArrayList();
			GenericColumn gc = new GenericColumn(ColumnTypes.Label, String.Empty, null, null, "State", 70);
			mlColumns.Add(gc);
			gc = new GenericColumn(ColumnTypes.Label, String.Empty, null, null,"Locality", 120);
			mlColumns.Add(gc);
			gc = new GenericColumn(ColumnTypes.TextBox, String.Empty, null, null,"Local W2 ID", 100);
			mlColumns.Add(gc);
			// Lets the user add rows beyond those read from the files.
			localW2IDMapper.AllowMoreRows = true;
			localW2IDMapper.Init(mlColumns, localids);
		}

		#endregion


		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.localW2IDMapper = new Controls.GenericMapper();
			this.SuspendLayout();
			// 
			// localW2IDMapper
			// 
			this.localW2IDMapper.AllowMoreRows = false;
			this.localW2IDMapper.AlternatingBackColor = System.Drawing.Color.Gainsboro;
			this.localW2IDMapper.HeaderBackColor = System.Drawing.Color.FromArgb(((System.Byte)(206)), ((System.Byte)(211)), ((System.Byte)(206)));
			this.localW2IDMapper.Location = new System.Drawing.Point(8, 8);
			this.localW2IDMapper.MainBackColor = System.Drawing.Color.White;
			this.localW2IDMapper.Name = "localW2IDMapper";
			this.localW2IDMapper.Size = new System.Drawing.Size(392, 224);
			this.localW2IDMapper.TabIndex = 14;
			// 
			// LocalW2Id
			// 
			this.Controls.Add(localW2IDMapper);
			this.MacroStep = "Select Options";
			this.Name = "LocalW2Id";
			this.Size = new System.Drawing.Size(503, 280);
			this.WizDescription = "Use the table below to enter and verify your Local W2 IDs.";
			this.WizTitle = "Local W2 IDs";
			this.ResumeLayout(false);

		}
		#endregion
	}
}
