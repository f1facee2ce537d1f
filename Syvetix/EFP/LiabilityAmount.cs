using System.Globalization;

namespace Syvetix.EFP
{
    /// <summary>
    /// Holds a decimal liability amount and the culture used to format it as currency
    /// </summary>
    public class LiabilityAmount
    {
        /// <summary>
        /// Public field with no range check, so a negative value is kept and formatted as given.
        /// </summary>
        public decimal Amount;
        public CultureInfo CurrencyCulture;

        public override string ToString()
        {
            // Formats with the currency symbol and separators of CurrencyCulture, so 1234.5 gives
            // "$1,234.50" under en-US.
            return Amount.ToString("c", CurrencyCulture);
        }

        public LiabilityAmount()
        {
            // Every instance starts in en-US so ToString never runs with a null culture; callers
            // may replace it afterwards.
            CurrencyCulture = new CultureInfo("en-US");
        }

        public LiabilityAmount(decimal amount)
            : this()
        {
            this.Amount = amount;
        }

        /// <summary>
        /// obj1 = ourliab is a string -- gives the .ToString value of this object
        /// </summary>
        public static implicit operator string(LiabilityAmount la)
        {
            // A null LiabilityAmount, which GetPaymentLiability returns when no checks were
            // processed, reads as 0.
            return (la ?? new LiabilityAmount(0)).ToString();
        }

        /// <summary>
        /// obj1 = ourliab is a decimal -- gives the value of this object
        /// </summary>
        public static implicit operator decimal(LiabilityAmount la)
        {
			// As with the string conversion, a null instance reads as 0.
			return la == null ? 0 : la.Amount;
        }

    }
}
