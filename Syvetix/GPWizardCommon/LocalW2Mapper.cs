/*
 * A wizard page that lets the user pair each local tax code from the wizard state with a state,
 * locality and municipality, and saves those pairs to a tab-separated mapping file. Each time the
 * page is set up, it builds lookup tables from the state's localities and from two supported-data
 * files. It then reloads the mapping file into localData and hands the column definitions and that
 * table to the mapper grid. Moving forward writes the rows back to the file, while moving backward
 * leaves it as last saved. WizLoadState must run before WizSetupPage, because setup reads the cast
 * state.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Data;
using System.IO;

using Syvetix.Controls;
using Syvetix.WizardControl;
using Syvetix.GSUtils;
using Syvetix.SyvetixCenter.JALRARA;

namespace Syvetix.GPWizardCommon
{
	/// <summary>
	/// Wizard page that maps local tax codes to localities.
	/// </summary>
	public class LocalW2Mapper : Syvetix.WizardControl.WizardPage
	{
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Panel panel1;

		/// <summary>
		/// Set in WizLoadState; SetupMapper reads its localities, so it must be assigned before the
		/// page is set up.
		/// </summary>
		TKOEFileWizardState state;
		/// <summary>
		/// Rows edited in the grid; its column order JALRARATaxID, Locality, State, Municipality
		/// matches the field order of the mapping file.
		/// </summary>
		DataTable localData;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		#region Constructor & Overrides
		public LocalW2Mapper()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
		}

		public override void WizLoadState(WizardState st)
		{
			NotifyOnBackwards=true;
			state = (TKOEFileWizardState)st;
			base.WizLoadState(state);
		}

		public override void WizSetupPage(NavigationDirection nd)
		{
			// Runs on every entry to the page, so localData is rebuilt from disk and grid edits
			// not yet saved by a forward move are replaced.
			SetupMapper();
		}

		public override void WizPerformPageAction(NavigationDirection nd)
		{
			WizTitle = "Local W2 Setup";
			base.WizPerformPageAction(nd);
		}

		public override bool WizLeavingPage(NavigationDirection nd)
		{
			// Only forward navigation saves; returning true every time means this page never
			// blocks leaving.
			if (nd == NavigationDirection.Forwards)
				SaveData();
			return true;
		}

		public override string WizGetHelp()
		{
			return "LocalW2Setup";
		}

		#endregion

		#region Save, Setup and Clean Up Functions

		/// <summary>
		/// Overwrites the mapping file (append is false) with one tab-separated line per complete
		/// row. Rows lacking a tax ID, state or locality are dropped, while an empty municipality
		/// still writes a trailing tab, e.g. "X\tL\tOH\t".
		/// </summary>
		void SaveData()
		{
			using(StreamWriter sw = new StreamWriter(CenterJALRARA.LocalMappingFileName, false))
			{
				foreach (DataRow r in localData.Rows)
				{
					if (r["JALRARATaxID"].ToString() != "" && r["State"].ToString() != "" && r["Locality"].ToString() != "")
					{
						sw.WriteLine(r["JALRARATaxID"].ToString() + "\t"
							+ r["Locality"].ToString() + "\t"
							+ r["State"].ToString() + "\t"
							+ r["Municipality"].ToString());
					}
				}
			}
		}

		void SetupMapper()
		{
			DataTable LocalsList = new DataTable();
			DataTable Muns = new DataTable();
			DataTable States = new DataTable();
			DataTable Locs = new DataTable();
			// The tax codes come from the wizard state; localities, municipalities and states come
			// from the supported-data files.
			FillLocalTaxCodes(LocalsList, state.di.Localities);
			FillLocalsTables(Locs, Muns, States);
			ArrayList cols = new ArrayList();
			GenericColumn gc;
			
			gc = 
				new GenericColumn(ColumnTypes.Text,"",null,null,"JALRARA Code",100,false,"Local Tax Code");
			gc.SetLookup(LocalsList,null,"Local Tax Code","Select the JALRARA Local Tax Code from the list below.","");
			gc.unique = true;
			cols.Add(gc);

			gc = 
				new GenericColumn(ColumnTypes.Text,"",null,null,"State",100,false,"State","State");
			gc.SetLookup(States,null,"State","Select the state from the list below.","");
			cols.Add(gc);

			// The filter strings refer to the row's State and Locality values, so the Locality and
			// Municipality choices depend on the columns to their left.
			gc = 
				new GenericColumn(ColumnTypes.Text,"State={State}",null,null,"Locality",100,false,"Locality","Locality");
			gc.SetLookup(Locs,null,"Locality","Select the locality from the list below.","State={State}");
			cols.Add(gc);

			gc = 
				new GenericColumn(ColumnTypes.Text,"State={State} AND Locality={Locality}",null,null,"Municipality",100,false,"Municipality","Municipality");
			gc.SetLookup(Muns,null,"Municipality","Select the municipality from the list below.","State={State} AND Locality={Locality}");
			cols.Add(gc);

			// localData must be rebuilt here because Init receives it on the next line.
			CreateLocalTable();

			localMapper.Init(cols,localData);
		}

		/// <summary>
		/// Builds a one-column table with one row per entry, holding its Name; an empty list yields
		/// an empty lookup.
		/// </summary>
		void FillLocalTaxCodes(DataTable TaxCodesTable, ArrayList LocalTaxCodesList)
		{
			TaxCodesTable.Columns.Clear();
			TaxCodesTable.Columns.Add(new DataColumn("Local Tax Code"));
			foreach (JALRARALocalW2Info li in LocalTaxCodesList)
			{
				TaxCodesTable.Rows.Add(new object[] {li.Name});
			}
		}

		void CreateLocalTable()
		{
			localData = new DataTable();
			localData.Columns.Clear();
			localData.Columns.Add(new DataColumn("JALRARATaxID"));
			localData.Columns.Add(new DataColumn("Locality"));
			localData.Columns.Add(new DataColumn("State"));
			localData.Columns.Add(new DataColumn("Municipality"));
			// A missing file is only logged, leaving localData with columns but no rows, so the
			// grid starts blank.
			if(File.Exists(CenterJALRARA.LocalMappingFileName))
			{
				using( StreamReader sr = new StreamReader(CenterJALRARA.LocalMappingFileName))
				{
					while (! sr.EndOfStream)
					{
						string fileLine = sr.ReadLine();
						// Blank lines are skipped; other lines are split on tabs and read by
						// position.
						if (fileLine != null && fileLine.Trim()!=String.Empty)
						{
							string[] vals = fileLine.Split("\t".ToCharArray());
							// Resolve old references to Marion County, IN: county code
							// becomes 49 and the locality code becomes "INDCON"
							if(vals[1].ToLower().Contains("marion") &&
								vals[2].ToLower().Contains("in"))
							{
								vals[1]="INDCON";
								vals[3]="49";
							}
							// Only the first four fields are kept, in file order.
							localData.Rows.Add(new object[]{vals[0],vals[1],vals[2],vals[3]});
						}
					}
				}
			}
			else
				Syvetix.GSUtils.Logger.WriteToLog("Local Mapping file not found.");
		}
		
		/// <summary>
		/// Fills three lookup tables from two tab-separated files whose first line holds column
		/// headers. Any exception is caught and logged, leaving the tables as far as they got. This
		/// includes a missing or repeated State header, and a repeated first-column ID, because
		/// Hashtable.Add throws on duplicate keys.
		/// </summary>
		void FillLocalsTables(DataTable local,DataTable munic,DataTable states)
		{
			Hashtable idToLocality = new Hashtable();
			try
			{
				ArrayList stateList = new ArrayList();
				if(File.Exists(CenterJALRARA.SupportedLocalitiesFileName))
				{
				// load the localities
					using(StreamReader sr = new StreamReader(CenterJALRARA.SupportedLocalitiesFileName))
					{
						// sep header, change fields
						string fileLine = sr.ReadLine();
						string[] vals; 
						string field;
						// Header names are rewritten before the columns are created, so the table
						// uses ID, Locality and Description.
						fileLine = fileLine.Replace("Jurisdiction","ID");
						fileLine = fileLine.Replace("LocalCode","Locality");
						fileLine = fileLine.Replace("LocalityName","Description");
						
						vals = fileLine.Split("\t".ToCharArray() );
						local.Columns.Clear();

						// Exactly one State header is accepted; zero or two or more end loading
						// with an exception.
						int stateCol = -1; // no column with the header "State" was found by default.
						for (int i = 0; i < vals.Length; i++)
						{
							field = vals[i];
							local.Columns.Add(field);

							// check for state field.  ID must be first.
							if (field == "State")
							{
								if (stateCol == -1)
								{
									stateCol = i;
								}
								else
								{
									throw new Exception(@"Multiple ""State"" column headers in data file (" + CenterJALRARA.SupportedLocalitiesFileName + ".");
								}
							}
						}

						if (stateCol == -1)
						{
							throw new Exception(@"No ""State"" column header found in Localities data file(" + CenterJALRARA.SupportedLocalitiesFileName + ".");
						}

						states.Columns.Clear();
						states.Columns.Add("State");

						local.Rows.Clear();
						string[] parsedFileLine;
						DataRow localDataRow;

						while (! sr.EndOfStream)
						{
							local.NewRow();
							fileLine = sr.ReadLine();
							parsedFileLine = fileLine.Split("\t".ToCharArray() );
							localDataRow = local.NewRow();
							// Fields are matched to headers by index, so every data line needs at
							// least as many tab-separated fields as the header.
							for (int i = 0; i < local.Columns.Count; i++)
							{
								localDataRow[vals[i]] = parsedFileLine[i];
								// States are collected in first-seen order without duplicates and
								// copied into the states table after the loop.
								if (vals[i] == "State" && ! stateList.Contains(parsedFileLine[i]))
								{
									stateList.Add(parsedFileLine[i]);
								}
							}
							// Keyed by the first field; the value joins the second and third
							// fields with "~" so municipality loading can split it back apart.
							idToLocality.Add( parsedFileLine[0], parsedFileLine[1] + "~" + parsedFileLine[2] );
							local.Rows.Add(localDataRow);
						}

						// Put the list of states found in "SupportedLocalitiesFileName" into the states data table.
						states.Rows.Clear();
						DataRow stateRow;
						foreach (string state in stateList)
						{
							stateRow = states.NewRow();
							stateRow["State"] = state;
							states.Rows.Add(stateRow);
						}
					}
				}
				else
					Syvetix.GSUtils.Logger.WriteToLog("Did not load Supported Localities Data.  File missing ("
						+ CenterJALRARA.SupportedLocalitiesFileName + ").");
				
				// Must load after the localities, since each municipality's Locality and State
				// come from idToLocality.
				if(File.Exists(CenterJALRARA.SupportedMunicipalitiesFileName))
				{
					using(StreamReader sr = new StreamReader(CenterJALRARA.SupportedMunicipalitiesFileName))
					{
						// sep header, change fields
						string fileLine = sr.ReadLine();
						string[] vals; 
						string[] lineVals;
						string field;
						fileLine = fileLine.Replace("municipalitycode","Municipality");
						fileLine = fileLine.Replace("name","Description");
						vals = fileLine.Split("\t".ToCharArray() );
						munic.Columns.Clear();
						for (int i = 0; i < vals.Length; i++)
						{
							field = vals[i];
							munic.Columns.Add(field);
						}
						// These two columns are not in the file; they are filled from the locality
						// entry whose ID equals the line's first field.
						munic.Columns.Add("Locality");
						munic.Columns.Add("State");

						munic.Rows.Clear();
						while (! sr.EndOfStream)
						{
							munic.NewRow();
							fileLine = sr.ReadLine();
							lineVals = fileLine.Split("\t".ToCharArray() );
							DataRow dr = munic.NewRow();
							for (int i = 0; i < vals.Length; i++)
							{
								dr[vals[i]] = lineVals[i];
							}
							//fill locality and state
							string Locality = ((string)idToLocality[lineVals[0]]).Split("~".ToCharArray() )[1];
							string State = ((string)idToLocality[lineVals[0]]).Split("~".ToCharArray() )[0];
							dr["Locality"]=Locality;
							dr["State"]= State;
							munic.Rows.Add(dr);
						}
					}
				}
				else
					Syvetix.GSUtils.Logger.WriteToLog("Did not load Supported Municipalities Data.  File Missing ("
						+ CenterJALRARA.SupportedMunicipalitiesFileName + ").");
			}
			catch (Exception ex)
			{
				// Logs both file names, since the exception may have come from either file.
				Syvetix.GSUtils.Logger.WriteToLog("Unable to load Locality/Municipality information from local tables.  "
					+ CenterJALRARA.SupportedLocalitiesFileName + " or "
					+ CenterJALRARA.SupportedMunicipalitiesFileName + " may be missing or corrupted.", ex);
			}
		}

		#endregion

		#region Designer Stuff

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Designer components are released only on an explicit dispose; the base class is
			// called in both cases.
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		/// <summary>
		/// The grid that displays localData with the lookup columns built in SetupMapper.
		/// </summary>
		private Syvetix.Controls.GenericMapper localMapper;
		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.label1 = new System.Windows.Forms.Label();
			this.panel1 = new System.Windows.Forms.Panel();
			this.localMapper = new GenericMapper();
			this.panel1.SuspendLayout();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.Anchor = (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right));
			this.label1.Location = new System.Drawing.Point(8, 4);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(487, 50);
			this.label1.TabIndex = 6;
			this.label1.Text = "You must now map your local tax codes within your accounting package to their co" +
				"rresponding locality provided below.  Select your local tax code for the first " +
				"column.  Then pick a state, locality, a municipality (when available) from each" +
				" of the following boxes.  ";
			// 
			// panel1
			// 
			this.panel1.Controls.Add(this.label1);
			this.panel1.Dock = System.Windows.Forms.DockStyle.Top;
			this.panel1.Location = new System.Drawing.Point(0, 0);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(503, 48);
			this.panel1.TabIndex = 14;
			// 
			// localMapper
			// 
			this.localMapper.AllowMoreRows = true;
			this.localMapper.AlternatingBackColor = System.Drawing.Color.Gainsboro;
			this.localMapper.BackColor = System.Drawing.Color.White;
			this.localMapper.HeaderBackColor = System.Drawing.Color.FromArgb(((System.Byte)(206)), ((System.Byte)(211)), ((System.Byte)(206)));
			this.localMapper.Location = new System.Drawing.Point(8, 56);
			this.localMapper.MainBackColor = System.Drawing.Color.White;
			this.localMapper.Name = "localMapper";
			this.localMapper.Size = new System.Drawing.Size(488, 194);
			this.localMapper.TabIndex = 15;
			// 
			// LocalW2Mapper
			// 
			this.Controls.Add(this.localMapper);
			this.Controls.Add(this.panel1);
			this.MacroStep = "Select Options";
			this.Name = "LocalW2Mapper";
			this.Size = new System.Drawing.Size(503, 280);
			this.WizDescription = "Map your local tax codes to localities.";
			this.WizTitle = "Local W2 Setup";
			this.panel1.ResumeLayout(false);
			this.ResumeLayout(false);
		}
		#endregion

		#endregion
	}
}
