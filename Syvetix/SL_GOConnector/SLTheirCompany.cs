/*
 * Wraps a TheirCompany and adds the Dynamics SL database name alongside the company ID. Two
 * instances are equal when both ID and database match, while hashing and ordering use the ID
 * alone.
 */
using System;

namespace SL_GOConnector
{
    [Serializable]
    public class SLTheirCompany : IGOConnector.TheirCompany, IComparable<SLTheirCompany>
    {
        public string CompanyId;
        public string Database;
        /// <summary>
        /// Backing field for the overridden TheirCompanyID; the setter does not update CompanyId.
        /// </summary>
        private string theirCompanyID;

        public SLTheirCompany(IGOConnector.TheirCompany comp) : base(comp.TheirCompanyID, comp.TheirCompanyName, comp.TheirMainPhoneNumber)
        {
            this.CompanyId = this.theirCompanyID = comp.TheirCompanyID;
            // Copying from a plain TheirCompany leaves Database as an empty string.
            this.Database = comp is SLTheirCompany ? ((SLTheirCompany)comp).Database : "";
        }

        public SLTheirCompany(string database, string companyId, string theirCompanyName, string theirMainPhoneNumber)
            : base(companyId, theirCompanyName, theirMainPhoneNumber)
        {
            this.CompanyId = companyId;
            this.Database = database;
            this.theirCompanyID = companyId;
        }

        public override string TheirCompanyID
        {
            get { return this.theirCompanyID; }
            set { this.theirCompanyID  = value; }
        }

        public override string ToString()
        {
            // Produces a label such as "Name (DB - 0100)".
            return string.Format("{0} ({1})", this.TheirCompanyName, this.Database + " - " + this.CompanyId);
        }
        
        public override int GetHashCode()
        {
            // Hashing the ID alone stays consistent with Equals, because equal instances share an
            // ID.
            return this.TheirCompanyID.GetHashCode();
        }

        public int CompareTo(SLTheirCompany other)
        {
            return TheirCompanyID.CompareTo(other.TheirCompanyID);
        }

        public override bool Equals(object obj)
        {
            // Calls Equals on this.Database, so Database must not be null.
            return obj is SLTheirCompany && 
                    this.TheirCompanyID.Equals(((SLTheirCompany)obj).TheirCompanyID) &&
                    this.Database.Equals(((SLTheirCompany)obj).Database);
        }
        
    }
}
