/*
 * Shows the built return when the page is set up: the e-file's name, the totals and messages
 * tables read from the build's HTML files, and the e-file options. Picking an option writes it
 * straight back into the shared FilingInfo.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using Syvetix.WizardControl;

namespace Syvetix.StandAloneFiler
{
    /// <summary>
    /// The filer's first page: the return's e-file, its totals and messages (the build's Totals.html and Messages.html),
    /// and the e-file option to file it by.
    /// </summary>
    public class ViewFilingInfo : WizardPage
    {
        private ComboBox options = new ComboBox { Name = "options", Dock = DockStyle.Top, DropDownStyle = ComboBoxStyle.DropDownList };
        private Label file = new Label { Dock = DockStyle.Top };
        private ListView totals = new ListView { Name = "totals", Dock = DockStyle.Fill, View = View.Details };
        private ListView messages = new ListView { Name = "messages", Dock = DockStyle.Bottom, Height = 110, View = View.Details };
        private FilingInfo info;

        public ViewFilingInfo()
        {
            WizTitle = "Filing Information";
            WizDescription = "The return as it was built. Choose how you will file it.";
            Controls.AddRange(new Control[] { totals, messages, file, options });
            // Writes each change of selection into the FilingInfo that WizSetupPage loads, so the
            // submitter's routing sees the chosen option.
            options.SelectedIndexChanged += delegate { info.SelectedEFileOption = (EFileOption)options.SelectedItem; };
        }

        public override void WizSetupPage(NavigationDirection nd)
        {
            info = ((SubmitterWizardState)State).FilingInfo;
            file.Text = info.OutputFileName == null ? "No e-file was built for this return." : "E-file: " + info.OutputFileName;
            ShowTable(totals, info.GetTotalsFile());
            ShowTable(messages, info.GetMessagesFile());
            // A filing read from its history holds a copy of the chosen option.
            int selected = Array.FindIndex(info.EFileOptions, o => info.SelectedEFileOption != null && o.Description == info.SelectedEFileOption.Description);
            options.Items.Clear();
            options.Items.AddRange(info.EFileOptions);
            // FindIndex gives -1 when nothing was chosen or no description matches, which leaves
            // the list with no selection.
            options.SelectedIndex = selected;
        }

        /// <summary>
        /// The table of one of the build's HTML files.
        /// </summary>
        private static void ShowTable(ListView list, string htmlFile)
        {
            // Clear drops both columns and items, so returning to the page does not stack a second
            // copy of the table.
            list.Clear();
            if (!File.Exists(htmlFile))
                return;
            // The file is loaded as XML. Its first tr gives the column headings, and each later tr
            // becomes one row, one cell per element.
            var rows = XElement.Load(htmlFile).Descendants("tr").ToList();
            foreach (XElement heading in rows[0].Elements())
                list.Columns.Add(heading.Value);
            foreach (XElement row in rows.Skip(1))
                list.Items.Add(new ListViewItem(row.Elements().Select(cell => cell.Value).ToArray()));
            // With no rows, the columns are sized to fit their headings. Otherwise they are sized
            // to fit their cells.
            list.AutoResizeColumns(list.Items.Count == 0 ? ColumnHeaderAutoResizeStyle.HeaderSize : ColumnHeaderAutoResizeStyle.ColumnContent);
        }
    }
}
