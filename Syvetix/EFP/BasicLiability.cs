using System;

namespace Syvetix.EFP
{
    /// <summary>
    /// Useful in datagridviews -- binds a Type-Jurisdciton pair to a date/liabilitycombo
    /// </summary>
	public class BasicLiability
	{
        /// <summary>
        /// Each row carries its own key so rows for several pairs can sit in one list.
        /// </summary>
        public TypeJur PK;
        public DateTime CheckDate;
        public decimal LiabilityAmount;
        /// <summary>
        /// Wages subject to the tax on this check date, alongside the tax owed on them.
        /// </summary>
        public decimal SubjectWages;

        public BasicLiability(TypeJur pk, DateTime checkDate, decimal liabilityAmount, decimal subjectWages)
        {
            this.PK = pk;
            this.CheckDate = checkDate;
            this.LiabilityAmount = liabilityAmount;
            this.SubjectWages = subjectWages;
        }
    }
}
