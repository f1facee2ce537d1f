/*
 * Holds the wizard state for one filing submission. Most properties work in two modes. While
 * FilingInfo is attached, their getters read from it or derive a value from it. Otherwise they
 * return a locally stored backing field. Only the FilePath, SelectedEFileOption and EFileOptions
 * setters also write through to FilingInfo. Completion of a submission is reported to subscribers
 * through an event raised by OnSubmissionComplete.
 */
using System;
using System.IO;
using Syvetix.Registration;
using System.Collections.Generic;
using Syvetix.WizardControl;

namespace Syvetix.StandAloneFiler
{
    /// <summary>
    /// A new instance has FilingInfo null, so every mirrored property starts by returning its local
    /// backing field.
    /// </summary>
    public class SubmitterWizardState : WizardState
    {
        public SubmitterWizardState()
        { }

        public const string WebKey = "WEB_KEY_PLACEHOLDER";

        //for serialization between stand alone filer form and the web form
        public FilingInfo FilingInfo = null;

        /// <summary>
        /// Nothing in this class reads this field; it is only carried along with the state.
        /// </summary>
        public Syvetix.Registration.RegistrationInfo RegistrationInfo = null;

        string _outputDirectory;
        /// <summary>
        /// The setter updates only the local field, so while FilingInfo is attached an assigned
        /// value is not returned by the getter.
        /// </summary>
        public string OutputDirectory
        {
            get
            {
                if (FilingInfo != null)
                    return FilingInfo.OutputDirectory;
                return _outputDirectory;
            }
            set { _outputDirectory = value; }
        }

        string _filePath;
        /// <summary>
        /// The setter writes both FilingInfo.OutputFileName and the local field, so the value is
        /// still returned after FilingInfo is set back to null.
        /// </summary>
        public string FilePath
        {
            get
            {
                if (FilingInfo != null)
                    return FilingInfo.OutputFileName;
                return _filePath;
            }
            set
            {
                if (FilingInfo != null)
                    FilingInfo.OutputFileName = value;
                _filePath = value;
            }
        }

        string _totalsHtmlFilePath;
        public string TotalsHtmlFilePath
        {
            get
            {
                // The path is obtained from FilingInfo on every read rather than cached.
                if (FilingInfo != null)
                    return FilingInfo.GetTotalsFile();
                return _totalsHtmlFilePath;
            }
            set { _totalsHtmlFilePath = value; }
        }

        string _errorsHtmlFilePath;
        public string ErrorsHtmlFilePath
        {
            get
            {
                if (FilingInfo != null)
                    return FilingInfo.GetMessagesFile();
                return _errorsHtmlFilePath;
            }
            set { _errorsHtmlFilePath = value; }
        }

        string _excelFilePath;
        public string ExcelFilePath
        {
            get
            {
                // The file name is fixed: an OutputDirectory of C:\Out gives C:\Out\Excel
                // Output.xls.
                if (FilingInfo != null)
                    return Path.Combine(FilingInfo.OutputDirectory, "Excel Output.xls");
                return _excelFilePath;
            }
            set { _excelFilePath = value; }
        }

        string _mediaLablePath;
        public string MediaLabelPath
        {
            get
            {
                if (FilingInfo != null)
                    return FilingInfo.MediaLabelPath;
                return _mediaLablePath;
            }
            set
            {
                _mediaLablePath = value;
            }
        }

        EFileOption _selectedEFileOption;
        /// <summary>
        /// This uses the same write-through as FilePath, so the selection stays in step with
        /// FilingInfo and survives detaching it.
        /// </summary>
        public EFileOption SelectedEFileOption
        {
            get
            {
                if (FilingInfo != null)
                    return FilingInfo.SelectedEFileOption;
                return _selectedEFileOption;
            }
            set
            {
                if (FilingInfo != null)
                    FilingInfo.SelectedEFileOption = value;
                _selectedEFileOption = value;
            }
        }

        EFileOption[] _eFileOptions;
        public EFileOption[] EFileOptions
        {
            get
            {
                if (FilingInfo != null)
                    return FilingInfo.EFileOptions;
                return _eFileOptions;
            }
            set
            {
                if (FilingInfo != null)
                    FilingInfo.EFileOptions = value;
                _eFileOptions = value;
            }
        }

        string _crmJurisdiction;
        /// <summary>
        /// CrmJurisdiction, CrmSubType and CrmTaxType update only their local fields, so
        /// assignments show only while FilingInfo is null.
        /// </summary>
        public string CrmJurisdiction
        {
            get
            {
                if (FilingInfo != null)
                    return FilingInfo.JurisdictionAbbr;
                return _crmJurisdiction;
            }
            set
            {
                _crmJurisdiction = value;
            }
        }

        string _crmSubType;
        public string CrmSubType
        {
            get
            {
                if (FilingInfo != null)
                    return FilingInfo.SubType;
                return _crmSubType;
            }
            set
            {
                _crmSubType = value;
            }
        }

        /// <summary>
        /// This field is the backing store for CrmTaxType.
        /// </summary>
        string _crmMagMediaType;
        public string CrmTaxType
        {
            get
            {
                if (FilingInfo != null)
                    return FilingInfo.TaxType;
                return _crmMagMediaType;
            }
            set
            {
                _crmMagMediaType = value;
            }
        }

        /// <summary>
        /// These auto-properties are purely local and are never taken from FilingInfo.
        /// </summary>
        public int AtlasID
        {
            get;
            set;
        }
        
        public string SubmissionType
        {
            get;
            set;
        }

        public string Jurisdiction
        {
            get;
            set;
        }

        public string Type
        {
            get;
            set;
        }

        public DateTime ReportingPeriodBeginDate
        {
            get;
            set;
        }

        public DateTime ReportingPeriodEndDate
        {
            get;
            set;
        }

        public bool HasSpec
        {
            get;
            set;
        }

        public bool FromStandAloneFiler
        {
            get;
            set;
        }

        /// <summary>
        /// As with OutputDirectory, an assigned count is hidden while FilingInfo is attached.
        /// </summary>
        int _totalEmployees;
        public int TotalEmployees
        {
            get
            {
                if (FilingInfo != null)
                    return FilingInfo.TotalEmployees;
                return _totalEmployees;
            }
            set
            {
                _totalEmployees = value;
            }
        }

        List<TransmittalFormInfo> _transmittalFormInfos;
        public List<TransmittalFormInfo> TransmittalFormInfos
        {
            get
            {
                if (FilingInfo != null)
                {
                    // The list is copied from FilingInfo only on the first read and reused
                    // afterwards. Later changes to FilingInfo's collection do not appear here, and
                    // a list assigned through the setter prevents the copy.
                    if (_transmittalFormInfos == null)
                    {
                        _transmittalFormInfos = new List<TransmittalFormInfo>();
                        foreach (TransmittalFormInfo tfi in FilingInfo.TransmittalFormInfos)
                        {
                            _transmittalFormInfos.Add(tfi);
                        }
                    }
                }
                return _transmittalFormInfos;
            }
            set
            {
                _transmittalFormInfos = value;
            }
        }

        /// <summary>
        /// The attribute targets the compiler-generated delegate field, so subscribers are left out
        /// when the state is binary-serialized.
        /// </summary>
        [field: NonSerialized]
        public event SubmissionCompleteDelegate SubmissionCompleteEvent;
        public void OnSubmissionComplete(bool success)
        {
            // The null check skips raising the event when nothing has subscribed.
            if (SubmissionCompleteEvent != null)
                SubmissionCompleteEvent(success);
        }
    }
}
