using System;
using System.Data.SqlClient;
using Syvetix.GSUtils;

namespace Syvetix
{
    public partial class GreatPlainsIntegration
    {
        /// <summary>
        /// The Dynamics GP version installed for a company: product 0 (GP itself) in the system
        /// database's DU000020. Its build is the service pack level.
        /// </summary>
        public class Version
        {
            public readonly int Major, Minor, Build;
            private readonly string edition;

            public Version(short gpCompanyId, SqlConnection systemDb, string edition)
            {
                this.edition = edition;
                SqlCommand cmd = new SqlCommand("SELECT versionMajor, versionMinor, versionBuild FROM DU000020 WHERE companyID = @CompanyID AND PRODID = 0", systemDb);
                cmd.Parameters.AddWithValue("@CompanyID", gpCompanyId);
                using (GSSqlDataReader dr = (GSSqlDataReader)cmd.ExecuteReader())
                {
                    if (dr.Read())
                    {
                        Major = dr.GetInt("versionMajor");
                        Minor = dr.GetInt("versionMinor");
                        Build = dr.GetInt("versionBuild");
                    }
                }
            }

            public string GetPackNum()
            {
                return Build.ToString();
            }

            public override string ToString()
            {
                return Major + "." + Minor + "." + Build + " " + edition;
            }
        }

        /// <summary>
        /// A local tax as it is reported: state, local code and municipality (PSD code in PA). Keys
        /// with the same three are equal, so their wages add up in one row.
        /// </summary>
        public class LocalKey
        {
            public readonly string State, Local, Municipality, LocalityName;
            public readonly GreatPlains.LocalTaxType TaxType;

            public LocalKey(string state, string local, string municipality, string localityName, GreatPlains.LocalTaxType taxType)
            {
                State = state;
                Local = local;
                Municipality = municipality;
                LocalityName = localityName;
                TaxType = taxType;
            }

            public override string ToString() { return State + "~" + Local + "~" + Municipality; }
            public override bool Equals(object obj) { return obj is LocalKey && obj.ToString() == ToString(); }
            public override int GetHashCode() { return ToString().GetHashCode(); }
        }

        /// <summary>
        /// A GP payroll code of one payroll record type (2 deduction, 5 local tax) mapped for the NJ W-2.
        /// </summary>
        public class NJDedKey
        {
            public readonly string PayCode;
            public readonly int PayrollRecordType;

            public NJDedKey(string payCode, int payrollRecordType)
            {
                PayCode = payCode;
                PayrollRecordType = payrollRecordType;
            }

            public override string ToString() { return PayCode + "~" + PayrollRecordType; }
            public override bool Equals(object obj) { return obj is NJDedKey && obj.ToString() == ToString(); }
            public override int GetHashCode() { return ToString().GetHashCode(); }
        }

        public class EmpStateKey
        {
            public readonly string EmployeeID, State;

            public EmpStateKey(string employeeId, string state)
            {
                EmployeeID = employeeId;
                State = state;
            }

            public override string ToString() { return EmployeeID + "~" + State; }
            public override bool Equals(object obj) { return obj is EmpStateKey && obj.ToString() == ToString(); }
            public override int GetHashCode() { return ToString().GetHashCode(); }
        }

        /// <summary>
        /// A GSOTHERDEDMAP row: DeductionAmount names the EmployeeOtherDeduction column the amount goes to.
        /// </summary>
        public class OtherDedMap
        {
            public readonly string Type, GSCode, DeductionAmount, MunicipalityCode;

            public OtherDedMap(string type, string gsCode, string deductionAmount, string municipalityCode)
            {
                Type = type;
                GSCode = gsCode;
                DeductionAmount = deductionAmount;
                MunicipalityCode = municipalityCode;
            }
        }

        /// <summary>
        /// The work period a transaction pays for (TRXBEGDT to TRXENDDT).
        /// </summary>
        public class DateRange
        {
            public readonly DateTime Begin, End;

            public DateRange(DateTime begin, DateTime end)
            {
                Begin = begin;
                End = end;
            }
        }

        /// <summary>
        /// A GS401KMAP row: the 401k bank and the EmployeeContribution401k column a payroll code fills.
        /// </summary>
        public class Map401k
        {
            public readonly string Bank, MDSField;

            public Map401k(string bank, string mdsField)
            {
                Bank = bank;
                MDSField = mdsField;
            }
        }

        public class OwnerInfo
        {
            public readonly decimal Percentage;
            public readonly string FamilyCode;

            public OwnerInfo(decimal percentage, string familyCode)
            {
                Percentage = percentage;
                FamilyCode = familyCode;
            }
        }

        /// <summary>
        /// An employee's Darwin (Thinkware) 401k facts, in the order of the arguments: the 401k hire
        /// date is the first eligible date, user date 1 the rehire date, user date 5 the match
        /// eligible date and user text 1 the key employee indicator.
        /// </summary>
        public class DarwinEmployeeInfo
        {
            public readonly DateTime FirstEligibleDate, ReHireDate, MatchEligibleDate;
            public readonly bool HighlyCompensatedIndicator;
            public readonly string HighlyCompensatedDesc, KeyEmployeeIndicator;

            public DarwinEmployeeInfo(DateTime thinkware401kHireDate, int highComp, string hcDesc, DateTime twUserDefDate1, DateTime twUserDefDate5, string twUserDefText1)
            {
                FirstEligibleDate = thinkware401kHireDate;
                HighlyCompensatedIndicator = highComp == 1;
                HighlyCompensatedDesc = hcDesc;
                ReHireDate = twUserDefDate1;
                MatchEligibleDate = twUserDefDate5;
                KeyEmployeeIndicator = twUserDefText1;
            }
        }
    }
}
