using System;
using System.Collections;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace Syvetix.Controls
{
	/// <summary>
	/// Label cells are read only; TextBox and Text cells are typed in, or picked from a lookup.
	/// </summary>
	public enum ColumnTypes { Label, TextBox, Text }

	/// <summary>
	/// A column of a GenericMapper: its cells show the data column dataColumn (by default the data
	/// column at the same position). With a lookup, a double click on a cell lists the lookup
	/// table's lookupColumn values, from the rows that match filter, where {Column} stands for that
	/// column's value in the same data row. With unique set, no two rows take the same value.
	/// Every caller passes null for lookupSource, which nothing reads.
	/// </summary>
	public class GenericColumn
	{
		public bool unique;
		internal string header, filter, lookupColumn, dataColumn, prompt;
		internal int width;
		internal bool readOnly;
		internal DataTable lookup;

		public GenericColumn(ColumnTypes type, string filter, DataTable lookup, object lookupSource, string header, int width)
			: this(type, filter, lookup, lookupSource, header, width, false, null, null)
		{
		}

		public GenericColumn(ColumnTypes type, string filter, DataTable lookup, object lookupSource, string header, int width, bool readOnly, string lookupColumn)
			: this(type, filter, lookup, lookupSource, header, width, readOnly, lookupColumn, null)
		{
		}

		public GenericColumn(ColumnTypes type, string filter, DataTable lookup, object lookupSource, string header, int width, bool readOnly, string lookupColumn, string dataColumn)
		{
			this.header = header;
			this.width = width;
			this.readOnly = readOnly || type == ColumnTypes.Label;
			this.dataColumn = dataColumn;
			SetLookup(lookup, lookupSource, lookupColumn, null, filter);
		}

		public void SetLookup(DataTable table, object lookupSource, string column, string prompt, string filter)
		{
			lookup = table;
			lookupColumn = column;
			this.prompt = prompt;
			this.filter = filter;
		}
	}

	/// <summary>
	/// An editable grid bound to a DataTable, with one GenericColumn a grid column.
	/// </summary>
	public class GenericMapper : UserControl
	{
		private DataGridView grid = new DataGridView();
		private ArrayList columns = new ArrayList();
		private bool allowMoreRows;

		public GenericMapper()
		{
			grid.Dock = DockStyle.Fill;
			grid.AutoGenerateColumns = false;
			grid.AllowUserToAddRows = false;
			grid.CellEndEdit += delegate { AddBlankRow(); };
			grid.EnableHeadersVisualStyles = false;
			grid.CellDoubleClick += new DataGridViewCellEventHandler(grid_CellDoubleClick);
			grid.CellValidating += new DataGridViewCellValidatingEventHandler(grid_CellValidating);
			Controls.Add(grid);
		}

		/// <summary>
		/// New rows are typed in a blank row that the table keeps at its end: Mono's grid loses what is
		/// typed in a new row of its own.
		/// </summary>
		public bool AllowMoreRows { get { return allowMoreRows; } set { allowMoreRows = value; AddBlankRow(); } }
		public Color AlternatingBackColor { get { return grid.AlternatingRowsDefaultCellStyle.BackColor; } set { grid.AlternatingRowsDefaultCellStyle.BackColor = value; } }
		public Color HeaderBackColor { get { return grid.ColumnHeadersDefaultCellStyle.BackColor; } set { grid.ColumnHeadersDefaultCellStyle.BackColor = value; } }
		public Color MainBackColor { get { return grid.DefaultCellStyle.BackColor; } set { grid.DefaultCellStyle.BackColor = grid.BackgroundColor = value; } }

		public void Init(ArrayList columns, DataTable data)
		{
			this.columns = columns;
			grid.DataSource = null;
			grid.Columns.Clear();
			for (int i = 0; i < columns.Count; i++)
			{
				GenericColumn gc = (GenericColumn)columns[i];
				DataGridViewTextBoxColumn col = new DataGridViewTextBoxColumn();
				col.HeaderText = gc.header;
				col.Width = gc.width;
				col.ReadOnly = gc.readOnly;
				col.DataPropertyName = gc.dataColumn != null || data == null ? gc.dataColumn : data.Columns[i].ColumnName;
				grid.Columns.Add(col);
			}
			grid.DataSource = data;
			AddBlankRow();
		}

		private void AddBlankRow()
		{
			DataTable data = grid.DataSource as DataTable;
			if (allowMoreRows && data != null && (data.Rows.Count == 0 || data.Rows[data.Rows.Count - 1].ItemArray.Any(v => Convert.ToString(v) != "")))
				data.Rows.Add(data.NewRow());
		}

		/// <summary>
		/// Edits still open reach the table when the grid is left, such as for the wizard's buttons.
		/// </summary>
		protected override void OnValidated(EventArgs e)
		{
			grid.EndEdit();
			if (grid.DataSource != null)
				grid.BindingContext[grid.DataSource].EndCurrentEdit();
			base.OnValidated(e);
		}

		private void grid_CellValidating(object sender, DataGridViewCellValidatingEventArgs e)
		{
			GenericColumn gc = (GenericColumn)columns[e.ColumnIndex];
			string value = Convert.ToString(e.FormattedValue);
			grid.Rows[e.RowIndex].ErrorText = "";
			if (!gc.unique || value == "")
				return;
			foreach (DataGridViewRow r in grid.Rows)
				if (r.Index != e.RowIndex && Convert.ToString(r.Cells[e.ColumnIndex].Value) == value)
				{
					grid.Rows[e.RowIndex].ErrorText = gc.header + " " + value + " is already used.";
					e.Cancel = true;
				}
		}

		private void grid_CellDoubleClick(object sender, DataGridViewCellEventArgs e)
		{
			if (e.RowIndex < 0 || e.ColumnIndex < 0)
				return;
			GenericColumn gc = (GenericColumn)columns[e.ColumnIndex];
			if (gc.lookup == null || gc.readOnly)
				return;
			DataGridViewRow row = grid.Rows[e.RowIndex];
			// {Column} takes the value of that data column in the same row.
			string filter = Regex.Replace(gc.filter ?? "", @"\{([^}]*)\}", delegate(Match m)
			{
				foreach (DataGridViewColumn c in grid.Columns)
					if (c.DataPropertyName == m.Groups[1].Value)
						return "'" + Convert.ToString(row.Cells[c.Index].Value).Replace("'", "''") + "'";
				return "''";
			});
			ListBox list = new ListBox();
			foreach (DataRowView r in new DataView(gc.lookup, filter, "", DataViewRowState.CurrentRows))
				if (!list.Items.Contains(r[gc.lookupColumn]))
					list.Items.Add(r[gc.lookupColumn]);
			if (list.Items.Count > 0)
				list.SelectedIndex = 0;
			string value = PickValue(gc.prompt, list);
			if (value == null)
				return;
			grid.CurrentCell = row.Cells[e.ColumnIndex];
			grid.BeginEdit(true);
			grid.EditingControl.Text = value;
			grid.EndEdit();
		}

		/// <summary>
		/// The value chosen in a small dialog, or null when it is closed without a choice.
		/// </summary>
		private string PickValue(string prompt, ListBox list)
		{
			using (Form f = new Form())
			{
				Label label = new Label();
				Button ok = new Button();
				label.Text = prompt;
				label.Dock = DockStyle.Top;
				list.Dock = DockStyle.Fill;
				list.DoubleClick += delegate { f.DialogResult = DialogResult.OK; };
				ok.Text = "OK";
				ok.Dock = DockStyle.Bottom;
				ok.DialogResult = DialogResult.OK;
				f.Controls.AddRange(new Control[] { list, label, ok });
				f.AcceptButton = ok;
				f.Text = Text;
				f.StartPosition = FormStartPosition.CenterParent;
				if (f.ShowDialog(this) != DialogResult.OK || list.SelectedItem == null)
					return null;
				return Convert.ToString(list.SelectedItem);
			}
		}
	}
}
