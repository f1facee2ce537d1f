using System;
using Syvetix.EFP.EFPCommon.EFPWebServiceSpace;

namespace Syvetix.EFP.Totalers
{
    /// <summary>
    /// Totaler for Unemployment Withholding.
    /// </summary>
    /// <seealso cref="Syvetix.EFP.UnemploymentFilingTotaler" />
    internal class UnemploymentWithholdingFilingTotaler : UnemploymentFilingTotaler
    {
        /// <summary>
        /// Determines whether a particular atlas type is supported.
        /// </summary>
        /// <param name="atlasType">Type of the atlas.</param>
        /// <returns>
        ///   <c>true</c> if the specified atlas type is supported; otherwise, <c>false</c>.
        /// </returns>
        public override bool SupportsAtlasType(string atlasType)
        {
            // This replaces the base match rather than adding to it, so this totaler never claims
            // plain "Unemployment".
            if (atlasType == "Unemployment-Withholding")
                return true;
            return false;
        }
    }
}
