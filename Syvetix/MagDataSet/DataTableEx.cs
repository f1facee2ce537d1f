using System;
using System.Data;

namespace Syvetix
{
	/// <summary>
	/// A MagDataSet table. Rows with the same key (the table's primary key, from MagDataSet.xsd)
	/// are one row: AddRow refuses a second one, UpdateRow and AddandCombine merge into the first.
	/// Rows are never accepted, so a row removed with Delete before it is saved leaves the table.
	/// </summary>
	public class DataTableEx : DataTable
	{
		/// <summary>
		/// Marks the tables the integrations fill by key. Lookups by key use the primary key's
		/// index whether it is set or not.
		/// </summary>
		public bool dohash;

		public DataTableEx(string tableName) : base(tableName)
		{
		}

		/// <summary>
		/// Throws ConstraintException for a row whose key is already in the table.
		/// </summary>
		public void AddRow(DataRow row)
		{
			Rows.Add(row);
		}

		/// <summary>
		/// The row with the same key values as the probe (none, or one); none in a table without a key.
		/// </summary>
		public DataRow[] GetUpdateRows(DataRow probe)
		{
			if (PrimaryKey.Length == 0)
				return new DataRow[0];
			object[] key = Array.ConvertAll(PrimaryKey, c => probe[c.ColumnName]);
			DataRow found = Rows.Find(key);
			return found == null ? new DataRow[0] : new DataRow[] { found };
		}

		/// <summary>
		/// Adds the row, or writes each of its non-null values over the row with the same key.
		/// </summary>
		public void UpdateRow(DataRow row)
		{
			DataRow[] found = GetUpdateRows(row);
			if (found.Length == 0)
			{
				Rows.Add(row);
				return;
			}
			foreach (DataColumn c in Columns)
				if (row[c.ColumnName] != DBNull.Value)
					found[0][c] = row[c.ColumnName];
		}

		/// <summary>
		/// Adds the row, or combines it into the row with the same key: amount (decimal) columns
		/// are summed, and other values fill only what the existing row leaves empty.
		/// </summary>
		public void AddandCombine(DataRow row)
		{
			DataRow[] found = GetUpdateRows(row);
			if (found.Length == 0)
			{
				Rows.Add(row);
				return;
			}
			DataRow old = found[0];
			foreach (DataColumn c in Columns)
			{
				object value = row[c.ColumnName];
				if (value == DBNull.Value)
					continue;
				if (c.DataType == typeof(decimal) && old[c] != DBNull.Value)
					old[c] = (decimal)old[c] + (decimal)value;
				else if (old[c] == DBNull.Value || old[c].Equals(string.Empty))
					old[c] = value;
			}
		}
	}
}
