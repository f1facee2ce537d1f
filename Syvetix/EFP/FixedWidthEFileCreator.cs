using System;
using System.Globalization;
using System.Text;
using System.Xml;
using System.Xml.Linq;

namespace Syvetix.EFP
{
    /// <summary>
    /// The creator of fixed-width text e-files, such as SSA's EFW2 W-2 file, the IRS FIRE 1099 file and ICESA state
    /// wage reports; its specs name it Creator="FixedWidth". A <c>&lt;Record Name="RW" Length="512"&gt;</c> is one line of
    /// Length characters, blank-filled and ended by CR LF, made of the Fields inside it. A
    /// <c>&lt;Field Name="SSN" Pos="3" Len="9" Value="..."/&gt;</c> writes its value (see XmlExecutor: Value, Apply) at
    /// position Pos (from 1) for Len characters: Type="Money" in cents, "Number" as a whole number, both zero-filled on
    /// the left; "Flag" 1 for true and 0 otherwise; else as text in upper case, left-justified, cut at Len (Format
    /// formats a date or number first). A number too long for its field is an error. The friendly copy lists each
    /// record with its fields' positions, names and text.
    /// </summary>
    public class FixedWidthEFileCreator : EFileCreator
    {
        StringBuilder file, friendly;
        char[] record;
        int records;

        public override string CreatorType { get { return "FixedWidth"; } }

        public override byte[] CreateEFile(byte[] spec, IDataProvider dataProvider, out byte[] friendlyEFile, bool validateOnly = false)
        {
            file = new StringBuilder();
            friendly = new StringBuilder();
            record = null;
            records = 0;
            validationTotals.Clear();
            bool made = Run(spec, dataProvider, CreatorType) && !validateOnly;
            friendlyEFile = made ? Encoding.ASCII.GetBytes(friendly.ToString()) : null;
            return made ? Encoding.ASCII.GetBytes(file.ToString()) : null;
        }

        [Syvetix.Common.XmlExecutor.Method("The number of the record being written, counting from 1 (a record sequence number).")]
        public int RecordNumber()
        {
            return records + 1;
        }

        protected override bool Handles(string element)
        {
            return element == "Record" || element == "Field";
        }

        protected override void ExecuteElement(XElement element)
        {
            specLine = ((IXmlLineInfo)element).LineNumber;
            specPosition = ((IXmlLineInfo)element).LinePosition;
            string name = (string)element.Attribute("Name");
            if (element.Name.LocalName == "Record")
            {
                record = new string(' ', (int)element.Attribute("Length")).ToCharArray();
                friendly.AppendLine("Record " + name + " (" + RecordNumber() + ")");
                ExecuteChildren(element);
                file.Append(record).Append("\r\n");
                record = null;
                records++;
                return;
            }
            if (record == null)
                throw new InvalidOperationException("a Field must stand in a Record");
            int position = (int)element.Attribute("Pos"), length = (int)element.Attribute("Len");
            object value = Value(element);
            string type = (string)element.Attribute("Type"), format = (string)element.Attribute("Format"), text;
            if (type == "Money" || type == "Number")
            {
                decimal number = Convert.ToDecimal(value ?? 0m, CultureInfo.InvariantCulture);
                text = Math.Round(type == "Money" ? number * 100 : number, MidpointRounding.AwayFromZero).ToString("0", CultureInfo.InvariantCulture).PadLeft(length, '0');
                if (text.Length > length)
                    Errors.Add(new EFPError(string.Format("Spec line {0}, position {1}: {2} does not fit in the {3} characters of {4}.", specLine, specPosition, value, length, name),
                        EFPErrorType.DataProcessing, EFPErrorSeverity.Error, GetString("CompanyID"), GetEmployeeOrVendorID(), GetFriendlyEmployeeOrCompany(), LastGetValue));
            }
            else if (type == "Flag")
                text = true.Equals(value) ? "1" : "0";
            else
                text = (format != null && value is IFormattable ? ((IFormattable)value).ToString(format, CultureInfo.InvariantCulture) : Convert.ToString(value, CultureInfo.InvariantCulture)).ToUpperInvariant();
            text = text.Length > length ? text.Substring(0, length) : text.PadRight(length);
            text.CopyTo(0, record, position - 1, length);
            friendly.AppendFormat("  {0,3}-{1,-3} {2}: {3}\r\n", position, position + length - 1, name, text.TrimEnd());
        }
    }
}
