/*
 * Stores one named total for a company, with an optional total type, and renders its boxed value
 * three ways: raw text, display text and a parsed decimal. FormattedString picks the display
 * format from the value's runtime type and, for decimals whose name contains "Tax Rate", uses the
 * private helpers to choose how many percent decimal places to show.
 */
using System;
using System.Linq;

namespace Syvetix.EFP
{
    [System.Serializable]
    public class EFPTotal
    {
        public EFPTotal()
        {
        }

        public EFPTotal(string totalName, object value, string companyID)
        {
            this.TotalName = totalName;
            this.Value = value;
            this.CompanyID = companyID;
        }

        /// <summary>
        /// Runs the three-argument constructor first, then sets only the total type.
        /// </summary>
        public EFPTotal(string totalName, object value, string companyID, TotalType typeOfTotal)
            : this(totalName, value, companyID)
        {
            this.TypeOfTotal = typeOfTotal;
        }

        public string CompanyID { get; set; }
        public string TotalName { get; set; }
        public object Value { get; set; }
        public TotalType TypeOfTotal { get; set; }

        public string UnformattedString
        {
            get { return this.Value.ToString(); }
        }

        public string FormattedString
        {
            get 
            {
                // These type tests match the exact boxed type, so a boxed long or double falls
                // through to plain ToString.
                if (Value is decimal)
                {
                    if (TotalName.Contains("Tax Rate"))
                    {
                        return this.FormatPercentWithVariableDecimalPlaces((decimal)Value);
                    }
                    else
                    {
                        return ((decimal)this.Value).ToString("c");
                    }
                }
                else if (Value is int)
                {
                    return ((int)this.Value).ToString("n0");
                }
                else
                {
                    return this.Value.ToString();
                }
            }
        }

        public override string ToString()
        {
            return this.TotalName + "=" + this.Value.ToString();
        }

        /// <summary>
        /// Reparses the value's text, so "12.5" gives 12.5 and "abc" gives null; a null Value
        /// throws here, as in UnformattedString and ToString.
        /// </summary>
        public decimal? NumericValue
        {
            get 
            {
                decimal parseVal = 0;
                if (decimal.TryParse(this.Value.ToString(), out parseVal))
                {
                    return parseVal;
                }
                return null;
            }
        }
        
        /// <summary>
        /// Trace for 0.0625: "f15" gives "062500000000000" after the point, and four suffixes are
        /// not all zeros, so places is 2 and the result shows 6.25 %.
        /// </summary>
        private string FormatPercentWithVariableDecimalPlaces(decimal input)
        {
            string output = input.ToString("f15");
            string AfterDecimal = output.Substring(output.IndexOf('.') + 1);
           
            // Starts at -2 because the percent format multiplies by 100, moving two digits left of
            // the point.
            int GoodDecimalPlaces = -2;
            
            for(int i = 0; i < AfterDecimal.Length; i++)
            {
                string s = AfterDecimal.Substring(i);
                if (this.IsAllZeros(s))
                {
                    break;
                }
                GoodDecimalPlaces = GoodDecimalPlaces + 1;
            }
            
            return input.ToString("p" + Math.Max(GoodDecimalPlaces, 0).ToString());
        }
        
        /// <summary>
        /// An empty string counts as all zeros.
        /// </summary>
        private bool IsAllZeros(string value)
        {
            foreach (char c in value.ToCharArray())
            {
                if (c != '0')
                {
                    return false;
                }
            }
            return true;
        }
    }
}
