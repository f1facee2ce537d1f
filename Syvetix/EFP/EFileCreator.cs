using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Syvetix.Common;
using Syvetix.EFP.EFPCommon;

namespace Syvetix.EFP
{
    /// <summary>
    /// This base class is used as the foundation for all file specifications for each filing type. It implements common, generic methods that can be used
    /// by all specifications.
    /// </summary>
    public abstract class EFileCreator : XmlExecutor
    {
        /// <summary>
        /// This is the positional line of the specification so that errors can tell you exactly where things went wrong when creating an e-file.
        /// </summary>
        protected int specLine;

        /// <summary>
        /// This is the positional line of the tag/attribute on the file-spec so that errors can tell you exactly where things went wrong when creating an e-file.
        /// </summary>
        protected int specPosition;

        /// <summary>
        /// Maps the IN county jurisdictions to the IN county codes.
        /// </summary>
        private Dictionary<string, string> _inCountyCodeMapping;

        /// <summary>
        /// Total's that can be used to validate against the COMBINED REPORTING (AnnualStateWithholding.xml) States 
        /// </summary>
        protected static Dictionary<string, string> _validCombinedReportingStates;

        private string fileName = "file.txt";

        protected Dictionary<string, int> _stateFipsCodes = new Dictionary<string, int>();

        private Dictionary<string, string> _gaCreditCodes = new Dictionary<string, string>();

        protected List<EFPTotal> validationTotals = new List<EFPTotal>();

        protected EFileCreator()
        {

        }

        #region Public methods and properties (used by XmlExecutor to call methods/properties of this class)

        /// <summary>
        /// Every file type has to implement this, this is what is used to match up spec files to creator's in the UI
        /// </summary>
        public abstract string CreatorType { get; }

        /// <summary>
        /// Creates the actual e-file, returns a byte array that you can save as a file.
        /// </summary>
        /// <param name="spec">The specification file being used to e-file, as a byte array</param>
        /// <param name="dataProvider">The data provider object that is used to supply data to the xml spec file.</param>
        /// <param name="friendlyEFile">This is a "friendly" formatted version of the e-file for internal tax preparers to look at and examine.</param>
        /// <param name="validateOnly">if this is true we are validating the spec against the provider - not creating the output file</param>
        /// <returns>A byte-array in the correct format to be e-filed (electronically filed).</returns>
        public abstract byte[] CreateEFile(byte[] spec, IDataProvider dataProvider, out byte[] friendlyEFile, bool validateOnly = false);

        /// <summary>
        /// Checks if any of the ValueX args greater than the GreatThan argument
        /// </summary>
        [Syvetix.Common.XmlExecutor.ConditionalMethod("Checks if any of the ValueX parameters are greater than the GreaterThan parameter. (Genereally used to check if any wage fields are greater than zero to include the employee)")]
        public bool AnyGreaterThan(decimal GreaterThan, decimal Value1, decimal Value2 = 0m, decimal Value3 = 0m, decimal Value4 = 0m,
            decimal Value5 = 0m, decimal Value6 = 0m, decimal Value7 = 0m, decimal Value8 = 0m, decimal Value9 = 0m)
        {
            // Each parameter left unspecified defaults to 0, so with a negative GreaterThan it
            // still counts as greater.
            return (Value1 > GreaterThan || Value2 > GreaterThan || Value3 > GreaterThan || Value4 > GreaterThan || Value5 > GreaterThan ||
             Value6 > GreaterThan || Value7 > GreaterThan || Value8 > GreaterThan || Value9 > GreaterThan);
        }

        /// <summary>
        /// The default ssn format (used by the languages 'cfg.DefaultSsnFormat' - can be used by the UI).
        /// </summary>
        public SsnFormat DefaultSsnFormat
        {
            set;
            get;
        }

        /// <summary>
        /// The default ein format (used by the languages 'cfg.DefaultEinFormat' - can be used by the UI).
        /// </summary>
        public EinFormat DefaultEinFormat
        {
            set;
            get;
        }

        /// <summary>
        /// The default phone format (used by the languages 'cfg.DefaultPhoneFormat' - can be used by the UI).
        /// </summary>
        public PhoneFormat DefaultPhoneFormat
        {
            set;
            get;
        }

        /// <summary>
        /// Gets the accumulated totals.
        /// </summary>
        /// <value>
        /// The _validation totals.
        /// </value>
        public List<EFPTotal> Totals => validationTotals;

        /// <summary>
        /// Name of the file to place the file in (ex: C:\somedir\file.txt)
        /// </summary>
        public string FileName
        {
            get
            {
                // Any stored name containing "T4A" is reported as "file.xml" regardless of the
                // name that was set.
                if (fileName.Contains("T4A"))
                {
                    return "file.xml";
                }

                return fileName;
            }
            set
            {
                fileName = value;
            }
        }

        /// <summary>
        /// cfg.Get("Column").  Returns the Column value of the current row of the CompanyData, BalsData, EmployeeData, CompanyStateData, EmployeeStateData, CompanyLocalData,
        /// EmployeeLocalData, EmployeeStateOtherData or EmployeeLocalOtherData in the DataProvider.
        /// </summary>
        /// <returns>An object - its actual type depends on the type of the data in the column of the data provider.</returns>
        [Syvetix.Common.XmlExecutor.TextMethod]
        [Syvetix.Common.XmlExecutor.Method("Gets the data (typed) from either our stored variables or from the underlying data stack for the column name defined in the value. " +
            "If it does not exist at the top of the data stack, it will continue to look into the stack until it finds the data.  If the column exists no where it returns null.")]
        public override object Get(string value)
        {
            return base.Get(value);
        }

        /// <summary>
        /// Gets the transmitter control code for a 1099 type filing.
        /// </summary>
        /// <param name="FilingType">The filing type.</param>
        /// <returns>The transmitter control code.</returns>
        [Syvetix.Common.XmlExecutor.TextMethod]
        [Syvetix.Common.XmlExecutor.Method("Transmitter Control code for 1099 type filings")]
        [Syvetix.Common.XmlExecutor.Jurisdiction("US")]
        public string GetTransmitterControlCode(string FilingType)
        {
            return EFPWebService.Client.GetTransmitterControlCode(FilingType);
        }

        /// <summary>
        /// Used for custom functions for RalreRia.  This gets the Box14 for the file.
        /// </summary>
        /// <returns>A single string containing the values for the boxes of data.</returns>
        [Syvetix.Common.XmlExecutor.Method("Custom: Gets Box 14 amounts for RalreRia W-2 File.")]
        [Syvetix.Common.XmlExecutor.Jurisdiction("RalreRia")]
        public string RalreRiaGetBox14Amounts()
        {
            string result = string.Empty;

            // Box 14 labels and amounts are read in pairs 1 to 10. A pair is skipped when its
            // label is empty or its amount is null or zero.
            for (int i = 1; i < 11; ++i)
            {
                string label = (string)Get("Box14Label" + i);
                // Both casts assume the columns hold a string and a nullable decimal; any other
                // stored type throws.
                decimal? amount = (decimal?)Get("Box14Amount" + i);

                if (!string.IsNullOrEmpty(label))
                {
                    if ((amount ?? 0M) != 0M)
                    {
                        if (result.Length > 0)
                        {
                            result += "&";
                        }

                        // Pairs are joined with "&" as "label amount", with the amount to two
                        // decimals. Example: "UNION 12.50&HEALTH 3.00".
                        result += string.Format("{0} {1}", label.Trim(), amount.Value.ToString("f2"));
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Used for custom functions for RalreRia.  This gets the StateIDs for the file.
        /// </summary>
        /// <returns>A single string containing the values for the boxes of data.</returns>
        [Syvetix.Common.XmlExecutor.Jurisdiction("RalreRia")]
        [Syvetix.Common.XmlExecutor.Method("Custom: Gets State IDs for RalreRia W-2 File.")]
        public string RalreRiaGetStateIDs()
        {
            string result = string.Empty;

            string state;

            foreach (Dictionary<string, object> data in ForEachStateForEmployee(null))
            {
                if (data.ContainsKey("State"))
                {
                    state = (string)data["State"];

                    //pick off the StateW2ID from the stateCompanyData 
                    foreach (Dictionary<string, object> stateCompanyData in ForEachStateCompany(state))
                    {
                        if (result.Length > 0)
                        {
                            result += "&";
                        }

                        string id = string.Empty;
                        if (stateCompanyData.ContainsKey("StateW2ID"))
                        {
                            id = (string)stateCompanyData["StateW2ID"];
                        }

                        // Entries are "STATE|id" joined by "&". A missing StateW2ID gives an empty
                        // id.
                        result += string.Format("{0}|{1}", state, id ?? string.Empty);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Used for custom functions for RalreRia.  This gets the State Wages for the file.
        /// </summary>
        /// <returns>A single string containing the values for the boxes of data.</returns>
        [Syvetix.Common.XmlExecutor.Jurisdiction("RalreRia")]
        [Syvetix.Common.XmlExecutor.Method("Custom: Gets State Wages for RalreRia W-2 File.")]
        public string RalreRiaGetStateWages()
        {
            string result = string.Empty;

            string state;
            decimal value;

            foreach (Dictionary<string, object> data in ForEachStateForEmployee(null))
            {
                if (data.ContainsKey("State"))
                {
                    state = (string)data["State"];
                    value = 0m;

                    // Indexing assumes the column exists once State is present. A missing key
                    // throws KeyNotFoundException; a null value gives 0.00.
                    if (data["AnnualStateWages"] != null)
                    {
                        value = (decimal)data["AnnualStateWages"];
                    }

                    if (result.Length > 0)
                    {
                        result += "&";
                    }

                    // Only the amounts are written, in the same state order as RalreRiaGetStateIDs,
                    // so the lists line up by position.
                    result += string.Format("{0}", value.ToString("f2"));
                }
            }

            return result;
        }

        /// <summary>
        /// Used for custom functions for RalreRia.  This gets the State Tax Withheld for the file.
        /// </summary>
        /// <returns>A single string containing the values for the boxes of data.</returns>
        [Syvetix.Common.XmlExecutor.Jurisdiction("RalreRia")]
        [Syvetix.Common.XmlExecutor.Method("Custom: Gets State Tax Withheld for RalreRia W-2 File.")]
        public string RalreRiaGetStateTaxWithheld()
        {
            string result = string.Empty;

            string state;
            decimal value;

            foreach (Dictionary<string, object> data in ForEachStateForEmployee(null))
            {
                if (data.ContainsKey("State"))
                {
                    state = (string)data["State"];
                    value = 0m;

                    if (data["AnnualStateTaxWithheld"] != null)
                    {
                        value = (decimal)data["AnnualStateTaxWithheld"];
                    }

                    if (result.Length > 0)
                    {
                        result += "&";
                    }

                    result += string.Format("{0}", value.ToString("f2"));
                }
            }

            return result;
        }

        /// <summary>
        /// Used for custom functions for RalreRia.  This gets the Local Names for the file.
        /// </summary>
        /// <returns>A single string containing the values for the boxes of data.</returns>
        [Syvetix.Common.XmlExecutor.Jurisdiction("RalreRia")]
        [Syvetix.Common.XmlExecutor.Method("Custom: Gets Local Names for RalreRia W-2 File.")]
        public string RalreRiaGetLocalNames()
        {
            string result = string.Empty;

            string local;

            foreach (Dictionary<string, object> data in ForEachLocalForEmployee(null, null, null))
            {
                if (data.ContainsKey("LocalCode"))
                {
                    local = (string)data["LocalCode"];

                    if (result.Length > 0)
                    {
                        result += "&";
                    }

                    result += string.Format("{0}", local ?? string.Empty);
                }
            }

            return result;
        }

        /// <summary>
        /// Used for custom functions for RalreRia.  This gets the Local Wages for the file.
        /// </summary>
        /// <returns>A single string containing the values for the boxes of data.</returns>
        [Syvetix.Common.XmlExecutor.Jurisdiction("RalreRia")]
        [Syvetix.Common.XmlExecutor.Method("Custom: Gets Local Wages for RalreRia W-2 File.")]
        public string RalreRiaGetLocalWages()
        {
            string result = string.Empty;

            string local;
            decimal value;

            foreach (Dictionary<string, object> data in ForEachLocalForEmployee(null, null, null))
            {
                if (data.ContainsKey("LocalCode"))
                {
                    local = (string)data["LocalCode"];
                    value = 0m;

                    // A missing AnnualLocalWages key throws; a null value gives 0.00. The amounts
                    // line up by position with RalreRiaGetLocalNames.
                    if (data["AnnualLocalWages"] != null)
                    {
                        value = (decimal)data["AnnualLocalWages"];
                    }

                    if (result.Length > 0)
                    {
                        result += "&";
                    }

                    result += string.Format("{0}", value.ToString("f2"));
                }
            }

            return result;
        }

        /// <summary>
        /// Used for custom functions for RalreRia.  This gets the Local Tax Withheld for the file.
        /// </summary>
        /// <returns>A single string containing the values for the boxes of data.</returns>
        [Syvetix.Common.XmlExecutor.Jurisdiction("RalreRia")]
        [Syvetix.Common.XmlExecutor.Method("Custom: Gets Local Tax Withheld for RalreRia W-2 File.")]
        public string RalreRiaGetLocalTaxWithheld()
        {
            string result = string.Empty;

            string local;
            decimal value;

            foreach (Dictionary<string, object> data in ForEachLocalForEmployee(null, null, null))
            {
                if (data.ContainsKey("LocalCode"))
                {
                    local = (string)data["LocalCode"];
                    value = 0m;

                    // A missing key throws; a null value gives 0.00. The order matches
                    // RalreRiaGetLocalNames.
                    if (data["AnnualLocalTaxWithheld"] != null)
                    {
                        value = (decimal)data["AnnualLocalTaxWithheld"];
                    }

                    if (result.Length > 0)
                    {
                        result += "&";
                    }

                    result += string.Format("{0}", value.ToString("f2"));
                }
            }

            return result;
        }

        /// <summary>
        /// This is just used for the RalreRia W-2 File.
        /// </summary>
        [Syvetix.Common.XmlExecutor.Jurisdiction("RalreRia")]
        [Syvetix.Common.XmlExecutor.Method("Custom: Gets Box 12 amounts for RalreRia W-2 File.")]
        public string RalreRiaGetBox12(int Number)
        {
            int index = 1;

            string result = string.Empty;

            try
            {
                // Uses the top row of the data stack only. An empty stack or a failed cast is
                // caught and reported as an error, and the method returns "".
                Dictionary<string, object> data = ((Stack<Dictionary<string, object>>)dataStack).Peek();
                foreach (string key in data.Keys)
                {
                    // Number is 1-based and counts only positive Box12 columns, in the row's key
                    // order. Example: Number 2 returns the second positive Box12 entry as
                    // "code|amount", where the code is the key text after "Box12".
                    if (key.StartsWith("Box12") && data[key] != null && (decimal)data[key] > 0)
                    {
                        if (index == Number)
                        {
                            result = key.Substring(5) + "|" + ((decimal)data[key]).ToString("f2");
                            break;
                        }

                        index++;
                    }
                }
            }
            catch
            {
                Errors.Add(new EFPError("You added the RalreRiaGetBox12() function in a place where their is no data on the stack.  It cannot function.", EFPErrorType.Exception, EFPErrorSeverity.Error));
            }

            return result;
        }

        /// <summary>
        /// This is just used for the RalreRia W-2 File.
        /// </summary>
        [Syvetix.Common.XmlExecutor.Jurisdiction("RalreRia")]
        [Syvetix.Common.XmlExecutor.Method("Custom: Gets S_R_T (statutory/retirment/third party) field for RalreRia W-2 File.")]
        public string RalreRiaGetSRT(int Number)
        {
            // Number is not used. The result lists the set flags S, R and T in that order, joined
            // by "|". Example: statutory and third-party sick pay gives "S|T".
            string result = string.Empty;

            object stat = Get("StatutoryEmployeeIndicator");
            object ret = Get("RetirementPlanIndicator");
            object tpay = Get("ThirdPartySickPayIndicator");

            if (stat != null && (bool)stat)
            {
                result += "S";
            }

            if (ret != null && (bool)ret)
            {
                if (result.Length > 0)
                {
                    result += "|";
                }

                result += "R";
            }

            if (tpay != null && (bool)tpay)
            {
                if (result.Length > 0)
                {
                    result += "|";
                }

                result += "T";
            }

            return result;
        }

        /// <summary>
        /// Dang creative state of Indiana, had to write this because it is too difficult for the efile to figure it out with just an IF statement in the MethodBlock.
        /// </summary>
        /// <param name="value">The State Suta ID</param>
        /// <param name="LocationNumber">The Location Number (should be a 3 digit value)</param>
        /// <returns>The formatted Indiana State Suta ID</returns>
        [Syvetix.Common.XmlExecutor.Jurisdiction("US-IN")]
        [Syvetix.Common.XmlExecutor.Method("Formats the State Suta ID of IN properly (its difficult to do).")]
        public string FormatINSutaID(string value, string LocationNumber = "000")
        {
            // A null value throws here.
            value = value.Trim();

            // An empty location is padded as "000" so the result keeps its fixed width.
            if (string.IsNullOrEmpty(LocationNumber))
            {
                LocationNumber = "000";
            }

            // A 6-character ID gets two spaces, one standing in for the missing letter, to line up
            // with the 7-character form. Example: "123456" becomes "123456  000".
            if (value.Length == 6)
            {
                // if the length of the original SUI account number is 6, then append 000
                // http://www.in.gov/dwd/files/TIPS_Employer_Guide_to_EST_System.pdf
                value = value + "  " + LocationNumber;
            }

            // A 7-character ID, 6 digits plus a letter, gets one space. Example: "123456A" becomes
            // "123456A 000". Other lengths are left as they are and are checked by the regex
            // below.
            if (value.Length == 7)
            {
                // http://www.in.gov/dwd/files/TIPS_Employer_Guide_to_EST_System.pdf
                value = value + " " + LocationNumber;
            }

            // The regex is not anchored, so a longer string that contains the pattern also passes.
            // A failed match only adds an error; the value is still returned.
            if (!Regex.IsMatch(value, @"\d{6}([a-zA-Z]|\s)\s\d{3}"))
            {
                Errors.Add(new EFPError(string.Format("Failed attempting to format the IN Suta ID {0}.  " + 
                    "The format must be 6 digits (000000), 6 digits and a letter (000000A), or 6 digits then a letter or space then another space then three more digits.", value),
                    EFPErrorType.ParsingError, EFPErrorSeverity.Error, GetString("CompanyID"), null, GetFriendlyCompanyName(), "StateSutaID"));
            }

            return value;
        }

        /// <summary>
        /// Formats the vendor name into a valid vendor name control (at most 4 characters).
        /// </summary>
        /// <param name="TINType">The type of the TIN (SSN or other)</param>
        /// <param name="value">The vendor name</param>
        /// <returns>The vendor name control</returns>
        [Syvetix.Common.XmlExecutor.Jurisdiction("US")]
        [Syvetix.Common.XmlExecutor.Method("Formats the VendorName into a valid VendorNameControl")]
        public string FormatVendorNameControl(string TINType, string value)
        {
            // Null becomes empty so the string operations below do not throw.
            value = value ?? string.Empty;
            value = value.ToUpper();

            // Filter non ASCII
            value = StripCharacters("?", RemoveNonASCII(value));

            List<string> removeStrings = new List<string>
            {
                "<",
                ">",
                ";",
                ":",
                "\"",
                "'",
                ",",
                ".",
                "+",
                "~",
                "!",
                "@",
                "#",
                "$",
                "%",
                "^",
                "*",
                "(",
                ")",
                "+",
                "=",
                "_",
                "[",
                "]",
                "{",
                "}",
                "/",
                "?",
                "`"
            };

            foreach (string removeString in removeStrings)
            {
                value = value.Replace(removeString, string.Empty);
            }

            if (TINType == "SSN")
            {
                // For SSNs the name control comes from the last name only.
                value = FormatName(value, NameFormat.LastNameOnly);
                return value.Substring(0, value.Length < 4 ? value.Length : 4);
            }
            else
            {
                // A leading "THE " is dropped unless the name is exactly two words. Example: "THE
                // SMITH" stays, so the control is "THE ". Because Replace removes "THE" anywhere
                // in the string, "THE ATHENA CORP" becomes " A NA CORP", whose control is " A N".
                if (value.StartsWith("THE "))
                {
                    // if it only has the name "The" we can't remove it, but in other cases we have to (when they added THE in front of the actual name).
                    var words = value.Split(new string[] { " " }, StringSplitOptions.RemoveEmptyEntries);
                    if (words.Count() != 2)
                    {
                        value = value.Replace("THE", "");
                    }
                }

                // The result is cut to at most four characters; shorter names come back as they
                // are.
                return value.Substring(0, value.Length < 4 ? value.Length : 4);
            }
            
        }

        /// <summary>
        /// Should be called by file creators that wish to set the file name for the e-file on a write.
        /// </summary>
        [Syvetix.Common.XmlExecutor.Method("Sets the output File Name for this file.")]
        public void SetFileName(string value)
        {
            FileName = value;
        }

        /// <summary>
        /// Default SSN Format Property
        /// </summary>
        [Syvetix.Common.XmlExecutor.Method("Sets the Default SSN Format for the file.")]
        public void SetDefaultSsnFormat(SsnFormat value)
        {
            DefaultSsnFormat = value;
        }

        /// <summary>
        /// Default EIN Format Property
        /// </summary>
        [Syvetix.Common.XmlExecutor.Method("Sets the Default EIN Format for the file.")]
        public void SetDefaultEinFormat(EinFormat value)
        {
            DefaultEinFormat = value;
        }

        /// <summary>
        /// Default Phone Format Property
        /// </summary>
        [Syvetix.Common.XmlExecutor.Method("Sets the Default Phone Format for the file.")]
        public void SetDefaultPhoneFormat(PhoneFormat value)
        {
            DefaultPhoneFormat = value;
        }

        /// <summary>
        /// Gets the state fips codes by state postal code
        /// </summary>
        protected Dictionary<string, int> StateFipsCodes
        {
            get
            {
                // The table is built once on first use and then reused while it stays non-empty.
                if (_stateFipsCodes == null || _stateFipsCodes.Count == 0)
                {
                    _stateFipsCodes = new Dictionary<string, int>();
                    _stateFipsCodes.Add("AL", 01);
                    _stateFipsCodes.Add("AK", 02);
                    _stateFipsCodes.Add("AZ", 04);
                    _stateFipsCodes.Add("AR", 05);
                    _stateFipsCodes.Add("CA", 06);
                    _stateFipsCodes.Add("CO", 08);
                    _stateFipsCodes.Add("CT", 09);
                    _stateFipsCodes.Add("DE", 10);
                    _stateFipsCodes.Add("DC", 11);
                    _stateFipsCodes.Add("FL", 12);
                    _stateFipsCodes.Add("GA", 13);
                    _stateFipsCodes.Add("HI", 15);
                    _stateFipsCodes.Add("ID", 16);
                    _stateFipsCodes.Add("IL", 17);
                    _stateFipsCodes.Add("IN", 18);
                    _stateFipsCodes.Add("IA", 19);
                    _stateFipsCodes.Add("KS", 20);
                    _stateFipsCodes.Add("KY", 21);
                    _stateFipsCodes.Add("LA", 22);
                    _stateFipsCodes.Add("ME", 23);
                    _stateFipsCodes.Add("MD", 24);
                    _stateFipsCodes.Add("MA", 25);
                    _stateFipsCodes.Add("MI", 26);
                    _stateFipsCodes.Add("MN", 27);
                    _stateFipsCodes.Add("MS", 28);
                    _stateFipsCodes.Add("MO", 29);
                    _stateFipsCodes.Add("MT", 30);
                    _stateFipsCodes.Add("NE", 31);
                    _stateFipsCodes.Add("NV", 32);
                    _stateFipsCodes.Add("NH", 33);
                    _stateFipsCodes.Add("NJ", 34);
                    _stateFipsCodes.Add("NM", 35);
                    _stateFipsCodes.Add("NY", 36);
                    _stateFipsCodes.Add("NC", 37);
                    _stateFipsCodes.Add("ND", 38);
                    _stateFipsCodes.Add("OH", 39);
                    _stateFipsCodes.Add("OK", 40);
                    _stateFipsCodes.Add("OR", 41);
                    _stateFipsCodes.Add("PA", 42);
                    _stateFipsCodes.Add("RI", 44);
                    _stateFipsCodes.Add("SC", 45);
                    _stateFipsCodes.Add("SD", 46);
                    _stateFipsCodes.Add("TN", 47);
                    _stateFipsCodes.Add("TX", 48);
                    _stateFipsCodes.Add("UT", 49);
                    _stateFipsCodes.Add("VT", 50);
                    _stateFipsCodes.Add("VA", 51);
                    _stateFipsCodes.Add("WA", 53);
                    _stateFipsCodes.Add("WV", 54);
                    _stateFipsCodes.Add("WI", 55);
                    _stateFipsCodes.Add("WY", 56);
                    _stateFipsCodes.Add("AS", 60);
                    _stateFipsCodes.Add("GU", 66);
                    _stateFipsCodes.Add("MP", 69);
                    _stateFipsCodes.Add("PR", 72);
                    _stateFipsCodes.Add("VI", 78);
                }

                return _stateFipsCodes;
            }
        }

        /// <summary>
        /// Gets the state fips code for a state postal code
        /// </summary>
        [Syvetix.Common.XmlExecutor.Method("Gets the two digit numerical state code for a 2 character US State Postal Code")]
        public int GetStateFipsCode(string value)
        {
            string state = value ?? string.Empty;

            if (StateFipsCodes.ContainsKey(state))
            {
                return StateFipsCodes[state];
            }

            // Unknown or null states return 0 rather than throwing.
            return 0;
        }

        /// <summary>
        /// Gets the combined reporting state code for a state postal code
        /// </summary>
        [Syvetix.Common.XmlExecutor.Method("Gets the two digit numerical state code for a 2 character US State Postal Code")]
        public string GetStateFipsCodesFor1099CombinedReporting(string value)
        {
            string state = value ?? string.Empty;

            if (ValidCombinedReportingStates.ContainsKey(state))
            {
                return ValidCombinedReportingStates[state];
            }

            // Unknown or non-combined states return two spaces, so a fixed-width two-character
            // field keeps its width.
            return "  ";
        }

        /// <summary>
        /// Maps the IN county jurisdictions to the IN county codes.
        /// </summary>
        private Dictionary<string, string> INCountyCodeMapping
        {
            get
            {
                // Built once on first use. Keys must match the jurisdiction text exactly, and two
                // spellings of the same county both map to "32".
                if(_inCountyCodeMapping == null || _inCountyCodeMapping.Count < 1)
                {
                    _inCountyCodeMapping = new Dictionary<string, string>()
                    {
                        {"US-IN-AdamsCounty", "01"},
                        {"US-IN-AllenCounty", "02"},
                        {"US-IN-BartholomewCounty", "03"},
                        {"US-IN-BentonCounty", "04"},
                        {"US-IN-BlackfordCounty", "05"},
                        {"US-IN-BooneCounty","06"},
                        {"US-IN-BrownCounty", "07"},
                        {"US-IN-CarrollCounty", "08"},
                        {"US-IN-CassCounty", "09"},
                        {"US-IN-ClarkCounty", "10"},
                        {"US-IN-ClayCounty", "11"},
                        {"US-IN-ClintonCounty", "12"},
                        {"US-IN-CrawfordCounty", "13"},
                        {"US-IN-DaviessCounty", "14"},
                        {"US-IN-DearbornCounty", "15"},
                        {"US-IN-DecaturCounty", "16"},
                        {"US-IN-DekalbCounty", "17"},
                        {"US-IN-DelawareCounty", "18"},
                        {"US-IN-DuboisCounty", "19"},
                        {"US-IN-ElkhartCounty", "20"},
                        {"US-IN-FayetteCounty", "21"},
                        {"US-IN-FloydCounty", "22"},
                        {"US-IN-FountainCounty", "23"},
                        {"US-IN-FranklinCounty", "24"},
                        {"US-IN-FultonCounty", "25"},
                        {"US-IN-GibsonCounty", "26"},
                        {"US-IN-GrantCounty", "27"},
                        {"US-IN-GreeneCounty", "28"},
                        {"US-IN-HamiltonCounty", "29"},
                        {"US-IN-HancockCounty", "30"},
                        {"US-IN-HarrisonCounty", "31"},
                        {"US-IN-HendricksCounty", "32"},
                        {"US-IN-HendrickCounty", "32"},
                        {"US-IN-HenryCounty", "33"},
                        {"US-IN-HowardCounty", "34"},
                        {"US-IN-HuntingtonCounty", "35"},
                        {"US-IN-JacksonCounty", "36"},
                        {"US-IN-JasperCounty", "37"},
                        {"US-IN-JayCounty", "38"},
                        {"US-IN-JeffersonCounty", "39"},
                        {"US-IN-JenningsCounty", "40"},
                        {"US-IN-JohnsonCounty", "41"},
                        {"US-IN-KnoxCounty", "42"},
                        {"US-IN-KosciuskoCounty", "43"},
                        {"US-IN-LaGrangeCounty", "44"},
                        {"US-IN-LakeCounty", "45"},
                        {"US-IN-LaPorteCounty", "46"},
                        {"US-IN-LawrenceCounty", "47"},
                        {"US-IN-MadisonCounty", "48"},
                        {"US-IN-MarionCounty", "49"},
                        {"US-IN-MarshallCounty", "50"},
                        {"US-IN-MartinCounty", "51"},
                        {"US-IN-MiamiCounty", "52"},
                        {"US-IN-MonroeCounty", "53"},
                        {"US-IN-MontgomeryCounty", "54"},
                        {"US-IN-MorganCounty", "55"},
                        {"US-IN-NewtonCounty", "56"},
                        {"US-IN-NobleCounty", "57"},
                        {"US-IN-OhioCounty", "58"},
                        {"US-IN-OrangeCounty", "59"},
                        {"US-IN-OwenCounty", "60"},
                        {"US-IN-ParkeCounty", "61"},
                        {"US-IN-PerryCounty", "62"},
                        {"US-IN-PikeCounty", "63"},
                        {"US-IN-PorterCounty", "64"},
                        {"US-IN-PoseyCounty", "65"},
                        {"US-IN-PulaskiCounty", "66"},
                        {"US-IN-PutnamCounty", "67"},
                        {"US-IN-RandolphCounty", "68"},
                        {"US-IN-RipleyCounty", "69"},
                        {"US-IN-RushCounty", "70"},
                        {"US-IN-St.JosephCounty", "71"},
                        {"US-IN-ScottCounty", "72"},
                        {"US-IN-ShelbyCounty", "73"},
                        {"US-IN-SpencerCounty", "74"},
                        {"US-IN-StarkeCounty", "75"},
                        {"US-IN-SteubenCounty", "76"},
                        {"US-IN-SullivanCounty", "77"},
                        {"US-IN-SwitzerlandCounty", "78"},
                        {"US-IN-TippecanoeCounty", "79"},
                        {"US-IN-TiptonCounty", "80"},
                        {"US-IN-UnionCounty", "81"},
                        {"US-IN-VanderburghCounty", "82"},
                        {"US-IN-VermillionCounty", "83"},
                        {"US-IN-VigoCounty", "84"},
                        {"US-IN-WabashCounty", "85"},
                        {"US-IN-WarrenCounty", "86"},
                        {"US-IN-WarrickCounty", "87"},
                        {"US-IN-WashingtonCounty", "88"},
                        {"US-IN-WayneCounty", "89"},
                        {"US-IN-WellsCounty", "90"},
                        {"US-IN-WhiteCounty", "91"},
                        {"US-IN-WhitleyCounty", "92"}
                    };
                }

                return _inCountyCodeMapping;
            }
        }

        [Syvetix.Common.XmlExecutor.Method("Converts the county jurisdiction text to a valid IN county code per the IN W2 spec")]
        public string ConvertINCountyJurisdictionToCountyCode(string value)
        {
            // A null value is checked as an empty string, which never matches, so null returns ""
            // without a lookup.
            if(INCountyCodeMapping.Keys.Contains(value ?? ""))
            {
                return INCountyCodeMapping[value];
            }
            else
            {
                return "";
            }
        }

        /// <summary>
        /// Removes the following suffixes from the end of a string (any order):  PR, MD, III, JR, SR, DVM, LPN
        /// </summary>
        [Syvetix.Common.XmlExecutor.Method("Removes the following suffix values (PR, MD, III, JR, SR, DVM, LPN) from the end of the string (likely a Last Name).")]
        public string RemoveNameSuffix(string value)
        {
            // Null passes straight through.
            if (value == null)
            {
                return value;
            }
            List<string> suffixes = new List<string>()
            {
                "PR", "Pr", "pr", "MD", "Md", "md", "III", "iii", "JR", "Jr", "jr","JR.", "Jr.", "jr.", "SR", "Sr", "sr", "SR.", "Sr.", "sr.", "DVM", "Dvm", "dvm", "LPN", "Lpn", "lpn"
            };

            value = value.TrimEnd();

            bool checkAgain = true;
            // The loop repeats until no suffix matches, so stacked suffixes are all removed.
            // Example: "Smith Jr MD" becomes "Smith".
            while (checkAgain)
            {
                checkAgain = false;
                foreach (var suffix in suffixes)
                {
                    // This is a plain EndsWith with no word-boundary check, so endings inside a
                    // word are removed too. Example: "Shapr" loses its "pr" and becomes "Sha".
                    if (value.EndsWith(suffix))
                    {
                        value = value.Substring(0, value.Length - suffix.Length).TrimEnd();
                        checkAgain = true;
                    }
                }
            }


            return value;
        }

        [Syvetix.Common.XmlExecutor.LoopingMethod("Retrieves only the submitter company data provider for placement on the stack.", LoopingMethod.AvailableFieldType.Submitter)]
        public IEnumerable<Dictionary<string, object>> ForEachSubmitter()
        {
            return dataProvider.Submitter;
        }

        [Syvetix.Common.XmlExecutor.LoopingMethod("Retrieves only the submitter company data provider for placement on the stack along with the associated state information for the state specified.", LoopingMethod.AvailableFieldType.StateSubmitter)]
        public IEnumerable<Dictionary<string, object>> ForEachStateSubmitter(string State)
        {
            return dataProvider.SubmitterForState(State);
        }

        [Syvetix.Common.XmlExecutor.LoopingMethod("Retrieves only the submitter company data provider for placement on the stack along with the associated canadian information.", LoopingMethod.AvailableFieldType.CanadaSubmitter)]
        public IEnumerable<Dictionary<string, object>> ForEachCanadaSubmitter()
        {
            return dataProvider.SubmitterForCanada;
        }

        [Syvetix.Common.XmlExecutor.LoopingMethod("Retrieves only the submitter company data provider for placement on the stack along with the associated state and local information for the state and locality specified.", LoopingMethod.AvailableFieldType.LocalSubmitter)]
        public IEnumerable<Dictionary<string, object>> ForEachLocalSubmitter(string State, string LocalCode)
        {
            return dataProvider.SubmitterForLocal(State, LocalCode);
        }

        [Syvetix.Common.XmlExecutor.LoopingMethod("Retrieves all of the companies in the data provider for placement on the stack.", LoopingMethod.AvailableFieldType.Company)]
        public IEnumerable<Dictionary<string, object>> ForEachCompany()
        {
            return dataProvider.Companies;
        }

        /// <summary>
        /// Retrieves all of the canadian companies in the data provider for placement on the stack.
        /// </summary>
        [Syvetix.Common.XmlExecutor.LoopingMethod("Retrieves all of the canadian companies in the data provider for placement on the stack.", LoopingMethod.AvailableFieldType.Canada)]
        public IEnumerable<Dictionary<string, object>> ForEachCanadaCompany()
        {
            return dataProvider.CompaniesForCanada;
        }

        [Syvetix.Common.XmlExecutor.LoopingMethod("Retrieves all of the companies with 941 data in the data provider for placement on the stack.", LoopingMethod.AvailableFieldType.Company)]
        public virtual IEnumerable<Dictionary<string, object>> ForEach941Company()
        {
            // Only companies that carry a Total941Wages column are yielded; the value itself is
            // not checked.
            foreach (var company in dataProvider.Companies)
            {
                //we only care about companies that have 941 data
                if (company.ContainsKey("Total941Wages"))
                {
                    yield return company;
                }
            }
        }

        [Syvetix.Common.XmlExecutor.LoopingMethod("Retrieves all of the companies with 940 data in the data provider for placement on the stack.", LoopingMethod.AvailableFieldType.Company)]
        public IEnumerable<Dictionary<string, object>> ForEach940Company()
        {
            // Only companies that carry a TotalPayments column are yielded; the value itself is
            // not checked.
            foreach (var company in dataProvider.Companies)
            {
                //we only care about companies that have 940 data
                if (company.ContainsKey("TotalPayments"))
                {
                    yield return company;
                }
            }
        }
        
        [Syvetix.Common.XmlExecutor.LoopingMethod("Retrieves all of the 940 state credit reduction information for the current company for placement on the stack.", LoopingMethod.AvailableFieldType.Company940StateCreditReduction)]
        public IEnumerable<Dictionary<string, object>> ForEach940StateCreditReduction()
        {
            return dataProvider.Company940StateCreditReductions(GetString("CompanyID"));
        }
        
        [Syvetix.Common.XmlExecutor.LoopingMethod("Retrieves all of the 940 schedule R information for the current company for placement on the stack.", LoopingMethod.AvailableFieldType.Company940ScheduleR)]
        public IEnumerable<Dictionary<string, object>> ForEach940ScheduleR()
        {
            return dataProvider.Company940ScheduleRs(GetString("CompanyID"));
        }
        
        [Syvetix.Common.XmlExecutor.LoopingMethod("Retrieves all of the companies in the data provider for placement on the stack along with the associated state information for the state specified.", LoopingMethod.AvailableFieldType.StateCompany)]
        public IEnumerable<Dictionary<string, object>> ForEachStateCompany(string State)
        {
            return dataProvider.CompaniesForState(State);
        }

        [Syvetix.Common.XmlExecutor.LoopingMethod("Retrieves all of the companies in the data provider for placement on the stack along with the associated state and local information for the state and local code specified.", LoopingMethod.AvailableFieldType.LocalCompany)]
        public IEnumerable<Dictionary<string, object>> ForEachLocalCompany(string State, string LocalCode)
        {
            return dataProvider.CompaniesForLocal(State, LocalCode);
        }

        [Syvetix.Common.XmlExecutor.LoopingMethod("Retrieves all of the employees in the data provider for placement on the stack.", LoopingMethod.AvailableFieldType.Employee)]
        public IEnumerable<Dictionary<string, object>> ForEachEmployee()
        {
            return dataProvider.Employees(GetString("CompanyID"));
        }

        [Syvetix.Common.XmlExecutor.LoopingMethod("Retrieves all of the employees with federal info in the data provider for placement on the stack.", LoopingMethod.AvailableFieldType.Employee)]
        public IEnumerable<Dictionary<string, object>> ForEachFederalEmployee()
        {
            return dataProvider.FederalEmployees(GetString("CompanyID"));
        }

        [Syvetix.Common.XmlExecutor.LoopingMethod("Retrieves all of the new hire employees in the data provider for that have hire/rehire dates that fall within the reporting dates.", LoopingMethod.AvailableFieldType.Employee)]
        public IEnumerable<Dictionary<string, object>> ForEachNewHireEmployee(DateTime StartDate, DateTime EndDate)
        {
            return LoopingMethodHelper.ForEachNewHireEmployee(dataProvider, GetString("CompanyID"), StartDate, EndDate);
        }

        [Syvetix.Common.XmlExecutor.LoopingMethod("Retrieves all of the employees with state info in the state specified in the data provider for placement on the stack.", LoopingMethod.AvailableFieldType.StateEmployee)]
        public IEnumerable<Dictionary<string, object>> ForEachStateEmployee(string State, string WorksiteID = null)
        {
            foreach (var data in dataProvider.EmployeesForState(GetString("CompanyID"), State))
            {
                // An empty WorksiteID means no filter. Otherwise the match is on the worksite's
                // string form.
                if (string.IsNullOrEmpty(WorksiteID) || (data.ContainsKey("WorksiteID") && data["WorksiteID"] != null && data["WorksiteID"].ToString() == WorksiteID))
                {
                    yield return data;
                }
            }
        }

        /// <summary>
        /// Retrieves data for each state that an employee has info for in the data provider for placement on the stack.
        /// </summary>
        [Syvetix.Common.XmlExecutor.LoopingMethod("Retrieves data for each state that an employee has info for in the data provider for placement on the stack.", LoopingMethod.AvailableFieldType.StateEmployee)]
        public IEnumerable<Dictionary<string, object>> ForEachStateForEmployee(string State)
        {
            return dataProvider.EmployeeForState(GetString("CompanyID"), GetString("EmployeeID"), State);
        }

        [Syvetix.Common.XmlExecutor.LoopingMethod("Retrieves all of the employees with state and local info in the state and local reporting jurisdiction specified in the data provider for placement on the stack.", LoopingMethod.AvailableFieldType.LocalEmployee)]
        public IEnumerable<Dictionary<string, object>> ForEachLocalEmployee(string State, string LocalCode, string MunicipalityCode, string WorksiteID = null)
        {
            foreach (var data in dataProvider.EmployeesForLocal(GetString("CompanyID"), State, LocalCode, MunicipalityCode))
            {
                // An empty WorksiteID means no filter. Otherwise only rows whose WorksiteID string
                // matches are yielded.
                if (string.IsNullOrEmpty(WorksiteID) || (data.ContainsKey("WorksiteID") && data["WorksiteID"] != null && data["WorksiteID"].ToString() == WorksiteID))
                {
                    yield return data;
                }
            }
        }

        [Syvetix.Common.XmlExecutor.LoopingMethod("Retrieves all of the employees with state and local other info in the state and local reporting jurisdiction specified in the data provider for placement on the stack.", LoopingMethod.AvailableFieldType.LocalOtherEmployee)]
        public IEnumerable<Dictionary<string, object>> ForEachLocalOtherEmployee(string State, string LocalCode, string MunicipalityCode, string TaxType, string WorksiteID = null)
        {
            foreach (var data in dataProvider.EmployeesForLocalOther(GetString("CompanyID"), State, LocalCode, MunicipalityCode, TaxType))
            {
                // An empty WorksiteID means no filter. Otherwise only rows whose WorksiteID string
                // matches are yielded.
                if (string.IsNullOrEmpty(WorksiteID) || (data.ContainsKey("WorksiteID") && data["WorksiteID"] != null && data["WorksiteID"].ToString() == WorksiteID))
                {
                    yield return data;
                }
            }
        }

        [Syvetix.Common.XmlExecutor.LoopingMethod("Retrieves all of the employees with state and local info in PA (except Philadelphia because it is exempt from Act 32) in the data provider for placement on the stack (should be used for monthly combined PA Act 32 reports).", LoopingMethod.AvailableFieldType.LocalEmployee)]
        public IEnumerable<Dictionary<string, object>> ForEachLocalCombinedPaAct32Employee(string LocalCode, string MunicipalityCode, string WorksiteID = null)
        {
            return LoopingMethodHelper.ForEachLocalCombinedPaAct32Employee(dataProvider, GetString("CompanyID"), LocalCode, MunicipalityCode, WorksiteID);
        }

        [Syvetix.Common.XmlExecutor.LoopingMethod("Retrieves all of the employees with state and local info in PA (except Philadelphia because it is exempt from Act 32) in the data provider for placement on the stack (should be used for monthly combined PA Act 32 reports).", LoopingMethod.AvailableFieldType.LocalEmployee)]
        public IEnumerable<Dictionary<string, object>> ForEachLocalCombinedPaAct32Employee2(string LocalCode, string MunicipalityCode, string WorksiteID = null)
        {
            return LoopingMethodHelper.ForEachLocalCombinedPaAct32Employee2(dataProvider, GetString("CompanyID"), LocalCode, MunicipalityCode, WorksiteID);
        }

        [Syvetix.Common.XmlExecutor.LoopingMethod("Retrieves all of the employees with state and local other info in PA (except Philadelphia because it is exempt from Act 32) in the data provider for placement on the stack (should be used for monthly combined PA Act 32 reports).", LoopingMethod.AvailableFieldType.LocalOtherEmployee)]
        public IEnumerable<Dictionary<string, object>> ForEachLocalOtherCombinedPaAct32Employee2(string LocalCode, string MunicipalityCode, string TaxType, string WorksiteID = null)
        {
            return LoopingMethodHelper.ForEachLocalOtherCombinedPaAct32Employee2(dataProvider, GetString("CompanyID"), LocalCode, MunicipalityCode, TaxType, WorksiteID);
        }
        
        [Syvetix.Common.XmlExecutor.LoopingMethod("Retrieves all of the employees with state and local other info in PA (except Philadelphia because it is exempt from Act 32) in the data provider for placement on the stack (should be used for monthly combined PA Act 32 reports).", LoopingMethod.AvailableFieldType.LocalOtherEmployee)]
        public IEnumerable<Dictionary<string, object>> ForEachLocalOtherCombinedPaAct32Employee(string LocalCode, string MunicipalityCode, string TaxType, string WorksiteID = null)
        {
            return LoopingMethodHelper.ForEachLocalOtherCombinedPaAct32Employee(dataProvider, GetString("CompanyID"), LocalCode, MunicipalityCode, TaxType, WorksiteID);
        }

        [Syvetix.Common.XmlExecutor.LoopingMethod("Retrieves data for each NY Unemployment-Withholding filing.  This is special because itneeds to accomodate Locals in NY but only return on record the state with the sum of the local columnsin that single record.", LoopingMethod.AvailableFieldType.StateEmployee)]
        public IEnumerable<Dictionary<string, object>> ForEachSpecialForNyUnemploymentWithholding()
        {
            return LoopingMethodHelper.ForEachSpecialForNyUnemploymentWithholding(dataProvider, GetString("CompanyID"));
        }

        [Syvetix.Common.XmlExecutor.LoopingMethod("Retrieves data for each employee for an Annual State Withholding filing that includes local rows.  This is special because it needs " +
            "to accomodate multiple locals in the state, as well as locals the state when there is no state withholding information (due to reciprocity.", LoopingMethod.AvailableFieldType.LocalEmployee)]
        public IEnumerable<Dictionary<string, object>> ForEachSpecialStateAnnualWithholdingWithLocalInfo(string State, string LocalCode = null)
        {
            //remember in the spec to change the state code to a "" so you get all locals that DO exist on the LIR table.
            return LoopingMethodHelper.ForEachSpecialStateAnnualWithholdingWithLocalInfo(dataProvider, GetString("CompanyID"), State, LocalCode);
        }

        [Syvetix.Common.XmlExecutor.LoopingMethod("Returns data needed to proper fill OH-Cincinatti spec.  This efile needs OH and KY locals with a special code for each local.", LoopingMethod.AvailableFieldType.LocalEmployee)]
        public IEnumerable<Dictionary<string, object>> ForEachSpecialCincinnatiAnnualWithholdingWithLocalInfo()
        {
            return LoopingMethodHelper.ForEachSpecialCincinnatiAnnualWithholdingWithLocalInfo(dataProvider, GetString("CompanyID"));
        }

        [Syvetix.Common.XmlExecutor.LoopingMethod("Retrieves data for each local that an employee has info for in the data provider for placement on the stack.", LoopingMethod.AvailableFieldType.LocalEmployee)]
        public IEnumerable<Dictionary<string, object>> ForEachLocalForEmployee(string State, string LocalCode, string MunicipalityCode)
        {
            return dataProvider.EmployeeForLocal(GetString("CompanyID"), GetString("EmployeeID"), State, LocalCode, MunicipalityCode);
        }

        /// <summary>
        /// Gets a tax liability by jurisdiction and type.
        /// </summary>
        [Syvetix.Common.XmlExecutor.LoopingMethod("Retrieves all of the Tax Liabilities in the data provider for placement on the stack.", LoopingMethod.AvailableFieldType.LiabilityPaymentHistory)]
        public IEnumerable<Dictionary<string, object>> ForEachTaxLiability(string Jurisdiction, string Type)
        {
            return dataProvider.Liabilities(GetString("CompanyID"), Jurisdiction, Type, null);
        }

        private class LiabilityKey : IEquatable<LiabilityKey>
        {
            public DateTime LiabilityDate { get; set; }
            public string Jurisdiction { get; set; }
            public string Type { get; set; }
            public string SubType { get; set; }

            public bool Equals(LiabilityKey other)
            {
                if(other == null)
                {
                    return false;
                }

                // Only the calendar date is compared, so time of day is ignored for equality.
                if(DateTime.Equals(this.LiabilityDate.Date, other.LiabilityDate.Date)
                    && string.Equals(this.Jurisdiction, other.Jurisdiction)
                    && string.Equals(this.Type, other.Type)
                    && string.Equals(this.SubType, other.SubType))
                {
                    return true;
                }
                else
                {
                    return false;
                }
                
            }

            public override bool Equals(object obj)
            {
                if (obj == null || (!(obj is LiabilityKey)))
                {
                    return false;
                }

                LiabilityKey other = (LiabilityKey)obj;

                return this.Equals(other);
            }

            public override int GetHashCode()
            {
                // The hash comes from ToString, which formats the date without its time, as Equals
                // compares it.
                return this.ToString().GetHashCode();
            }

            public override string ToString()
            {
                return string.Format("LiabilityDate:{0}, Jurisdiction:{1}, Type:{2}, SubType{3}", this.LiabilityDate.Date, this.Jurisdiction, this.Type, this.SubType);
            }

        }

        private class CompanyEmployeeStateKey : IEquatable<CompanyEmployeeStateKey>
        {
            public string CompanyID { get; set; }
            public string EmployeeID { get; set; }
            public string State { get; set; }

            public override string ToString()
            {
                return string.Format("C:{0} E:{1} S:{2}", CompanyID, EmployeeID, State);
            }

            public override int GetHashCode()
            {
                // Hash and equality both use the three IDs, so keys with the same company,
                // employee and state collide as intended.
                return ToString().GetHashCode();
            }

            public override bool Equals(object obj)
            {
                return obj is CompanyEmployeeStateKey && Equals((CompanyEmployeeStateKey)obj);
            }

            public bool Equals(CompanyEmployeeStateKey other)
            {
                // A null other throws here; the object overload guards against null with the is
                // check.
                return CompanyID == other.CompanyID && EmployeeID == other.EmployeeID && State == other.State;
            }
        }

        /// <summary>
        /// Gets a tax liability by jurisdiction, type, and sub type and the payment made for that given liability.
        /// </summary>
        [Syvetix.Common.XmlExecutor.LoopingMethod("Retrieves all of the Tax Liabilities and the payment history amount made for that same liability date.", LoopingMethod.AvailableFieldType.LiabilityPaymentHistory)]
        public IEnumerable<Dictionary<string, object>> ForEachTaxLiabilityOrPaymentHistory(string Jurisdiction, string Type, string SubType)
        {

            // Liabilities and payments are matched on liability date (day only), jurisdiction,
            // type and subtype. Each key yields one row.
            Dictionary<LiabilityKey, Dictionary<string, object>> returnRows = new Dictionary<LiabilityKey, Dictionary<string, object>>();

            //Loop through copies of the liabilities (the provider's rows stay as they are)
            foreach (var data in dataProvider.Liabilities(GetString("CompanyID"), Jurisdiction, Type, SubType).Select(r => new Dictionary<string, object>(r)))
            {
                // Only positive liabilities take part. Zero or negative rows are dropped before
                // keying.
                if(data.GetDecimal("LiabilityAmount") <= 0 )
                {
                    continue;
                }

                var liabilityDate = (DateTime)data["LiabilityDate"];
                var jursidiction = data.GetString("Jurisdiction");
                var type = data.GetString("Type");
                var subtype = data.GetString("SubType");

                decimal paymentAmount = 0;
                DateTime? paidThroughDate = null;
                DateTime? paymentDate = null;

                // Payment columns are added with empty defaults so every returned row has the same
                // column set, whether or not a payment matches it. Add throws if the provider row
                // already holds one of these keys.
                data.Add("PaymentAmount", paymentAmount);
                data.Add("LiabilityPaidThroughDate", paidThroughDate);
                data.Add("PaymentDate", paymentDate);

                var key = new LiabilityKey() { LiabilityDate = liabilityDate, Jurisdiction = jursidiction, Type = type, SubType = subtype };

                // Add throws if two positive liabilities share the same day, jurisdiction, type
                // and subtype.
                returnRows.Add(key,data);
            }

            var payments = dataProvider.PaymentHistories(GetString("CompanyID"), Jurisdiction, Type, SubType).Select(r => new Dictionary<string, object>(r));

            foreach (var data in payments)
            {
                var paymentAmount = data.GetDecimal("PaymentAmount");

                if (paymentAmount <= 0 )
                {
                    continue;
                }

                // A payment keys on its paid-through date, so it merges into the liability whose
                // LiabilityDate falls on that same day.
                var liabilityDate = (DateTime)data["LiabilityPaidThroughDate"];
                var paymentDate = (DateTime)data["PaymentDate"];
                var jursidiction = data.GetString("Jurisdiction");
                var type = data.GetString("Type");
                var subtype = data.GetString("SubType");


                LiabilityKey key = new LiabilityKey() { LiabilityDate = liabilityDate, Jurisdiction = jursidiction, Type = type, SubType = subtype };

                // If several payments match one liability, the last one overwrites the payment
                // columns; amounts are not summed.
                if (returnRows.ContainsKey(key))
                {
                    var row = returnRows[key];

                    row["PaymentAmount"] = paymentAmount;
                    row["LiabilityPaidThroughDate"] = liabilityDate;
                    row["PaymentDate"] = paymentDate;

                }
                else
                {
                    // A payment with no matching liability becomes its own row with zeroed
                    // liability columns and a null LiabilityDate, so specs must handle null dates.
                    decimal liabilityAmount = 0;
                    decimal subjectWages = 0;
                    DateTime? dateOfLiability = null;

                    data["LiabilityAmount"] = liabilityAmount;
                    data["SubjectWages"] = subjectWages;
                    data["LiabilityDate"] = dateOfLiability;

                    // Add throws if a second unmatched payment shares the key of an earlier
                    // unmatched payment.
                    returnRows.Add(key, data);
                }
            }
            // Rows come out in dictionary order, which is not guaranteed to be date order.
            return returnRows.Values;

        }

        /// <summary>
        /// Gets a tax PaymentHistory by jurisdiction, type, and sub type.
        /// </summary>
        [Syvetix.Common.XmlExecutor.LoopingMethod("Retrieves all of the previous payments made in the data provider for placement on the stack.", LoopingMethod.AvailableFieldType.LiabilityPaymentHistory)]
        public IEnumerable<Dictionary<string, object>> ForEachPaymentHistory(string Jurisdiction, string Type, string SubType)
        {
            return dataProvider.PaymentHistories(GetString("CompanyID"), Jurisdiction, Type, SubType);
        }

        /// <summary>
        /// Gets all of the US Withholding Tax Liabilities data for a given month of the quarter.
        /// </summary>
        /// <param name="Month"></param>
        [Syvetix.Common.XmlExecutor.LoopingMethod("Retrieves all of the Tax Liabilities for the US Withholding in the Month of the quarter.", LoopingMethod.AvailableFieldType.LiabilityPaymentHistory)]
        public IEnumerable<Dictionary<string, object>> ForEachMonthly941TaxLiability(int Month)
        {
            DateTime _reportingDate = GetReportingDate();

            //Month is an actual month, MUST map it to a month off a quarter
            int monthOffset = Month - 3;

            DateTime StartDate = new DateTime(_reportingDate.Year, _reportingDate.Month, 1).AddMonths(monthOffset);
            // The end is the last day of the start month: the first of the next month minus one
            // day.
            DateTime EndDate = StartDate.AddMonths(1).AddDays(-1); //Need just the month selected

            List<Dictionary<string, object>> results = new List<Dictionary<string, object>>();
            DateTime currentDate = DateTime.MinValue;

            Dictionary<string, object> currentData = new Dictionary<string, object>();

            foreach (var data in dataProvider.LiabilitiesBetweenDates(GetString("CompanyID"), "US", "Withholding", null, StartDate, EndDate))
            {
                // Rows with a missing or null date or amount are skipped rather than failing the
                // cast.
                if (data.ContainsKey("LiabilityDate") && data.ContainsKey("LiabilityAmount") && data["LiabilityDate"] != null && data["LiabilityAmount"] != null)
                {
                    // Consecutive rows with the same LiabilityDate are summed into a copy of the
                    // first row of that run. This relies on the provider returning rows ordered by
                    // date; a date that appears again later starts a new row.
                    if (currentDate == (DateTime)data["LiabilityDate"])
                    {
                        currentData["LiabilityAmount"] = (decimal)currentData["LiabilityAmount"] + (decimal)data["LiabilityAmount"];
                    }
                    else
                    {
                        currentData = new Dictionary<string, object>(data);
                        results.Add(currentData);
                    }

                    currentDate = (DateTime)data["LiabilityDate"];
                }
            }

            return results;

        }

        /// <summary>
        /// Gets a tax liability by jurisdiction, type, sub type for a specified month of the quarter
        /// </summary>
        [Syvetix.Common.XmlExecutor.LoopingMethod("Retrieves all of the Tax Liabilities for the Month of the quarter.")]
        public IEnumerable<Dictionary<string, object>> ForEachTaxLiabilityForMonthInQuarter(int Month, string Jurisdiction, string Type, string SubType)
        {
            DateTime _reportingDate = GetReportingDate();

            //Month is an actual month, MUST map it to a month off a quarter
            int monthOffset = Month - 3;

            DateTime StartDate = new DateTime(_reportingDate.Year, _reportingDate.Month, 1).AddMonths(monthOffset);
            DateTime EndDate = StartDate.AddMonths(1).AddDays(-1); //Need just the month selected

            return dataProvider.LiabilitiesBetweenDates(GetString("CompanyID"), Jurisdiction, Type, SubType, StartDate, EndDate);
        }

        /// <summary>
        /// Retrieves all of the Vendor information for the current company on the data stack.
        /// </summary>
        [Syvetix.Common.XmlExecutor.LoopingMethod("Retrieves all of the Vendor information for the current company on the data stack.", LoopingMethod.AvailableFieldType.Vendor)]
        public IEnumerable<Dictionary<string, object>> ForEachVendor()
        {
            return dataProvider.Vendors(GetString("CompanyID"));
        }

        /// <summary>
        /// Total's that can be used to validate against the COMBINED REPORTING (AnnualStateWithholding.xml) States 
        /// </summary>
        protected static Dictionary<string, string> ValidCombinedReportingStates
        {
            get
            {
                // The cache is static and shared by every creator, and it is refilled only when
                // null or empty.
                if (_validCombinedReportingStates == null || _validCombinedReportingStates.Count == 0)
                {
                    // This table is separate from StateFipsCodes, so the codes here do not follow
                    // those values. Example: CO maps to "07" here but to 08 in the FIPS table, and
                    // CT maps to "08" here but to 09 there.
                    _validCombinedReportingStates = new Dictionary<string, string>() {
                        {"AL","01"},
                        {"GA","13"},
                        {"MD","24"},
                        {"NJ","34"},
                        {"WI","55"},
                        {"AZ","04"},
                        {"HI","15"},
                        {"MA","25"},
                        {"NM","35"},
                        {"VA","51"},
                        {"AR","05"},
                        {"ID","16"},
                        {"MI","26"},
                        {"NC","37"},
                        {"CA","06"},
                        {"IN","18"},
                        {"MN","27"},
                        {"ND","38"},
                        {"CO","07"},
                        {"IA","19"},
                        {"MS","28"},
                        {"OH","39"},
                        {"CT","08"},
                        {"KS","20"},
                        {"MO","29"},
                        {"SC","45"},
                        {"DE","10"},
                        {"LA","22"},
                        {"MT","30"},
                        {"UT","49"},
                        {"DC","11"},
                        {"ME","23"},
                        {"NE","31"},
                        {"VT","50"}
                    };
                }

                return EFileCreator._validCombinedReportingStates;
            }
        }

        /// <summary>
        /// Retrieves the combined federal/state reporting states (with their codes) that have state tax withheld for the current company and 1099 type.
        /// </summary>
        /// <param name="Type">The 1099 type (ex: 1099-MISC)</param>
        [Syvetix.Common.XmlExecutor.LoopingMethod("Retrieves all of the valid Combined Federal State Program States that were reported for the current company, and type.", LoopingMethod.AvailableFieldType.Vendor)]
        public IEnumerable<Dictionary<string, object>> ForEach1099State(string Type)
        {
            IEnumerable<Dictionary<string, object>> forms;

            switch (Type)
            {
                case "1099-MISC":
                    forms = ForEach1099Misc(null);
                    break;
                case "1099-DIV":
                    forms = ForEach1099Div(null);
                    break;
                case "1099-INT":
                    forms = ForEach1099Int(null);
                    break;
                case "1099-OID":
                    forms = ForEach1099Oid(null);
                    break;
                case "1099-PATR":
                    forms = ForEach1099Patr(null);
                    break;
                case "1099-B":
                    forms = ForEach1099B(null);
                    break;
                case "1099-K":
                    forms = ForEach1099K(null);
                    break;
                case "1099-R":
                    forms = ForEach1099R(null);
                    break;
                // Unknown types yield no forms, so they yield no states.
                default:
                    forms = new List<Dictionary<string, object>>();
                    break;
            }

            //Get the valid states we can report against
            List<string> reportedStates = new List<string>();

            foreach (Dictionary<string, object> data in forms)
            {
                if (data.ContainsKey("State"))
                {
                    string state = (string)data["State"];

                    // A state is reported once, and only when it is a combined-reporting state
                    // with positive state tax withheld on at least one form.
                    if (ValidCombinedReportingStates.Keys.Contains(state)
                        && !reportedStates.Contains(state)
                        && data.ContainsKey("StateTaxWithheld")
                        && data["StateTaxWithheld"] != null)
                    {
                        decimal amount = (decimal)data["StateTaxWithheld"];
                        if (amount > 0)
                        {
                            reportedStates.Add(state);
                        }
                    }
                }
            }

            // The list keeps first-seen order, so the states come out in the order the forms were
            // read.
            foreach (var state in reportedStates)
            {
                yield return new Dictionary<string, object>
                {
                    { "State", state },
                    { "FipsCode", ValidCombinedReportingStates[state] }
                };
            }
        }
        #region Tax Implementations

        [Syvetix.Common.XmlExecutor.LoopingMethod("Retrieves all of the 1099Misc Forms in the data provider for placement on the stack.", LoopingMethod.AvailableFieldType.Filing1099Misc)]
        public IEnumerable<Dictionary<string, object>> ForEach1099Misc(string State)
        {
            return LoopingMethodHelper.ForEach1099Misc(dataProvider, GetString("CompanyID"), State);
        }

        
        [Syvetix.Common.XmlExecutor.LoopingMethod("Retrieves all of the 1099Div Forms in the data provider for placement on the stack.", LoopingMethod.AvailableFieldType.Filing1099Div)]
        public IEnumerable<Dictionary<string, object>> ForEach1099Div(string State)
        {
            return LoopingMethodHelper.ForEach1099Div(dataProvider, GetString("CompanyID"), State);
        }

        
        [Syvetix.Common.XmlExecutor.LoopingMethod("Retrieves all of the 1099Int Forms in the data provider for placement on the stack.", LoopingMethod.AvailableFieldType.Filing1099Int)]
        public IEnumerable<Dictionary<string, object>> ForEach1099Int(string State)
        {
            return LoopingMethodHelper.ForEach1099Int(dataProvider, GetString("CompanyID"), State);
        }

        
        [Syvetix.Common.XmlExecutor.LoopingMethod("Retrieves all of the 1099Oid Forms in the data provider for placement on the stack.", LoopingMethod.AvailableFieldType.Filing1099Oid)]
        public IEnumerable<Dictionary<string, object>> ForEach1099Oid(string State)
        {
            return LoopingMethodHelper.ForEach1099Oid(dataProvider, GetString("CompanyID"), State);
        }

        
        [Syvetix.Common.XmlExecutor.LoopingMethod("Retrieves all of the 1099Patr Forms in the data provider for placement on the stack.", LoopingMethod.AvailableFieldType.Filing1099Patr)]
        public IEnumerable<Dictionary<string, object>> ForEach1099Patr(string State)
        {
            return LoopingMethodHelper.ForEach1099Patr(dataProvider, GetString("CompanyID"), State);
        }

        [Syvetix.Common.XmlExecutor.LoopingMethod("Retrieves all of the 1099B Forms in the data provider for placement on the stack.", LoopingMethod.AvailableFieldType.Filing1099B)]
        public IEnumerable<Dictionary<string, object>> ForEach1099B(string State)
        {
            return LoopingMethodHelper.ForEach1099B(dataProvider, GetString("CompanyID"), State);
        }

        
        [Syvetix.Common.XmlExecutor.LoopingMethod("Retrieves all of the 1099R Forms in the data provider for placement on the stack.", LoopingMethod.AvailableFieldType.Filing1099R)]
        public IEnumerable<Dictionary<string, object>> ForEach1099R(string State)
        {
            return LoopingMethodHelper.ForEach1099R(dataProvider, GetString("CompanyID"), State);
        }

        
        [Syvetix.Common.XmlExecutor.LoopingMethod("Retrieves all of the 1099S Forms in the data provider for placement on the stack.", LoopingMethod.AvailableFieldType.Filing1099S)]
        public IEnumerable<Dictionary<string, object>> ForEach1099S()
        {
            return LoopingMethodHelper.ForEach1099S(dataProvider, GetString("CompanyID"));
        }

        
        [Syvetix.Common.XmlExecutor.LoopingMethod("Retrieves all of the 1099C Forms in the data provider for placement on the stack.", LoopingMethod.AvailableFieldType.Filing1099C)]
        public IEnumerable<Dictionary<string, object>> ForEach1099C()
        {
            return LoopingMethodHelper.ForEach1099C(dataProvider, GetString("CompanyID"));
        }

        
        [Syvetix.Common.XmlExecutor.LoopingMethod("Retrieves all of the 1099K Forms in the data provider for placement on the stack.", LoopingMethod.AvailableFieldType.Filing1099K)]
        public IEnumerable<Dictionary<string, object>> ForEach1099K(string State)
        {
            return LoopingMethodHelper.ForEach1099K(dataProvider, GetString("CompanyID"), State);
        }

        
        [Syvetix.Common.XmlExecutor.LoopingMethod("Retrieves all of the 1098C Forms in the data provider for placement on the stack.", LoopingMethod.AvailableFieldType.Filing1098)]
        public IEnumerable<Dictionary<string, object>> ForEach1098()
        {
            return LoopingMethodHelper.ForEach1098(dataProvider, GetString("CompanyID"));
        }

        
        [Syvetix.Common.XmlExecutor.LoopingMethod("Retrieves all of the 1098C Forms in the data provider for placement on the stack.", LoopingMethod.AvailableFieldType.Filing1098C)]
        public IEnumerable<Dictionary<string, object>> ForEach1098C()
        {
            return LoopingMethodHelper.ForEach1098C(dataProvider, GetString("CompanyID"));
        }

        
        [Syvetix.Common.XmlExecutor.LoopingMethod("Retrieves all of the 1098E Forms in the data provider for placement on the stack.", LoopingMethod.AvailableFieldType.Filing1098E)]
        public IEnumerable<Dictionary<string, object>> ForEach1098E()
        {
            return LoopingMethodHelper.ForEach1098E(dataProvider, GetString("CompanyID"));
        }

        
        [Syvetix.Common.XmlExecutor.LoopingMethod("Retrieves all of the 1098T Forms in the data provider for placement on the stack.", LoopingMethod.AvailableFieldType.Filing1098T)]
        public IEnumerable<Dictionary<string, object>> ForEach1098T()
        {
            return LoopingMethodHelper.ForEach1098T(dataProvider, GetString("CompanyID"));
        }

        
        [Syvetix.Common.XmlExecutor.LoopingMethod("Retrieves all of the W2G Forms in the data provider for placement on the stack.", LoopingMethod.AvailableFieldType.FilingW2G)]
        public IEnumerable<Dictionary<string, object>> ForEachW2G(string State)
        {
            return LoopingMethodHelper.ForEachW2G(dataProvider, GetString("CompanyID"), State);
        }

        
        [Syvetix.Common.XmlExecutor.LoopingMethod("Retrieves all of the 1042S Forms in the data provider for placement on the stack.", LoopingMethod.AvailableFieldType.Filing1042S)]
        public IEnumerable<Dictionary<string, object>> ForEach1042S()
        {
            return LoopingMethodHelper.ForEach1042S(dataProvider, GetString("CompanyID"));
        }
        #endregion Tax Implementations
        #region Canada Tax Implementations

        
        [Syvetix.Common.XmlExecutor.LoopingMethod("Retrieves all of the Canadian T4 information for the current company on the stack.", LoopingMethod.AvailableFieldType.RecipientT4)]
        public IEnumerable<Dictionary<string, object>> ForEachCanadaT4()
        {
            return LoopingMethodHelper.ForEachCanadaT4(dataProvider, GetString("CompanyID"));
        }

        
        [Syvetix.Common.XmlExecutor.LoopingMethod("Retrieves all of the Canadian T4A information for the current company on the stack.", LoopingMethod.AvailableFieldType.RecipientT4A)]
        public IEnumerable<Dictionary<string, object>> ForEachCanadaT4A()
        {
            return LoopingMethodHelper.ForEachCanadaT4A(dataProvider, GetString("CompanyID"));
        }

        
        [Syvetix.Common.XmlExecutor.LoopingMethod("Retrieves all of the Canadian T5 information for the current company on the stack.", LoopingMethod.AvailableFieldType.RecipientT5)]
        public IEnumerable<Dictionary<string, object>> ForEachCanadaT5()
        {
            return LoopingMethodHelper.ForEachCanadaT5(dataProvider, GetString("CompanyID"));
        }

        /// <summary>
        /// Retrieves all of the Worksite information for the current company on the data stack.
        /// </summary>
        [Syvetix.Common.XmlExecutor.LoopingMethod("Retrieves all of the Worksite information for the current company on the data stack.", LoopingMethod.AvailableFieldType.Worksite)]
        public IEnumerable<Dictionary<string, object>> ForEachWorksite()
        {
            return dataProvider.Worksites(GetString("CompanyID"));
        }

        /// <summary>
        /// Works just like the ForEachWorksite but it checks to see if there are any values in the 2 employee columns payed per Act 32.
        /// </summary>
        [Syvetix.Common.XmlExecutor.LoopingMethod("Retrieves all of the Worksite information for the current company on the data stack only if the workspace has employees with positive values in the specified columns", 
            LoopingMethod.AvailableFieldType.Worksite)]
        public IEnumerable<Dictionary<string, object>> ForEachPAAct32Worksite(string NumericEmployeeColumnToCheckFor1, string NumericEmployeeColumnToCheckFor2, string OnlyIncludeWorksitesWithLocalCode)
        {
            return LoopingMethodHelper.ForEachPAAct32Worksite(dataProvider, GetString("CompanyID"), NumericEmployeeColumnToCheckFor1, NumericEmployeeColumnToCheckFor2, OnlyIncludeWorksitesWithLocalCode);
        }
        
        /// <summary>
        /// Works just like the ForEachWorksite but it checks to see if there are any values in the 2 employee columns payed per Act 32.
        /// </summary>
        [Syvetix.Common.XmlExecutor.LoopingMethod("Retrieves all of the Worksite information for the current company on the data stack only if the workspace has employees with positive values in the specified columns",
            LoopingMethod.AvailableFieldType.Worksite)]
        public IEnumerable<Dictionary<string, object>> ForEachPAAct32Worksite2(string NumericEmployeeColumnToCheckFor1, string NumericEmployeeColumnToCheckFor2, string OnlyIncludeWorksitesWithLocalCode)
        {
            return LoopingMethodHelper.ForEachPAAct32Worksite2(dataProvider, GetString("CompanyID"), NumericEmployeeColumnToCheckFor1, NumericEmployeeColumnToCheckFor2, OnlyIncludeWorksitesWithLocalCode);
        }

        /// <summary>
        /// Works just like the ForEachPAAct32Worksite but it checks the TaxType of the LST (PA Act32 is LST, NY MCTMT is LST, Berea OH is a Tax) when determining if the worksite has values.
        /// </summary>
        [Syvetix.Common.XmlExecutor.LoopingMethod("Retrieves all of the Worksite information for the current company on the data stack only if the workspace has employees with positive values in the specified columns",
            LoopingMethod.AvailableFieldType.Worksite)]
        public IEnumerable<Dictionary<string, object>> ForEachPALSTWorksite(string NumericEmployeeColumnToCheckFor1, string NumericEmployeeColumnToCheckFor2, string OnlyIncludeWorksitesWithLocalCode, string OnlyIncludeWorksitesWithTaxType)
        {
            return LoopingMethodHelper.ForEachPALSTWorksite(dataProvider, GetString("CompanyID"), NumericEmployeeColumnToCheckFor1, NumericEmployeeColumnToCheckFor2, OnlyIncludeWorksitesWithLocalCode, OnlyIncludeWorksitesWithTaxType);
        }

        /// <summary>
        /// Returns the total number of companies in this file.
        /// </summary>
        [Syvetix.Common.XmlExecutor.Method("Returns the total number of companies in the file.")]
        public int TotalCompanies()
        {
            return dataProvider.TotalCompanies();
        }
        private Dictionary<string, string> GaCreditCodes
        {
            get
            {
                // The table is filled only while empty. Because the field starts non-null, the
                // first read populates it and later reads reuse it.
                if (_gaCreditCodes != null && _gaCreditCodes.Count < 1)
                {
                    _gaCreditCodes.Add("Clean Energy Credit", "CLNNRGCRD");
                    _gaCreditCodes.Add("Film Credit", "FLMTAXCRD");
                    _gaCreditCodes.Add("Headquarters Credit", "HDQTRSCRD");
                    _gaCreditCodes.Add("Job Tax Credit", "JOBTAXCRD");
                    _gaCreditCodes.Add("Quality Jobs Tax Credit", "QLJOBSCRD");
                    _gaCreditCodes.Add("Research Tax Credit", "RSCHTXCRD");
                }

                return _gaCreditCodes;
            }
        }

        /// <summary>
        /// Returns the code of the bext GA special liability credit for the given month
        /// </summary>
        [Syvetix.Common.XmlExecutor.JurisdictionAttribute("US-GA")]
        [Syvetix.Common.XmlExecutor.Method("Returns the code of the largest GA special liability credit for the month of the quarter (if you want second best pass Index = 2")]
        public string GaBestCreditCode(int Month, int Index = 1)
        {
            // Only the top two credits can be asked for, because Index is limited to 1 or 2.
            if (Index <= 0 || Index > 2)
            {
                Errors.Add(new EFPError("You passed an invalid value for Index.  This is a 1 based index.  You must pass either a 1 or a 2", EFPErrorType.Message, EFPErrorSeverity.Error, GetString("CompanyID"), GetString("EmployeeID"), GetFriendlyCompanyName(), null, null, 5003));

                return string.Empty;
            }

            Dictionary<string, decimal> values = new Dictionary<string, decimal>();

            string jurisdiction = "US-GA";
            string type = "Withholding";

            DateTime _reportingDate = GetReportingDate();

            //Month is an actual month, MUST map it to a month off a quarter
            int monthOffset = Month - 3;

            DateTime StartDate = new DateTime(_reportingDate.Year, _reportingDate.Month, 1).AddMonths(monthOffset);
            DateTime EndDate = StartDate.AddMonths(1).AddDays(-1); //Need just the month selected

            // There are six credit subtypes, so indexes 1 and 2 always exist in the sorted array.
            // Credits are negative liabilities (as the GA totaler reads them), so each is negated
            // and the largest credit sorts first.
            foreach (var key in GaCreditCodes.Keys)
            {
                values.Add(key, -dataProvider.TotalLiabilityBetweenDates(GetString("CompanyID"), jurisdiction, type, key, StartDate, EndDate));
            }

            // Sorting is by amount, largest first. Ties keep dictionary order, which is the
            // insertion order of GaCreditCodes.
            var value = values.OrderByDescending(a => a.Value).ToArray()[Index - 1].Value;
            var code = values.OrderByDescending(a => a.Value).ToArray()[Index - 1].Key;

            // If the chosen credit total is zero, nothing is reported, so the code is blank.
            if (value != 0)
            {
                return GaCreditCodes[ code];
            }
            else
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Returns the amount of the bext GA special liability credit for the given month
        /// </summary>
        [Syvetix.Common.XmlExecutor.JurisdictionAttribute("US-GA")]
        [Syvetix.Common.XmlExecutor.Method("Returns the amount of the largest GA special liability credit for the month of the quarter (if you want second best pass Index = 2")]
        public decimal GaTotalBestCreditAmount(int Month, int Index = 1)
        {
            if (Index <= 0 || Index > 2)
            {
                Errors.Add(new EFPError("You passed an invalid value for Index.  This is a 1 based index.  You must pass either a 1 or a 2", EFPErrorType.Message, EFPErrorSeverity.Error, GetString("CompanyID"), GetString("EmployeeID"), GetFriendlyCompanyName(), null, null, 5003));

                return 0;
            }

            Dictionary<string, decimal> values = new Dictionary<string, decimal>();

            string jurisdiction = "US-GA";
            string type = "Withholding";

            DateTime _reportingDate = GetReportingDate();

            //Month is an actual month, MUST map it to a month off a quarter
            int monthOffset = Month - 3;

            DateTime StartDate = new DateTime(_reportingDate.Year, _reportingDate.Month, 1).AddMonths(monthOffset);
            DateTime EndDate = StartDate.AddMonths(1).AddDays(-1); //Need just the month selected

            // Credits are negative liabilities (as the GA totaler reads them), so each is negated
            // and the largest credit sorts first.
            foreach (var key in GaCreditCodes.Keys)
            {
                values.Add(key, -dataProvider.TotalLiabilityBetweenDates(GetString("CompanyID"), jurisdiction, type, key, StartDate, EndDate));
            }

            var value = values.OrderByDescending(a => a.Value).ToArray()[Index - 1].Value;

            return value;
        }

        /// <summary>
        /// Gets the total tax liability for a given jurisdiction, type, and subtype 
        /// for a given month off a quarter.
        /// </summary>
        [Syvetix.Common.XmlExecutor.TextMethod]
        [Syvetix.Common.XmlExecutor.Method("Returns the total tax liability for the jur/type/subtype in the Month of the quarter.")]
        public decimal TotalMonthlyTaxLiabilityInQuarter(int Month, string Jurisdiction, string Type, string SubType)
        {
            DateTime _reportingDate = GetReportingDate();

            //Month is an actual month, MUST map it to a month off a quarter
            int monthOffset = Month - 3;

            DateTime StartDate = new DateTime(_reportingDate.Year, _reportingDate.Month, 1).AddMonths(monthOffset);
            DateTime EndDate = StartDate.AddMonths(1).AddDays(-1); //Need just the month selected

            return dataProvider.TotalLiabilityBetweenDates(GetString("CompanyID"), Jurisdiction, Type, SubType, StartDate, EndDate);
        }

        /// <summary>
        /// Gets the total payment history for a given jurisdiction, type, and subtype 
        /// for a given month off a quarter.
        /// </summary>
        [Syvetix.Common.XmlExecutor.TextMethod]
        [Syvetix.Common.XmlExecutor.Method("Returns the total payment history for the jur/type/subtype in the Month of the quarter.")]
        public decimal TotalMonthlyPaymentHistoryInQuarter(int Month, string Jurisdiction, string Type, string SubType)
        {
            DateTime _reportingDate = GetReportingDate();

            //Month is an actual month, MUST map it to a month off a quarter
            int monthOffset = Month - 3;

            DateTime StartDate = new DateTime(_reportingDate.Year, _reportingDate.Month, 1).AddMonths(monthOffset);
            DateTime EndDate = StartDate.AddMonths(1).AddDays(-1); //Need just the month selected

            return dataProvider.TotalPaymentHistoryBetweenDates(GetString("CompanyID"), Jurisdiction, Type, SubType, StartDate, EndDate);
        }

        /// <summary>
        /// Gets the total tax liability for a given jurisdiction, type, and subtype 
        /// for a given month in the quarter for a single day.
        /// </summary>
        /// <param name="Month">The month of the quarter - from 1 to 3, 1 == first month</param>
        /// <param name="Day">The Day of the month - 1-31</param>
        /// <returns>The total tax liability in the month/day</returns>
        [Syvetix.Common.XmlExecutor.TextMethod]
        [Syvetix.Common.XmlExecutor.Method("Returns the total tax liability for the jur/type/subtype for a Day in the Month of the quarter.")]
        public decimal TotalTaxLiabilityOnDayInQuarter(int Month, int Day, string Jurisdiction, string Type, string SubType)
        {
            //Validate Month/Day combos
            if (Month < 1 || Month > 3)
            {
                return 0m;
            }

            if (Day < 1 || Day > 31)
            {
                return 0m;
            }

            DateTime _reportingDate = GetReportingDate();

            // A reporting month that is not a multiple of 3 is not a quarter end, and the month
            // arithmetic below would pick the wrong months.
            if(_reportingDate.Month % 3 != 0)
            {
                Errors.Add(new EFPError("The spec called TotalTaxLiabilityOnDayInQuarter() with a reporting date that was NOT a quarter end.", EFPErrorType.Message, EFPErrorSeverity.Error, null, null, null, null, null, 5004));
                return 0m;
            }

            //Remember - because it is the day of data, and we are looking at total liability tables, we need to add the start day back in (so we go the full quarter)
            //Example: Reporting Date of 6-30-16 and query of "2nd" Month (5) and 15th of that month (which is well into the 3rd month of the quarter, if we didn't add back the 3 months always January 5, 2016.
            //which is obviously wrong - we add the month of the query to the quarter end date and continue - so for January of a quarter we add 0 - 2 months, etc.
            int actualMonth = _reportingDate.Month + Month - 3; 

            DateTime SingleDay = new DateTime(_reportingDate.Year, actualMonth, 1);

            // Adding days can run past the month end. Example: Month 1 (April) with Day 31 gives
            // May 1.
            SingleDay = SingleDay.AddDays(Day - 1);

            //Validation - if the Day was 31 and the month was Feb, then we are counting transactions for March 1 or Feb 30
            //the order would be off by a day - the data is stored in March however, so we are are looking at the "next" Day in January.
            //This must mean they requested an unsupported Month/Day.  So we should return 0 obviously.
            if (SingleDay.Month != actualMonth)
            {
                return 0m;
            }

            return dataProvider.TotalLiabilityBetweenDates(GetString("CompanyID"), Jurisdiction, Type, SubType, SingleDay, SingleDay);
        }
        #endregion

        #region Count and Total Functions
        /// <summary>
        /// Returns the total number of employees for the current company on the data stack, if no company is on the data stack it returns the sum total of all employees.
        /// </summary>
        [Syvetix.Common.XmlExecutor.Method("Returns the total number of employees for current company on the data stack (if no company on stack, returns total number of employees)")]
        public int TotalEmployees()
        {
            return dataProvider.TotalEmployees(GetString("CompanyID"));
        }

        /// <summary>
        /// Returns the total number of vendors for the current company on the data stack, if no company is on the data stack it returns the sum total of all vendors.
        /// </summary>
        [Syvetix.Common.XmlExecutor.Method("Returns the total number of vendors for current company on the data stack (if no company on stack, returns total number of vendors)")]
        public int TotalVendors()
        {
            return dataProvider.TotalVendors(GetString("CompanyID"));
        }

        /// <summary>
        /// Returns the total number of worksites for the current company on the data stack, if no company is on the data stack it returns the sum total of all worksites.
        /// </summary>
        [Syvetix.Common.XmlExecutor.Method("Returns the total number of worksites for current company on the data stack (if no company on stack, returns total number of worksites)")]
        public int TotalWorksites()
        {
            return dataProvider.TotalWorksites(GetString("CompanyID"));
        }

        /// <summary>
        /// Returns the total number of 1099Miscs for the current company on the data stack.
        /// </summary>
        [Syvetix.Common.XmlExecutor.AtlasType("1099-MISC")]
        [Syvetix.Common.XmlExecutor.Jurisdiction("US")]
        [Syvetix.Common.XmlExecutor.Method("Returns the total number of 1099Miscs for current company on the data stack.")]
        public int Total1099Miscs(string State)
        {
            return dataProvider.Total1099Miscs(GetString("CompanyID"), State);
        }

        /// <summary>
        /// Returns the total number of 1099Divs for the current company on the data stack.
        /// </summary>
        [Syvetix.Common.XmlExecutor.AtlasType("1099-DIV")]
        [Syvetix.Common.XmlExecutor.Jurisdiction("US")]
        [Syvetix.Common.XmlExecutor.Method("Returns the total number of 1099Divs for current company on the data stack.")]
        public int Total1099Divs(string State)
        {
            return dataProvider.Total1099Divs(GetString("CompanyID"), State);
        }

        /// <summary>
        /// Returns the total number of 1099Ints for the current company on the data stack.
        /// </summary>
        [Syvetix.Common.XmlExecutor.AtlasType("1099-INT")]
        [Syvetix.Common.XmlExecutor.Jurisdiction("US")]
        [Syvetix.Common.XmlExecutor.Method("Returns the total number of 1099Ints for current company on the data stack.")]
        public int Total1099Ints(string State)
        {
            return dataProvider.Total1099Ints(GetString("CompanyID"), State);
        }

        /// <summary>
        /// Returns the total number of 1099Patrs for the current company on the data stack.
        /// </summary>
        [Syvetix.Common.XmlExecutor.AtlasType("1099-PATR")]
        [Syvetix.Common.XmlExecutor.Jurisdiction("US")]
        [Syvetix.Common.XmlExecutor.Method("Returns the total number of 1099Patrs for current company on the data stack.")]
        public int Total1099Patrs(string State)
        {
            return dataProvider.Total1099Patrs(GetString("CompanyID"), State);
        }

        /// <summary>
        /// Returns the total number of 1099Oids for the current company on the data stack.
        /// </summary>
        [Syvetix.Common.XmlExecutor.AtlasType("1099-OID")]
        [Syvetix.Common.XmlExecutor.Jurisdiction("US")]
        [Syvetix.Common.XmlExecutor.Method("Returns the total number of 1099Oids for current company on the data stack.")]
        public int Total1099Oids(string State)
        {
            return dataProvider.Total1099Oids(GetString("CompanyID"), State);
        }

        /// <summary>
        /// Returns the total number of 1099Bs for the current company on the data stack.
        /// </summary>
        [Syvetix.Common.XmlExecutor.AtlasType("1099-B")]
        [Syvetix.Common.XmlExecutor.Jurisdiction("US")]
        [Syvetix.Common.XmlExecutor.Method("Returns the total number of 1099Bs for current company on the data stack.")]
        public int Total1099Bs(string State)
        {
            return dataProvider.Total1099Bs(GetString("CompanyID"), State);
        }

        /// <summary>
        /// Returns the total number of 1099Rs for the current company on the data stack.
        /// </summary>
        [Syvetix.Common.XmlExecutor.AtlasType("1099-R")]
        [Syvetix.Common.XmlExecutor.Jurisdiction("US")]
        [Syvetix.Common.XmlExecutor.Method("Returns the total number of 1099Rs for current company on the data stack.")]
        public int Total1099Rs(string State)
        {
            return dataProvider.Total1099Rs(GetString("CompanyID"), State);
        }

        /// <summary>
        /// Returns the total number of 1099Ks for the current company on the data stack.
        /// </summary>
        [Syvetix.Common.XmlExecutor.AtlasType("1099-K")]
        [Syvetix.Common.XmlExecutor.Jurisdiction("US")]
        [Syvetix.Common.XmlExecutor.Method("Returns the total number of 1099Ks for current company on the data stack.")]
        public int Total1099Ks(string State)
        {
            return dataProvider.Total1099Ks(GetString("CompanyID"), State);
        }

        /// <summary>
        /// Returns the total number of W-2Gs for the current company on the data stack.
        /// </summary>
        [Syvetix.Common.XmlExecutor.AtlasType("W-2G")]
        [Syvetix.Common.XmlExecutor.Jurisdiction("US")]
        [Syvetix.Common.XmlExecutor.Method("Returns the total number of W-2Gs for current company on the data stack.")]
        public int TotalW2Gs(string State)
        {
            return dataProvider.TotalW2Gs(GetString("CompanyID"), State);
        }

        /// <summary>
        /// Returns the total number of 1099Ss for the current company on the data stack.
        /// </summary>
        [Syvetix.Common.XmlExecutor.AtlasType("1099-S")]
        [Syvetix.Common.XmlExecutor.Jurisdiction("US")]
        [Syvetix.Common.XmlExecutor.Method("Returns the total number of 1099Ss for current company on the data stack.")]
        public int Total1099Ss()
        {
            return dataProvider.Total1099Ss(GetString("CompanyID"));
        }

        /// <summary>
        /// Returns the total number of 1099Cs for the current company on the data stack.
        /// </summary>
        [Syvetix.Common.XmlExecutor.AtlasType("1099-C")]
        [Syvetix.Common.XmlExecutor.Jurisdiction("US")]
        [Syvetix.Common.XmlExecutor.Method("Returns the total number of 1099Cs for current company on the data stack.")]
        public int Total1099Cs()
        {
            return dataProvider.Total1099Cs(GetString("CompanyID"));
        }

        /// <summary>
        /// Returns the total number of 1098s for the current company on the data stack.
        /// </summary>
        [Syvetix.Common.XmlExecutor.AtlasType("1098")]
        [Syvetix.Common.XmlExecutor.Jurisdiction("US")]
        [Syvetix.Common.XmlExecutor.Method("Returns the total number of 1098s for current company on the data stack.")]
        public int Total1098s()
        {
            return dataProvider.Total1098s(GetString("CompanyID"));
        }

        /// <summary>
        /// Returns the total number of 1098Cs for the current company on the data stack.
        /// </summary>
        [Syvetix.Common.XmlExecutor.AtlasType("1098-C")]
        [Syvetix.Common.XmlExecutor.Jurisdiction("US")]
        [Syvetix.Common.XmlExecutor.Method("Returns the total number of 1098Cs for current company on the data stack.")]
        public int Total1098Cs()
        {
            return dataProvider.Total1098Cs(GetString("CompanyID"));
        }

        /// <summary>
        /// Returns the total number of 1098Es for the current company on the data stack.
        /// </summary>
        [Syvetix.Common.XmlExecutor.AtlasType("1098-E")]
        [Syvetix.Common.XmlExecutor.Jurisdiction("US")]
        [Syvetix.Common.XmlExecutor.Method("Returns the total number of 1098Es for current company on the data stack.")]
        public int Total1098Es()
        {
            return dataProvider.Total1098Es(GetString("CompanyID"));
        }

        /// <summary>
        /// Returns the total number of 1098Ts for the current company on the data stack.
        /// </summary>
        [Syvetix.Common.XmlExecutor.AtlasType("1098-T")]
        [Syvetix.Common.XmlExecutor.Jurisdiction("US")]
        [Syvetix.Common.XmlExecutor.Method("Returns the total number of 1098Ts for current company on the data stack.")]
        public int Total1098Ts()
        {
            return dataProvider.Total1098Ts(GetString("CompanyID"));
        }

        /// <summary>
        /// Returns the total number of 1042Ss for the current company on the data stack.
        /// </summary>
        [Syvetix.Common.XmlExecutor.AtlasType("1042-S")]
        [Syvetix.Common.XmlExecutor.Jurisdiction("US")]
        [Syvetix.Common.XmlExecutor.Method("Returns the total number of 1042Ss for current company on the data stack.")]
        public int Total1042Ss()
        {
            return dataProvider.Total1042Ss(GetString("CompanyID"));
        }

        /// <summary>
        /// Totals a numeric column on the 1099Misc table
        /// </summary>
        [Syvetix.Common.XmlExecutor.AtlasType("1099-MISC")]
        [Syvetix.Common.XmlExecutor.Jurisdiction("US")]
        [Syvetix.Common.XmlExecutor.Method("Returns the sum (total) of a numeric column on the 1099Misc table.")]
        public decimal Total1099MiscColumn(string State, string value)
        {
            return dataProvider.Total1099MiscColumn(GetString("CompanyID"), State, value);
        }

        /// <summary>
        /// Totals a numeric column on the 1099Div table
        /// </summary>
        [Syvetix.Common.XmlExecutor.AtlasType("1099-DIV")]
        [Syvetix.Common.XmlExecutor.Jurisdiction("US")]
        [Syvetix.Common.XmlExecutor.Method("Returns the sum (total) of a numeric column on the 1099Div table.")]
        public decimal Total1099DivColumn(string State, string value)
        {
            return dataProvider.Total1099DivColumn(GetString("CompanyID"), State, value);
        }

        /// <summary>
        /// Totals a numeric column on the 1099Int table
        /// </summary>
        [Syvetix.Common.XmlExecutor.AtlasType("1099-INT")]
        [Syvetix.Common.XmlExecutor.Jurisdiction("US")]
        [Syvetix.Common.XmlExecutor.Method("Returns the sum (total) of a numeric column on the 1099Int table.")]
        public decimal Total1099IntColumn(string State, string value)
        {
            return dataProvider.Total1099IntColumn(GetString("CompanyID"), State, value);
        }

        /// <summary>
        /// Totals a numeric column on the 1099Oid table
        /// </summary>
        [Syvetix.Common.XmlExecutor.AtlasType("1099-OID")]
        [Syvetix.Common.XmlExecutor.Jurisdiction("US")]
        [Syvetix.Common.XmlExecutor.Method("Returns the sum (total) of a numeric column on the 1099Oid table.")]
        public decimal Total1099OidColumn(string State, string value)
        {
            return dataProvider.Total1099OidColumn(GetString("CompanyID"), State, value);
        }

        /// <summary>
        /// Totals a numeric column on the 1099Patr table
        /// </summary>
        [Syvetix.Common.XmlExecutor.AtlasType("1099-PATR")]
        [Syvetix.Common.XmlExecutor.Jurisdiction("US")]
        [Syvetix.Common.XmlExecutor.Method("Returns the sum (total) of a numeric column on the 1099Patr table.")]
        public decimal Total1099PatrColumn(string State, string value)
        {
            return dataProvider.Total1099PatrColumn(GetString("CompanyID"), State, value);
        }

        /// <summary>
        /// Totals a numeric column on the 1099R table
        /// </summary>
        [Syvetix.Common.XmlExecutor.AtlasType("1099-R")]
        [Syvetix.Common.XmlExecutor.Jurisdiction("US")]
        [Syvetix.Common.XmlExecutor.Method("Returns the sum (total) of a numeric column on the 1099R table.")]
        public decimal Total1099RColumn(string State, string value)
        {
            return dataProvider.Total1099RColumn(GetString("CompanyID"), State, value);
        }

        /// <summary>
        /// Totals a numeric column on the 1099K table
        /// </summary>
        [Syvetix.Common.XmlExecutor.AtlasType("1099-K")]
        [Syvetix.Common.XmlExecutor.Jurisdiction("US")]
        [Syvetix.Common.XmlExecutor.Method("Returns the sum (total) of a numeric column on the 1099K table.")]
        public decimal Total1099KColumn(string State, string value)
        {
            return dataProvider.Total1099KColumn(GetString("CompanyID"), State, value);
        }

        /// <summary>
        /// Totals a numeric column on the 1099S table
        /// </summary>
        [Syvetix.Common.XmlExecutor.AtlasType("1099-S")]
        [Syvetix.Common.XmlExecutor.Jurisdiction("US")]
        [Syvetix.Common.XmlExecutor.Method("Returns the sum (total) of a numeric column on the 1099S table.")]
        public decimal Total1099SColumn(string value)
        {
            return dataProvider.Total1099SColumn(GetString("CompanyID"), value);
        }

        /// <summary>
        /// Totals a numeric column on the 1099C table
        /// </summary>
        [Syvetix.Common.XmlExecutor.AtlasType("1099-C")]
        [Syvetix.Common.XmlExecutor.Jurisdiction("US")]
        [Syvetix.Common.XmlExecutor.Method("Returns the sum (total) of a numeric column on the 1099C table.")]
        public decimal Total1099CColumn(string value)
        {
            return dataProvider.Total1099CColumn(GetString("CompanyID"), value);
        }

        /// <summary>
        /// Totals a numeric column on the 1099B table
        /// </summary>
        [Syvetix.Common.XmlExecutor.AtlasType("1099-B")]
        [Syvetix.Common.XmlExecutor.Jurisdiction("US")]
        [Syvetix.Common.XmlExecutor.Method("Returns the sum (total) of a numeric column on the 1099B table.")]
        public decimal Total1099BColumn(string State, string value)
        {
            return dataProvider.Total1099BColumn(GetString("CompanyID"), State, value);
        }

        /// <summary>
        /// Totals a numeric column on the W-2G table
        /// </summary>
        [Syvetix.Common.XmlExecutor.AtlasType("W-2G")]
        [Syvetix.Common.XmlExecutor.Jurisdiction("US")]
        [Syvetix.Common.XmlExecutor.Method("Returns the sum (total) of a numeric column on the W-2G table.")]
        public decimal TotalW2GColumn(string State, string value)
        {
            return dataProvider.TotalW2GColumn(GetString("CompanyID"), State, value);
        }


        /// <summary>
        /// Totals a numeric column on the 1098 table
        /// </summary>
        [Syvetix.Common.XmlExecutor.AtlasType("1098")]
        [Syvetix.Common.XmlExecutor.Jurisdiction("US")]
        [Syvetix.Common.XmlExecutor.Method("Returns the sum (total) of a numeric column on the 1098 table.")]
        public decimal Total1098Column(string value)
        {
            return dataProvider.Total1098Column(GetString("CompanyID"), value);
        }

        /// <summary>
        /// Totals a numeric column on the 1098C table
        /// </summary>
        [Syvetix.Common.XmlExecutor.AtlasType("1098-C")]
        [Syvetix.Common.XmlExecutor.Jurisdiction("US")]
        [Syvetix.Common.XmlExecutor.Method("Returns the sum (total) of a numeric column on the 1098C table.")]
        public decimal Total1098CColumn(string value)
        {
            return dataProvider.Total1098CColumn(GetString("CompanyID"), value);
        }


        /// <summary>
        /// Totals a numeric column on the 1098E table
        /// </summary>
        [Syvetix.Common.XmlExecutor.AtlasType("1098-E")]
        [Syvetix.Common.XmlExecutor.Jurisdiction("US")]
        [Syvetix.Common.XmlExecutor.Method("Returns the sum (total) of a numeric column on the 1098E table.")]
        public decimal Total1098EColumn(string value)
        {
            return dataProvider.Total1098EColumn(GetString("CompanyID"), value);
        }

        /// <summary>
        /// Totals a numeric column on the 1098T table
        /// </summary>
        [Syvetix.Common.XmlExecutor.AtlasType("1098-T")]
        [Syvetix.Common.XmlExecutor.Jurisdiction("US")]
        [Syvetix.Common.XmlExecutor.Method("Returns the sum (total) of a numeric column on the 1098T table.")]
        public decimal Total1098TColumn(string value)
        {
            return dataProvider.Total1098TColumn(GetString("CompanyID"), value);
        }

        /// <summary>
        /// Totals a numeric column on the 1042S table
        /// </summary>
        [Syvetix.Common.XmlExecutor.AtlasType("1042-S")]
        [Syvetix.Common.XmlExecutor.Jurisdiction("US")]
        [Syvetix.Common.XmlExecutor.Method("Returns the sum (total) of a numeric column on the 1042S table.")]
        public decimal Total1042SColumn(string value)
        {
            return dataProvider.Total1042SColumn(GetString("CompanyID"), value);
        }

        [Syvetix.Common.XmlExecutor.JurisdictionAttribute("US")]
        [Syvetix.Common.XmlExecutor.Method("Returns the number of distinct 1099 states for combined reporting.")]
        public int Count1099CombinedReportingStates(string ten99Type)
        {
            int total = 0;
            // The loop counts the states produced by ForEach1099State, so the same filters apply:
            // combined-reporting states with positive withholding, each counted once.
            foreach (Dictionary<string, object> stateRow in ForEach1099State(ten99Type))
            {
                total++;
            }

            return total;
        }

        /// <summary>
        /// Counts a numeric column on the 1099Misc table
        /// </summary>
        [Syvetix.Common.XmlExecutor.AtlasType("1099-MISC")]
        [Syvetix.Common.XmlExecutor.Jurisdiction("US")]
        [Syvetix.Common.XmlExecutor.Method("Returns the count (total) of a numeric column on the 1099Misc table.")]
        public int Count1099MiscColumn(string State, string value)
        {
            return dataProvider.Count1099MiscColumn(GetString("CompanyID"), State, value);
        }

        /// <summary>
        /// Counts a numeric column on the 1099Div table
        /// </summary>
        [Syvetix.Common.XmlExecutor.AtlasType("1099-DIV")]
        [Syvetix.Common.XmlExecutor.Jurisdiction("US")]
        [Syvetix.Common.XmlExecutor.Method("Returns the count (total) of a numeric column on the 1099Div table.")]
        public int Count1099DivColumn(string State, string value)
        {
            return dataProvider.Count1099DivColumn(GetString("CompanyID"), State, value);
        }

        /// <summary>
        /// Counts a numeric column on the 1099Int table
        /// </summary>
        [Syvetix.Common.XmlExecutor.AtlasType("1099-INT")]
        [Syvetix.Common.XmlExecutor.Jurisdiction("US")]
        [Syvetix.Common.XmlExecutor.Method("Returns the count (total) of a numeric column on the 1099Int table.")]
        public int Count1099IntColumn(string State, string value)
        {
            return dataProvider.Count1099IntColumn(GetString("CompanyID"), State, value);
        }

        /// <summary>
        /// Returns the total number of T4s for the current company on the data stack.
        /// </summary>
        [Syvetix.Common.XmlExecutor.Method("Returns the total number of T4s for current company on the data stack.")]
        public int TotalCanadaT4s()
        {
            return dataProvider.TotalRecipientT4s(GetString("CompanyID"));
        }

        /// <summary>
        /// Returns the total number of T4As for the current company on the data stack.
        /// </summary>
        [Syvetix.Common.XmlExecutor.Method("Returns the total number of T4As for current company on the data stack.")]
        public int TotalCanadaT4As()
        {
            return dataProvider.TotalRecipientT4As(GetString("CompanyID"));
        }

        /// <summary>
        /// Returns the total number of T5s for the current company on the data stack.
        /// </summary>
        [Syvetix.Common.XmlExecutor.Method("Returns the total number of T5s for current company on the data stack.")]
        public int TotalCanadaT5s()
        {
            return dataProvider.TotalRecipientT5s(GetString("CompanyID"));
        }

        /// <summary>
        /// Totals a numeric column of the T4 Table
        /// </summary>
        [Syvetix.Common.XmlExecutor.TextMethod]
        [Syvetix.Common.XmlExecutor.Method("Returns the sum (total) of a numeric column on the T4s table")]
        public decimal TotalCanadaT4Column(string value)
        {
            return dataProvider.TotalRecipientT4Column(GetString("CompanyID"), value);
        }

        /// <summary>
        /// Totals a numeric column of the T4A Table
        /// </summary>
        [Syvetix.Common.XmlExecutor.TextMethod]
        [Syvetix.Common.XmlExecutor.Method("Returns the sum (total) of a numeric column on the T4As table")]
        public decimal TotalCanadaT4AColumn(string value)
        {
            return dataProvider.TotalRecipientT4AColumn(GetString("CompanyID"), value);
        }

        /// <summary>
        /// Totals a numeric column of the T5 Table
        /// </summary>
        [Syvetix.Common.XmlExecutor.TextMethod]
        [Syvetix.Common.XmlExecutor.Method("Returns the sum (total) of a numeric column on the T5s table")]
        public decimal TotalCanadaT5Column(string value)
        {
            return dataProvider.TotalRecipientT5Column(GetString("CompanyID"), value);
        }

        /// <summary>
        /// Counts a column of the T4 Table
        /// </summary>
        [Syvetix.Common.XmlExecutor.TextMethod]
        [Syvetix.Common.XmlExecutor.Method("Returns the count (total) of a column on the T4s table")]
        public decimal CountCanadaT4Column(string value)
        {
            return dataProvider.CountRecipientT4Column(GetString("CompanyID"), value);
        }

        /// <summary>
        /// Counts a column of the T4A Table
        /// </summary>
        [Syvetix.Common.XmlExecutor.TextMethod]
        [Syvetix.Common.XmlExecutor.Method("Returns the count (total) of a column on the T4As table")]
        public decimal CountCanadaT4AColumn(string value)
        {
            return dataProvider.CountRecipientT4AColumn(GetString("CompanyID"), value);
        }

        /// <summary>
        /// Counts a column of the T5 Table
        /// </summary>
        [Syvetix.Common.XmlExecutor.TextMethod]
        [Syvetix.Common.XmlExecutor.Method("Returns the count (total) of a column on the T5s table")]
        public decimal CountCanadaT5Column(string value)
        {
            return dataProvider.CountRecipientT5Column(GetString("CompanyID"), value);
        }
        #endregion

        #region Employee Specific Total and Count Methods
        /// <summary>
        /// Returns the total number of employees  with hire dates between the start and end dates for the current company on the data stack, if no company is on the data stack it returns the sum total of all employees.
        /// </summary>
        [Syvetix.Common.XmlExecutor.Method("Returns the total number of employees  with hire dates between the start and end dates for current company on the data stack (if no company on stack, returns total number of employees)")]
        public int TotalNewHireEmployees(DateTime StartDate, DateTime EndDate)
        {
            return dataProvider.TotalNewHireEmployees(GetString("CompanyID"), StartDate, EndDate);
        }

        /// <summary>
        /// Returns the total number of employees with federal info for the current company on the data stack, if no company is on the data stack it returns the sum total of all employees.
        /// </summary>
        [Syvetix.Common.XmlExecutor.Method("Returns the total number of employees with Federal info for current company on the data stack (if no company on stack, returns total number of employees)")]
        public int TotalFederalEmployees(string filingOrPayment = null)
        {
            // filingOrPayment is not used; the count depends only on the current company.
            return dataProvider.TotalFederalEmployees(GetString("CompanyID"));
        }

        /// <summary>
        /// Returns the total number of employees with state info for the current company on the data stack, if no company is on the data stack it returns the sum total of all employees.
        /// </summary>
        [Syvetix.Common.XmlExecutor.Method("Returns the total number of employees with state info for current company on the data stack (if no company on stack, returns total number of employees)")]
        public int TotalStateEmployees(string State)
        {
            return dataProvider.TotalEmployeesForState(GetString("CompanyID"), State);
        }

        /// <summary>
        /// Returns the total number of employees with local info for the current company on the data stack, if no company is on the data stack it returns the sum total of all employees.
        /// </summary>
        [Syvetix.Common.XmlExecutor.Method("Returns the total number of employees with state info for current company on the data stack (if no company on stack, returns total number of employees)")]
        public int TotalLocalEmployees(string State, string LocalCode, string MunicipalityCode)
        {
            return dataProvider.TotalEmployeesForLocal(GetString("CompanyID"), State, LocalCode, MunicipalityCode);
        }

        /// <summary>
        /// Totals a numeric column from the federal employee table (sums all pulled back data).
        /// </summary>
        [Syvetix.Common.XmlExecutor.TextMethod]
        [Syvetix.Common.XmlExecutor.Method("Returns the sum (total) of a numeric column on the federal employee table")]
        public decimal TotalFederalEmployeeColumn(string value)
        {
            return dataProvider.TotalFederalEmployeeColumn(GetString("CompanyID"), value);
        }

        /// <summary>
        /// Totals a numeric column from the state employee table (sums all pulled back data).
        /// </summary>
        [Syvetix.Common.XmlExecutor.TextMethod]
        [Syvetix.Common.XmlExecutor.Method("Returns the sum (total) of a numeric column on the state employee table")]
        public decimal TotalStateEmployeeColumn(string State, string value)
        {
            return dataProvider.TotalEmployeesForStateColumn(GetString("CompanyID"), State, value);
        }

        /// <summary>
        /// Totals a numeric column from the Local employee table (sums all pulled back data).
        /// </summary>
        [Syvetix.Common.XmlExecutor.TextMethod]
        [Syvetix.Common.XmlExecutor.Method("Returns the sum (total) of a numeric column on the local employee table")]
        public decimal TotalLocalEmployeeColumn(string State, string LocalCode, string MunicipalityCode, string value)
        {
            return dataProvider.TotalEmployeesForLocalColumn(GetString("CompanyID"), State, LocalCode, MunicipalityCode, value);
        }

        /// <summary>
        /// Totals a numeric column from the Local Other employee table (sums all pulled back data).
        /// </summary>
        [Syvetix.Common.XmlExecutor.TextMethod]
        [Syvetix.Common.XmlExecutor.Method("Returns the sum (total) of a numeric column on the local other employee table")]
        public decimal TotalLocalOtherEmployeeColumn(string State, string LocalCode, string MunicipalityCode, string TaxType, string value)
        {
            return dataProvider.TotalEmployeesForLocalOtherColumn(GetString("CompanyID"), State, LocalCode, MunicipalityCode, TaxType, value);
        }

        
        [Syvetix.Common.XmlExecutor.Method("Returns the sum (total) of a numeric column on the local employee table, but it ONLY includes localities that apply to PA Act 32 (exempts Philadelphia amounts)")]
        [Syvetix.Common.XmlExecutor.TextMethod]
        public decimal TotalLocalCombinedPaAct32Column(string value, string LocalCode, string MunicipalityCode)
        {
            //localties that apply to PA Act 32 are everything expect 005122 (Philadelphia) and 004508 (Berea-Employer) Code 005234 is Philadelphia Employee but it doesn't apply to Act 32 either, so in MOST cases you should call another function.
            //we exclude Philadelphia because they do their own filing, we do Berea-Employer because it isn't subject to Act 32.
            decimal result = dataProvider.TotalEmployeesForLocalColumn(GetString("CompanyID"), "PA", LocalCode, MunicipalityCode, value);

            // Exempt locals are subtracted only when every local is requested. A caller that names
            // one LocalCode gets that local's total unchanged, even if it is exempt.
            if (string.IsNullOrEmpty(LocalCode))
            {
                decimal exemptItems = 0;

                //List the locality codes below and sum them up
                foreach (var code in LoopingMethodHelper.PaAct32ExemptLocals)
                {
                    exemptItems = exemptItems + dataProvider.TotalEmployeesForLocalColumn(GetString("CompanyID"), "PA", code, MunicipalityCode, value);
                }

                //subtract them from the result total
                result -= exemptItems;
            }

            return result;
        }

        
        [Syvetix.Common.XmlExecutor.Method("Returns the sum (total) of a numeric column on the local other employee table, but it ONLY includes localities that apply to PA Act 32 (exempts Philadelphia amounts)")]
        [Syvetix.Common.XmlExecutor.TextMethod]
        public decimal TotalLocalOtherCombinedPaAct32Column(string value, string LocalCode, string MunicipalityCode, string TaxType)
        {
            //localties that apply to PA Act 32 are everything expect 005122 (Philadelphia) and 004508 (Berea-Employer) Code 005234 is Philadelphia Employee but it doesn't apply to Act 32 either, so in MOST cases you should call another function.
            //we exclude Philadelphia because they do their own filing, we do Berea-Employer because it isn't subject to Act 32.
            decimal result = dataProvider.TotalEmployeesForLocalOtherColumn(GetString("CompanyID"), "PA", LocalCode, MunicipalityCode, TaxType, value);

            // Exempt locals are subtracted only when every local is requested. A caller that names
            // a specific local gets it as is.
            if (string.IsNullOrEmpty(LocalCode))
            {
                decimal exemptItems = 0;

                //List the locality codes below and sum them up
                foreach (var code in LoopingMethodHelper.PaAct32ExemptLocals)
                {
                    exemptItems = exemptItems + dataProvider.TotalEmployeesForLocalOtherColumn(GetString("CompanyID"), "PA", code, MunicipalityCode, TaxType, value);
                }

                //subtract them from the result total
                result -= exemptItems;
            }

            return result;
        }

        /// <summary>
        /// Totals a numeric column from the 940StateCreditReductions company table (sums all pulled back data).
        /// </summary>
        [Syvetix.Common.XmlExecutor.TextMethod]
        [Syvetix.Common.XmlExecutor.Method("Returns the sum (total) of a numeric column on the 940StateCreditReductions company table")]
        public decimal Total940StateCreditReductionColumn(string value)
        {
            return dataProvider.Total940StateCreditReductionColumn(GetString("CompanyID"), value);
        }

        /// <summary>
        /// Totals a numeric column from the 940 ScheduleR company table (sums all pulled back data).
        /// </summary>
        [Syvetix.Common.XmlExecutor.TextMethod]
        [Syvetix.Common.XmlExecutor.Method("Returns the sum (total) of a numeric column on the 940 schedule R company table")]
        public decimal Total940ScheduleRColumn(string value)
        {
            return dataProvider.Total940ScheduleRColumn(GetString("CompanyID"), value);
        }

        /// <summary>
        /// Gets Total Tax Liability for the specific jur/type/sub.
        /// </summary>
        [Syvetix.Common.XmlExecutor.TextMethod]
        [Syvetix.Common.XmlExecutor.Method("Returns the Total Tax Liability for the given Jurisdiction and Type.")]
        public decimal TotalTaxLiability(string Jurisdiction, string Type, string SubType)
        {
            return dataProvider.TotalLiability(GetString("CompanyID"), Jurisdiction, Type, SubType);
        }

        /// <summary>
        /// Gets Total Tax Payment for the specific jur/type/sub.
        /// </summary>
        [Syvetix.Common.XmlExecutor.TextMethod]
        [Syvetix.Common.XmlExecutor.Method("Returns the Total Tax Payment for the given Jurisdiction and Type.")]
        public decimal TotalTaxPayment(string Jurisdiction, string Type, string SubType)
        {
            return dataProvider.TotalPayment(GetString("CompanyID"), Jurisdiction, Type, SubType);
        }

        /// <summary>
        /// Gets Total Tax Payment History for the specific jur/type/sub.
        /// </summary>
        [Syvetix.Common.XmlExecutor.TextMethod]
        [Syvetix.Common.XmlExecutor.Method("Returns the Total Tax Payment History for the given Jurisdiction and Type.")]
        public decimal TotalTaxPaymentHistory(string Jurisdiction, string Type, string SubType)
        {
            return dataProvider.TotalPaymentHistory(GetString("CompanyID"), Jurisdiction, Type, SubType);
        }

        /// <summary>
        /// Gets Total subject wages used to calculate a tax liability for the specific jur/type/sub.
        /// </summary>
        [Syvetix.Common.XmlExecutor.TextMethod]
        [Syvetix.Common.XmlExecutor.Method("Returns the Total subject wages used to calculate a tax liability for the given Jurisdiction and Type.")]
        public decimal TotalSubjectWages(string Jurisdiction, string Type, string SubType)
        {
            return dataProvider.TotalSubjectWages(GetString("CompanyID"), Jurisdiction, Type, SubType);
        }

        /// <summary>
        /// Gets Total Tax Liability for the specific jur/type/sub between the two dates.
        /// </summary>
        [Syvetix.Common.XmlExecutor.TextMethod]
        [Syvetix.Common.XmlExecutor.Method("Returns the Total Tax Liability for the given Jurisdiction and Type between the specified dates (inclusive).")]
        public decimal TotalTaxLiabilityBetween(string Jurisdiction, string Type, string SubType, DateTime StartDate, DateTime EndDate)
        {
            return dataProvider.TotalLiabilityBetweenDates(GetString("CompanyID"), Jurisdiction, Type, SubType, StartDate, EndDate);
        }

        /// <summary>
        /// Counts a column from the federal employee table.
        /// </summary>
        [Syvetix.Common.XmlExecutor.Method("Returns the count of a column on the federal employee table (we count bool info if true, numeric info > 0, and string info with a value)")]
        public int CountFederalEmployeeColumn(string value)
        {
            return dataProvider.CountFederalEmployeeColumn(GetString("CompanyID"), value);
        }

        /// <summary>
        /// Counts a column from the state employee table.
        /// </summary>
        [Syvetix.Common.XmlExecutor.Method("Returns the count of a column on the state employee table (we count bool info if true, numeric info > 0, and string info with a value)")]
        public int CountStateEmployeeColumn(string State, string value, string AdditionalColumn = null)
        {
            return dataProvider.CountEmployeesForStateColumn(GetString("CompanyID"), State, value, AdditionalColumn);
        }

        /// <summary>
        /// Counts a column from the Local employee table.
        /// </summary>
        [Syvetix.Common.XmlExecutor.Method("Returns the count of a column on the local employee table (we count bool info if true, numeric info > 0, and string info with a value)")]
        public int CountLocalEmployeeColumn(string State, string LocalCode, string MunicipalityCode, string value)
        {
            return dataProvider.CountEmployeesForLocalColumn(GetString("CompanyID"), State, LocalCode, MunicipalityCode, value);
        }

        
        [Syvetix.Common.XmlExecutor.Method("Returns the count of a column on the local employee table (we count bool info if true, numeric info > 0, and string info with a value) for only Act 32 localities (not Philadelphia).")]
        public int CountLocalCombinedPaAct32Column(string value, string LocalCode, string MunicipalityCode)
        {
            //localties that apply to PA Act 32 are everything expect 005122 (Philadelphia) and 004508 (Berea-Employer) Code 005234 is Philadelphia Employee but it doesn't apply to Act 32 either, so in MOST cases you should call another function.
            //we exclude Philadelphia because they do their own filing, we do Berea-Employer because it isn't subject to Act 32.
            int result = dataProvider.CountEmployeesForLocalColumn(GetString("CompanyID"), "PA", LocalCode, MunicipalityCode, value);

            // Exempt locals are subtracted only when every local is requested. A caller that names
            // a specific local gets its count as is.
            if (string.IsNullOrEmpty(LocalCode))
            {
                int exemptItems = 0;

                //List the locality codes below and sum them up
                foreach (var code in LoopingMethodHelper.PaAct32ExemptLocals)
                {
                    exemptItems = exemptItems + dataProvider.CountEmployeesForLocalColumn(GetString("CompanyID"), "PA", code, MunicipalityCode, value);
                }

                //subtract them from the result total
                result -= exemptItems;
            }

            return result;
        }

        /// <summary>
        /// Counts a column from the 940StateCreditReductions table
        /// </summary>
        [Syvetix.Common.XmlExecutor.Method("Returns the count of a column on the 940 credit reductions company table (we count bool info if true, numeric info > 0, and string info with a value)")]
        public int CountCompany940StateCreditReductionColumn(string value)
        {
            return dataProvider.Count940StateCreditReductionColumn(GetString("CompanyID"), value);
        }

        /// <summary>
        /// Counts a column from the 940 ScheduleR table
        /// </summary>
        [Syvetix.Common.XmlExecutor.Method("Returns the count of a column on the 940 schedule R company table (we count bool info if true, numeric info > 0, and string info with a value)")]
        public int CountCompany940ScheduleRColumn(string value)
        {
            return dataProvider.Count940ScheduleRColumn(GetString("CompanyID"), value);
        }
        #endregion

        #region Validation Methods

        /// <summary>
        /// Checks to make sure the current company on the data stack doesn't have Suta Wages but is missing all 3 months of worked on the 12th.
        /// If there are wages and no worked on 12th data, an error is is generated.
        /// </summary>
        [Syvetix.Common.XmlExecutor.Method("Checks to make sure the current company on the data stack doesn't have Suta Wages but is missing all 3 months of worked on the 12th.  If there are wages and no worked on 12th data, an error is is generated.")]
        public void ValidateSutaWagesAndWorkedOn12th(string State)
        {
            // Errors whenever the two disagree. That includes the reverse case, where employees
            // are marked as worked on the 12th but there are no Suta wages, even though the
            // message names only the first case.
            bool hasSutaWages = TotalStateEmployeeColumn(State, "QuarterlySutaWages") > 0M;
            bool hasWorkedOn12ths = (CountStateEmployeeColumn(State, "WorkedOn12th1") > 0 ||
                                    CountStateEmployeeColumn(State, "WorkedOn12th2") > 0 ||
                                    CountStateEmployeeColumn(State, "WorkedOn12th3") > 0);

            //if one is false and the other is true we have a problem
            if (hasSutaWages != hasWorkedOn12ths)
            {
                Errors.Add(new EFPError("The company has Suta Wages but has no employees marked as worked on the 12th of the month.",
                    EFPErrorType.ParsingError, EFPErrorSeverity.Error, GetString("CompanyID"), null, GetFriendlyCompanyName(), null, null, 5011));
            }
        }

        /// <summary>
        /// This method is no longer necessary because Validate Total uses the CompanyID of the spec and the value as keys to find the accumulated totals.
        /// </summary>
        [Syvetix.Common.XmlExecutor.Method("OBSELETE - This is no longer used because Validate Total is smart enough to total per CompanyID")]
        public void ResetTotalForValidation(TotalType value)
        {

        }

        private List<TotalType> intTotalTypes = new List<TotalType>
        {
            TotalType.FederalWages,
            TotalType.QuarterlyQuarter,
            TotalType.Year941,
            TotalType.SalePrice,
            TotalType.OtherWages,
            TotalType.Jobs1,
            TotalType.Jobs2,
            TotalType.Jobs3,
            TotalType.PreviousQuarterAdjustments,
            TotalType.QuarterlyStateQuarter,
            TotalType.Year940,
            TotalType.NumberOfPayees,
            TotalType.Clawbacks,
            TotalType.DisasterRelief,
            TotalType.ChildSupportQC,
            TotalType.OneTaxForms,
            TotalType.A240or401RFilers,
            TotalType.TwelveBFilers,
            TotalType.NumberOfEmployees,
            TotalType.NumberOfRecords
        };


        /// <summary>
        /// Totals a value in a validation table that was accumulated during the file creation process
        /// </summary>
        [Syvetix.Common.XmlExecutor.Method("Accumulates the sum of the values passed into the Method over the course of the file creation so that the amount can be checked against a " +
            "total function at the end of the file creation. If the value is a bool (true), then we will add 1 (can be used for Employees or Worked on 12th).")]
        public object TotalForValidation(TotalType Name, object value)
        {

            if (value != null)
            {
                string totalName = Name.ToString().Replace('_', ' ');
                string companyID = GetString("CompanyID") ?? string.Empty;

                // The first value seen fixes the boxed type of the total. Later adds cast t.Value
                // back to that type, so a total started as int must keep receiving ints or counts.
                // Once started as decimal it must keep receiving decimals.
                object initialValue = 0M; //defaults to decimal

                //Set the default value to be int if bool (counts) or any numeric types happen
                if (value is bool || value is int || intTotalTypes.Contains(Name))
                {
                    initialValue = 0;
                }

                // Totals are keyed by CompanyID plus total type, so the same TotalType accumulates
                // separately for each company. SingleOrDefault throws if two entries ever share
                // that pair, and the add below keeps that from happening.
                EFPTotal t = validationTotals.SingleOrDefault(item => item.CompanyID == companyID && item.TypeOfTotal == Name);

                if (t == null)
                {
                    t = new EFPTotal(totalName, initialValue, companyID, Name);
                    validationTotals.Add(t);
                }

                // A false bool adds nothing and does not fall through to the parse branch, because
                // the else-if chain only tests for int next.
                if (value is bool && (bool)value)
                {
                    int total = (int)t.Value;
                    t.Value = total + 1;
                }
                else if ((value is int))
                {
                    int total = (int)t.Value;
                    int val = (int)value;

                    t.Value = total + val;
                }
                else
                {
                    decimal valAsDecimal = 0;
                    int valAsInt = 0;

                    decimal total = 0;
                    int newTotal = 0;

                    // For count-type totals a numeric string or other object is parsed as int.
                    // Example: "3" adds 3. A value that parses only as a decimal, such as "3.5",
                    // falls to the decimal branch, where casting the int total to decimal throws.
                    if (intTotalTypes.Contains(Name) && int.TryParse(value.ToString(), out valAsInt))
                    {
                        newTotal = (int)t.Value;
                        t.Value = newTotal + valAsInt;
                    }
                    else if (decimal.TryParse(value.ToString(), out valAsDecimal))
                    {
                        total = (decimal)t.Value;
                        t.Value = total + valAsDecimal;
                    }
                }
            }
            // The value is returned unchanged so a spec can wrap a field in this call and still
            // write the field.
            return value;
        }

        /// <summary>
        /// Helper method for getting a running total
        /// </summary>
        [Syvetix.Common.XmlExecutor.Method("Gets the current value of the accumulated total specified.")]
        public object GetRunningTotal(TotalType Name, TotalClassification TotalType)
        {
            switch (TotalType)
            {
                case TotalClassification.PerCompany:
                    {
                        string companyID = GetString("CompanyID");
                        if (companyID != null)
                        {
                            EFPTotal t = validationTotals.SingleOrDefault(item => item.CompanyID == companyID && item.TypeOfTotal == Name);

                            if (t != null)
                            {
                                return t.Value;
                            }
                        }
                    }
                    break;
                case TotalClassification.Overall:
                    {
                        int intTotal = 0;
                        decimal decTotal = 0m;

                        bool returnInt = false;
                        bool returnDec = false;

                        // Overall sums one total type across every company. If any company's total
                        // is decimal the decimal sum is returned, and int totals are then left out
                        // of it.
                        foreach (EFPTotal t in validationTotals.Where(item => item.TypeOfTotal == Name))
                        {
                            if (t.Value is decimal)
                            {
                                decTotal += (decimal)t.Value;
                                returnDec = true;
                            }
                            else if (t.Value is int)
                            {
                                intTotal += (int)t.Value;
                                returnInt = true;
                            }
                        }

                        if (returnDec)
                        {
                            return decTotal;
                        }
                        else if (returnInt)
                        {
                            return intTotal;
                        }
                    }
                    break;
                default:
                    break;
            }

            // When no matching total exists, the result is decimal 0, not int 0, so callers treat
            // it as a decimal.
            return 0M;
        }

        /// <summary>
        /// Validates the Total is equal to the running accumulated total for the given total type.
        /// </summary>
        [Syvetix.Common.XmlExecutor.Method("Checks the value against the accumulated total for a given company, if different adds a validation error.")]
        public object ValidateTotal(TotalType Name, object value, int ErrorID = 5015)
        {

            if (value != null)
            {
                string companyID = GetString("CompanyID");
                string totalName = Name.ToString().Replace('_', ' ');


                // Without a CompanyID on the data stack nothing is compared and no error is added.
                // A per-company total can only be checked inside a company loop.
                if (companyID != null)
                {
                    object dataTotal = GetRunningTotal(Name, TotalClassification.PerCompany);

                    decimal dataTotalDec = 0M;
                    decimal uiTotalDec = 0M;


                    // Both sides are normalised to decimal before comparing. Example: an int count
                    // of 12 and a spec total of 12.00m compare equal.
                    if (dataTotal is int)
                    {
                        dataTotalDec = (decimal)(int)dataTotal;
                    }
                    else
                    {
                        dataTotalDec = (decimal)dataTotal;
                    }

                    if (value is int)
                    {
                        uiTotalDec = (decimal)(int)value;
                    }
                    else
                    {
                        // A value that is neither int nor decimal (a string or long, for example)
                        // throws on this unboxing cast.
                        uiTotalDec = (decimal)value;
                    }

                    if (dataTotalDec != uiTotalDec)
                    {
                        Errors.Add(new EFPError(string.Format("The specification failed to validate its total '{0}'.  The accumulated total {1} in the file was not equal to the total {2}.",
                            totalName, dataTotalDec.ToString("f2"), uiTotalDec.ToString("f2")), EFPErrorType.ParsingError, EFPErrorSeverity.Error, GetString("CompanyID"), GetEmployeeOrVendorID(), GetFriendlyEmployeeOrCompany(), null, null, ErrorID));
                    }
                }

            }


            return value;
        }

        /// <summary>
        /// Validates the Total is equal to the running accumulated total for the given total type.
        /// </summary>
        [Syvetix.Common.XmlExecutor.Method("Checks the value against the accumulated totals in the file (ignoring totals specific to a company), if different adds a validation error.")]
        public object ValidateOverallTotal(TotalType Name, object value, int ErrorID = 5015)
        {

            if (value != null)
            {
                string totalName = Name.ToString().Replace('_', ' ');

                object dataTotalOverall = GetRunningTotal(Name, TotalClassification.Overall);

                decimal dataTotalDec = 0M;
                decimal uiTotalDec = 0M;


                if (dataTotalOverall is int)
                {
                    dataTotalDec = (decimal)(int)dataTotalOverall;
                }
                else
                {
                    // The overall total comes from GetRunningTotal, which returns only decimal or
                    // int, so this cast holds. The spec value on the next lines has the same
                    // int-or-decimal requirement as ValidateTotal.
                    dataTotalDec = (decimal)dataTotalOverall;
                }

                if (value is int)
                {
                    uiTotalDec = (decimal)(int)value;
                }
                else
                {
                    uiTotalDec = (decimal)value;
                }

                if (dataTotalDec != uiTotalDec)
                {
                    Errors.Add(new EFPError(string.Format("The specification failed to validate its total '{0}'.  The accumulated total {1} in the file was not equal to the total {2}.",
                        totalName, dataTotalDec.ToString("f2"), uiTotalDec.ToString("f2")), EFPErrorType.ParsingError, EFPErrorSeverity.Error, GetString("CompanyID"), GetEmployeeOrVendorID(), GetFriendlyEmployeeOrCompany(), null, null, ErrorID));
                }

            }


            return value;
        }

        /// <summary>
        /// Validates the Text against a regular expression, adds the value into the Error Message in the event that the RegEx did not match.
        /// This does not stop the text from being used in the file (it doesn't halt or fail), it adds a validation error.
        /// </summary>
        /// <param name="Text">The element to validate - usually just '@TAG@'</param>
        /// <param name="RegEx">The RegEx to apply to the Text.</param>
        /// <param name="value">The value that belongs with the Text (basically, the value used to validate, or a tax id of error)</param>
        /// <returns>The Text Without any alterations.</returns>
        [Syvetix.Common.XmlExecutor.Method("Validates the string against a regular expression, value is used for the error message if there is no match.  The input text is returned no matter the result of the validation")]
        public string ValidateRegEx(string Text, string RegEx, string value, Severity Severity = Severity.Error, int ErrorID = 5015)
        {
            // Matching ignores case and is unanchored, so the pattern itself must use ^ and $ to
            // require a whole-field match. A null Text is tested as an empty string.
            var regEx = new Regex(RegEx, RegexOptions.IgnoreCase);
            string test = Text ?? "";
            MatchCollection matches = regEx.Matches(test);

            if (matches.Count <= 0)
            {
                var valueTag = this.LastGetValue;

                // The value argument becomes the error message. LastGetValue records which tag was
                // being read when the check failed. The error takes the Severity given.
                Errors.Add(new EFPError(value, EFPErrorType.ParsingError, (EFPErrorSeverity)Severity, GetString("CompanyID"), GetEmployeeOrVendorID(), GetFriendlyEmployeeOrCompany(), valueTag, null, ErrorID));
            }

            return Text;
        }


        #endregion Validation Methods
        #region FIELD VALIDATION

        private Dictionary<string, List<string>> valid1099RDistributionCodesCombinations = new Dictionary<string, List<string>>()
                        {
                            {"1", new List<string>(){"8", "B", "D", "L", "P"}},
                            {"2", new List<string>(){"8", "B", "D", "P"}},
                            {"3", new List<string>(){"D"}},
                            {"4", new List<string>(){"8", "A", "B", "D", "G", "H", "L", "P"}},
                            {"5", new List<string>()},
                            {"6", new List<string>(){"W"}},
                            {"7", new List<string>(){"A", "B", "D"}},
                            {"8", new List<string>(){"1", "2", "4", "B", "J"}},
                            {"9", new List<string>()},
                            {"A", new List<string>(){"4", "7"}},
                            {"B", new List<string>(){"1", "2", "4", "7", "8", "G", "L", "P", "U"}},
                            {"D", new List<string>(){"1", "2", "3", "4", "7"}},
                            {"E", new List<string>()},
                            {"F", new List<string>()},
                            {"G", new List<string>(){"4", "B"}},
                            {"H", new List<string>(){"4"}},
                            {"J", new List<string>(){"8", "P"}},
                            {"L", new List<string>(){"1", "4", "B"}},
                            {"N", new List<string>()},
                            {"P", new List<string>(){"1", "2", "4", "B", "J"}},
                            {"Q", new List<string>()},
                            {"R", new List<string>()},
                            {"S", new List<string>()},
                            {"T", new List<string>()},
                            {"U", new List<string>(){"B"}},
                            {"W", new List<string>(){"6"}}
                        };

        public string Validate1099RDistributionCode(string value)
        {
            string distribution = "";

            // Null or empty codes skip all checks and are returned unchanged.
            if (!string.IsNullOrEmpty(value))
            {
                distribution = value.ToUpper().Trim();
            }

            // always consist of 1 or 2 alphanumeric codes or a
            // combination of both
            if (distribution.Length > 0)
            {
                // The first character must be a known code. The second must be listed under the
                // first code as an allowed partner.
                string firstChar = distribution.Substring(0, 1);
                // check if code is valid
                if (!valid1099RDistributionCodesCombinations.ContainsKey(firstChar))
                {
                    Errors.Add(new EFPError("Invalid distribution code  See 1099-R instructions.", EFPErrorType.ParsingError, EFPErrorSeverity.Error, GetString("CompanyID"), GetEmployeeOrVendorID(), GetFriendlyEmployeeOrCompany(), "DistributionCode", null));
                    return value;
                }
                // A and D cannot be used alone
                if (distribution.Length == 1)
                {
                    // A or D on their own are rejected because they need a partner code.
                    if (firstChar == "A" || firstChar == "D")
                    {
                        Errors.Add(new EFPError("Distribution Code A and D must be used in combination with another code.  They cannot be used alone.", EFPErrorType.ParsingError, EFPErrorSeverity.Error,
                            GetString("CompanyID"), GetEmployeeOrVendorID(), GetFriendlyEmployeeOrCompany(), "DistributionCode", null));
                        return value;
                    }
                }
                // validate code combinations
                if (distribution.Length > 1)
                {
                    string secondChar = distribution.Substring(1, 1);
                    if (!valid1099RDistributionCodesCombinations[firstChar].Contains(secondChar))
                    {
                        Errors.Add(new EFPError("Distribution code is invalid  An invalid combination was used.", EFPErrorType.ParsingError, EFPErrorSeverity.Error,
                            GetString("CompanyID"), GetEmployeeOrVendorID(), GetFriendlyEmployeeOrCompany(), "DistributionCode", null));
                    }
                    // Codes longer than two characters get both the combination check on the first
                    // pair and the too-many-codes error.
                    if (distribution.Length > 2)
                    {
                        Errors.Add(new EFPError("A maximum of two distribution codes are allowed per 1099-R.  If more than two codes apply, you must file separate 1099-Rs", EFPErrorType.ParsingError, EFPErrorSeverity.Error,
                            GetString("CompanyID"), GetEmployeeOrVendorID(), GetFriendlyEmployeeOrCompany(), "DistributionCode", null));

                    }
                }
            }
            // The original value is returned, not the trimmed upper-case copy, so validation never
            // changes the output.
            return value;
        }

        #endregion

        #endregion
    }
}
