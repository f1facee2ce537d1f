using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using Syvetix.GSUtils;

namespace Syvetix.SyvetixCenter.JALRARA
{
	/// <summary>
	/// One worksite of a worksite file: its CompanyWorksiteInfo values by column name.
	/// </summary>
	public class Worksite
	{
		public readonly Hashtable Values;

		public Worksite(Hashtable values)
		{
			Values = values;
		}
	}

	/// <summary>
	/// The JALRARA and Oracle worksite files: tab-separated, a header line naming CompanyWorksiteInfo
	/// columns (WorksiteID, wCompanyName, wAddress, wCity, wState, wZip, ...), then one worksite a line.
	/// </summary>
	public class GalnedorWorksite
	{
		/// <summary>
		/// Worksite ID -> Worksite for the files of one source ("JALRARA" or "Oracle"). The worksite
		/// keeps its ID tagged with the source, "&lt;ID&gt; &lt;source&gt;", as the employees'
		/// SutaWorksiteID is tagged, since both sources may use the same ID.
		/// </summary>
		public static Hashtable collectWorksiteData(ArrayList files, string source)
		{
			Hashtable worksites = new Hashtable();
			foreach (string file in files)
			{
				foreach (Hashtable values in ReadTable(file))
				{
					string id = (string)values["WorksiteID"];
					if (string.IsNullOrEmpty(id))
						continue;
					values["WorksiteID"] = id + " " + source;
					worksites[id] = new Worksite(values);
				}
			}
			return worksites;
		}

		/// <summary>
		/// Gives the company a CompanyWorksiteInfo row for the worksite, or updates the one it has.
		/// </summary>
		public static void addWorksiteToCompany(MagDataSet mds, Worksite worksite, string companyID)
		{
			DataRow row = mds.CompanyWorksiteInfo.NewRow();
			Fill(row, worksite.Values);
			row["CompanyID"] = companyID;
			mds.CompanyWorksiteInfo.UpdateRow(row);
		}

		/// <summary>
		/// The lines after the header of a tab-separated file (quotes removed, values trimmed), each
		/// as header name -> value. A file that cannot be read is logged, and what was read is kept.
		/// </summary>
		internal static List<Hashtable> ReadTable(string path)
		{
			List<Hashtable> rows = new List<Hashtable>();
			try
			{
				string[] header = null;
				foreach (string line in File.ReadAllLines(path))
				{
					string[] fields = line.Replace("\"", string.Empty).Split('\t');
					if (header == null)
						header = fields;
					else if (line.Trim() != string.Empty)
					{
						Hashtable values = new Hashtable();
						for (int i = 0; i < header.Length && i < fields.Length; i++)
							values[header[i].Trim()] = fields[i].Trim();
						rows.Add(values);
					}
				}
			}
			catch (Exception ex)
			{
				Logger.WriteToLog(ex, "Error reading file (" + path + ").");
			}
			return rows;
		}

		/// <summary>
		/// Sets each value whose name is a column of the row's table.
		/// </summary>
		internal static void Fill(DataRow row, Hashtable values)
		{
			foreach (DictionaryEntry value in values)
				if (row.Table.Columns.Contains((string)value.Key))
					row[(string)value.Key] = value.Value;
		}
	}

	/// <summary>
	/// The 1099 files: tab-separated, a header line naming VendorInfo and Vendor1099Info columns
	/// (VendorID, VendorName, TIN, vAddress1, vCity, vState, vZip, Type, PaymentAmount1, ...), then
	/// one 1099 form a line.
	/// </summary>
	public class Galnedor1099
	{
		/// <summary>
		/// Adds the file's forms to the company: each value goes to the tables that have its column;
		/// the vendor row is merged with the company's row for the same VendorID, the form row added.
		/// </summary>
		public static void do1099Stuff(MagDataSet mds, string file1099, string companyID)
		{
			foreach (Hashtable values in GalnedorWorksite.ReadTable(file1099))
			{
				DataRow vendor = mds.VendorInfo.NewRow();
				DataRow form = mds.Vendor1099Info.NewRow();
				GalnedorWorksite.Fill(vendor, values);
				GalnedorWorksite.Fill(form, values);
				vendor["CompanyID"] = form["CompanyID"] = companyID;
				mds.VendorInfo.UpdateRow(vendor);
				mds.Vendor1099Info.AddRow(form);
			}
		}
	}
}
