using System;

namespace Syvetix.EFP
{
    /// <summary>
    /// Syvetix treats the set of the type of a given tax and its jurisdiction
    /// (such as "OH CIT") as a primary key into its rules database. This class
    /// simply binds a string for the type with a string for the jurisdiction
    /// </summary>
	public class TypeJur : IComparable<TypeJur>
    {
        public string Type;
        public string Jurisdiction;

        public TypeJur(string type, string jurisdiction)
        {
            this.Type = type;
            this.Jurisdiction = jurisdiction;
        }

        public override int GetHashCode()
        {
            // Equal pairs give equal sums, as Equals requires; a null Type or Jurisdiction throws
            // here.
            return Type.GetHashCode() + Jurisdiction.GetHashCode();
        }

        /// <summary>
        /// used by the .Contains() function for dictionary objects
        /// </summary>
        public override bool Equals(object obj)
        {
            // A direct cast, so passing a non-TypeJur object throws InvalidCastException rather
            // than returning false.
            TypeJur other = (TypeJur)obj;
            if (other == null)
            {
                return false;
            }
            // Comparison is ordinal and case-sensitive, so "oh" and "OH" are different keys.
            return other.Type == Type && other.Jurisdiction == Jurisdiction;
        }

        public override string ToString()
        {
            // Jurisdiction first, so ("CIT", "OH") prints as "OH CIT".
            return Jurisdiction + " " + Type;
        }

        /// <summary>
        /// Gives us a means for extracting the description in a loop
        /// </summary>
        public string ToStringWithJurisdictionName()
        {
            return this.Jurisdiction + " " + this.Type;
        }

        /// <summary>
        /// If the description was missing
        /// </summary>
        public string JurisdictionName // used for description
        {
            get
            {
                // Always empty, whatever the jurisdiction.
                return "";
            }
        }

        public static bool operator ==(TypeJur x, TypeJur y)
        {
            object objX = x as object;
            object objY = y as object;

            if (objX == null && objY == null)
            {
                return true;
            }
            else if (objX == null && objY != null)
            {
                return false;
            }
            else if (objX != null && objY == null)
            {
                return false;
            }
            // Both sides are non-null here, so Equals sees a real TypeJur.
            return x.Equals(y);
        }

        public static bool operator !=(TypeJur x, TypeJur y)
        {
            if (object.ReferenceEquals(x, null) != object.ReferenceEquals(y, null))
            {
                // One is NULL, the other is not NULL
                return true;
            }

            if (object.ReferenceEquals(x, null))
            {
                // Both are NULL
                return false;
            }

            return !x.Equals(y);
        }

        public int CompareTo(TypeJur other)
        {
            // Prefixing "US" with an underscore sorts federal pairs ahead of states, since '_'
            // orders before letters here.
            string thisSortCat = this.Jurisdiction == "US" ? ("_" + this.Jurisdiction) : this.Jurisdiction;
            // Type is appended with no separator, so jurisdiction and type are compared as one
            // string.
            thisSortCat += this.Type;
            string otherSortCat = other.Jurisdiction == "US" ? ("_" + other.Jurisdiction) : other.Jurisdiction;
            otherSortCat += other.Type;
            // Culture-sensitive string comparison; a null other throws.
            return thisSortCat.CompareTo(otherSortCat);
        }
    }
}
