/*
 * Wizard page that lets the user choose automatic or manual e-filing of a 1099 return, then stamps
 * a Transmitter Control Code into the generated output file before a copy is saved. WizSetupPage
 * must run first: it takes the shared FireSubmitterState into ws, which the radio-button handler,
 * the leaving step and the link handler read. The handler keeps SelectedEFileOption.Format in step
 * with the buttons. On leaving forward, the manual path validates the user's TCC, while the
 * automatic path reads one from the input XML or asks the web service. Both paths then patch the
 * output file and ask where to save a copy.
 */
using System;
using System.Windows.Forms;
using System.Xml;
using Syvetix.GSUtils;
using Syvetix.InternetFilers.com.syvetix.www;

namespace Syvetix.Submitter.FireSubmitter
{
    public partial class Ten99SubmissionOptions : Syvetix.WizardControl.WizardPage
    {
        /// <summary>
        /// Code for the automatic path, filled from the input XML or the web service.
        /// Update1099FileWithClientTCC also compares against it to decide whether a write failure
        /// is fatal.
        /// </summary>
        string gsTCCCode = "";
        /// <summary>
        /// Shared wizard state assigned in WizSetupPage and null until then, so anything reading it
        /// needs that call first.
        /// </summary>
        FireSubmitterState ws;
        /// <summary>
        /// Key passed to GetFireTCC when the input XML yields no code.
        /// </summary>
        string WebKey = "YOUR_WEB_SERVICE_KEY";
        public Ten99SubmissionOptions()
        {
            InitializeComponent();
            // Only the "what is this?" part of the label becomes the link: IndexOf finds where it
            // starts and the area spans its 13 characters.
            int tccLocation = llTCCLabel.Text.IndexOf("what is this?");
            llTCCLabel.LinkArea = new LinkArea(tccLocation, "what is this?".Length);

            // The designer wires only rbAutoSubmit, so this makes toggling either button rerun the
            // handler.
            rbManualSubmit.CheckedChanged += new EventHandler(rbAutoSubmit_CheckedChanged);
            base.NotifyOnBackwards = true;
            // The resource text of label1 carries a [Provider] marker, which is replaced with the
            // company name from the theme info.
            label1.Text = label1.Text.Replace("[Provider]", GSUtils.GeneralProperties.GlobalThemeInfo.CompanyName);
        }

        public override string WizGetHelp()
        {
            return "ManAuto";
        }

        private void loadInfoFromXML()
        {
            // A missing input file leaves gsTCCCode and the contact info unchanged.
            if (!System.IO.File.Exists(ws.FilingInfo.InputXML))
                return;

            System.Xml.XmlTextReader reader = new System.Xml.XmlTextReader(ws.FilingInfo.InputXML);
            reader.XmlResolver = null;
            while (reader.Read())
            {
                if (reader.NodeType != XmlNodeType.Element)
                    continue;
                //  Old Kluge to get Name, Phone, and Email from FormSet
                if (reader.Name.ToUpper().IndexOf("FORMSET")          != -1)
                {
                    // An element whose name contains FORMSET, in any case, supplies all four
                    // contact fields as attributes, and the break ends the whole scan, so nothing
                    // after it is read.
                    ws.FilingInfo.ContactInfo.Name     = reader.GetAttribute("ContactName");
                    ws.FilingInfo.ContactInfo.Phone    = reader.GetAttribute("ContactPhone");
                    ws.FilingInfo.ContactInfo.PhoneExt = reader.GetAttribute("ContactPhoneExt");
                    ws.FilingInfo.ContactInfo.Email    = reader.GetAttribute("ContactEmail");
                    break;
                }
                if (reader.Name == "Company1099Info")
                {
                    // Walks the children of Company1099Info until its end tag and takes the Value
                    // attribute of the first TransmitterControlCode element. A missing attribute
                    // gives null, which the caller treats like an empty code.
                    while (reader.Read())
                    {
                        if (reader.NodeType == XmlNodeType.Whitespace || reader.NodeType == XmlNodeType.Comment)
                            continue;

                        if (reader.Name == "Company1099Info" && reader.NodeType == XmlNodeType.EndElement)
                            break;

                        if (reader.Name == "TransmitterControlCode")
                        {
                            gsTCCCode = reader.GetAttribute("Value");
                            break;
                        }
                    }
                }
                else if (reader.Name == "Contact")
                {
                    // Each of the four child elements sets its matching contact field from its
                    // Value attribute, and later duplicates overwrite earlier ones.
                    while (reader.Read())
                    {
                        if (reader.NodeType == XmlNodeType.Whitespace || reader.NodeType == XmlNodeType.Comment)
                            continue;

                        if (reader.Name == "Contact" && reader.NodeType == XmlNodeType.EndElement)
                            break;

                        if (reader.Name == "ContactName")
                        {
                            ws.FilingInfo.ContactInfo.Name = reader.GetAttribute("Value");
                            
                        }
                        if (reader.Name == "ContactPhone")
                        {
                            ws.FilingInfo.ContactInfo.Phone = reader.GetAttribute("Value");
                        }
                        if (reader.Name == "ContactPhoneExt")
                        {
                            ws.FilingInfo.ContactInfo.PhoneExt = reader.GetAttribute("Value");
                        }
                        if (reader.Name == "ContactEmail")
                        {
                            ws.FilingInfo.ContactInfo.Email = reader.GetAttribute("Value");
                        }
                    }
                }
            }
            reader.Close();
        }

        public override void WizSetupPage(Syvetix.WizardControl.NavigationDirection nd)
        {
            ws = (FireSubmitterState)this.State;

            if (!String.IsNullOrEmpty(ws.FilingInfo.SelectedEFileOption.Format))
            {
                // A stored format containing MAN selects manual; an empty format keeps the
                // designer default of automatic.
                rbManualSubmit.Checked = ws.FilingInfo.SelectedEFileOption.Format.Contains("MAN");
            }
            // Calling the handler directly syncs the TCC controls' enabled state and rewrites
            // Format as exactly MANUAL or AUTO.
            this.rbAutoSubmit_CheckedChanged(null, null);
            lblTCCError.Visible = false;
        }

        private bool ValidateTCC()
        {
            // The trimmed text is written back to the box, so the value later uppercased and
            // stamped is the trimmed one: " ab12C " becomes "ab12C", passes, and is stamped as
            // "AB12C".
            txtTCC.Text = txtTCC.Text.Trim();
            if (txtTCC.Text.Length != 5)
                return false;
            foreach (char c in txtTCC.Text)
            {
                // Char.IsLetterOrDigit accepts any Unicode letter or digit, not only ASCII.
                if (!Char.IsLetterOrDigit(c))
                    return false;
            }
            return true;
        }

        private void Update1099FileWithClientTCC(string tcc)
        {
            if (!System.IO.File.Exists(ws.FilingInfo.OutputFileName))
                return;

            string[] lines = System.IO.File.ReadAllLines(ws.FilingInfo.OutputFileName);
            if (lines == null || lines.Length == 0)
                return;

            try
            {
                string line = lines[0];
                // Zero-based positions 15 to 19 of the first line are replaced, so a
                // five-character code keeps the line length. On a 30-character line, characters
                // 0-14 stay, the code follows, then characters 20-29. A line shorter than 20
                // characters makes Substring throw into the catch.
                line = line.Substring(0, 15) + tcc + line.Substring(20);
                lines[0] = line;
                System.IO.File.WriteAllLines(ws.FilingInfo.OutputFileName, lines);
            }
            catch (Exception x)
            {
                Logger.WriteToLog("Error trying to update TCC in 1099 File", x);
                // A failure is fatal only when the code written equals gsTCCCode, as on the
                // automatic path; a manual code failure is just logged.
                if (tcc == gsTCCCode)
                    throw new Exception("Unable to update TCC value for Auto-Submit", x);
            }
        }

        public override bool WizLeavingPage(Syvetix.WizardControl.NavigationDirection nd)
        {
            // Going backwards skips validation, the file update and saving.
            if (nd == Syvetix.WizardControl.NavigationDirection.BackWards)
                return true;

            if (rbManualSubmit.Checked)
            {
                if (!ValidateTCC())
                {
                    lblTCCError.Visible = true;
                    return false;
                }
                else
                {
                    Update1099FileWithClientTCC(txtTCC.Text.ToUpper());
                }
            }
            else
            {
                loadInfoFromXML();
                // The web service is asked only when the XML gave no code.
                if (String.IsNullOrEmpty(gsTCCCode))
                {
                    GSService gss = new GSService();
                    gsTCCCode = gss.GetFireTCC(WebKey, "1099");
                }
                Update1099FileWithClientTCC(gsTCCCode);
            }
            // now save a copy of the electronic file where the user chooses
            SaveFileDialog d = new SaveFileDialog();
            d.OverwritePrompt = true;
            // The default name joins tax type and subtype with no space, then the year of RepDate:
            // TaxType "1099" and SubType "MISC" give "1099MISC <year> EFile".
            d.FileName        = String.Format("{0}{1} {2} EFile", ws.FilingInfo.TaxType, ws.FilingInfo.SubType, ws.FilingInfo.RepDate.Year);
            d.DefaultExt      = "dat";
            d.Filter          = "Data File (*.dat)|*.dat|All Files (*.*)|*.*";
            d.Title           = String.Format("Save your {0} return", ws.FilingInfo.TaxType + " " + ws.FilingInfo.SubType);
            // Cancelling keeps the user on this page, although the TCC has already been written
            // into the output file.
            if (d.ShowDialog() != DialogResult.OK)
            {
                MessageBox.Show("You must save your return in order to continue with your submission", "Please save your return");
                return false;
            }
            try
            {
                // Overwriting is allowed because OverwritePrompt already asked the user. A failed
                // copy is reported, but navigation still proceeds.
                System.IO.File.Copy(ws.FilingInfo.OutputFileName, d.FileName, true);
            }
            catch (Exception x)
            {
                Logger.WriteToLog(x, "Error saving electronic file");
                MessageBox.Show("Unable to save a copy of your electronic file.  Please manually copy the file " + ws.FilingInfo.OutputFileName + " to the desired location.", "Error Saving File", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            return true;
        }

        private void rbAutoSubmit_CheckedChanged(object sender, EventArgs e)
        {
            llTCCLabel.Enabled = this.rbManualSubmit.Checked;
            txtTCC.Enabled = this.rbManualSubmit.Checked;

            // Format is stored on every toggle so that WizSetupPage can restore the choice when
            // the page is shown again.
            ws.FilingInfo.SelectedEFileOption.Format = rbManualSubmit.Checked ? "MANUAL" : "AUTO";
        }

        private void llTCCLabel_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            string desc = string.Format("The IRS assigns a Transmitter Control Code (TCC) to each corporation that has registered to E-File {0} returns.  "
                + "You should have received this code in the US Postal Mail after completing and submitting a <a href=http://www.irs.gov/pub/irs-pdf/f4419.pdf>IRS Form 4419 Application for Filing Information Returns Electronically (FIRE)</a>.   " +
                "It is a 5-digit alpha-numeric code and must be provided on this screen exactly as it was issued to your corporation."  +
                "  If you have questions about your TCC you may contact the IRS Information Returns Branch at (866) 455-7438, however please be aware that the IRs will only release this code through the US Postal Mail, not over the phone or via email. ", ws.FilingInfo.TaxType + " " + ws.FilingInfo.SubType);
            // The text is HTML, so the line breaks and the link render in the popup.
            desc += string.Format("<br><br>If you choose the option to E-File your return automatically then you do not need to provide a TCC because the {0} TCC will be used to authorize use of the IRS E-File system.", GSUtils.GeneralProperties.GlobalThemeInfo.CompanyName);

            string path = "";
            using (System.IO.StreamWriter writer = new System.IO.StreamWriter(System.IO.Path.GetTempFileName() + ".html"))
            {
                writer.WriteLine(desc);
                // The path is read from the stream so the popup opens exactly the file written,
                // whose name is the temp name with .html appended.
                path = ((System.IO.FileStream)writer.BaseStream).Name;
            }

            WebUtils.ShowWebPopup(path, "What is a TCC?", false, false, null, false);
        }
    }
}
