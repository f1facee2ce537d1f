using System.Collections.Generic;

namespace Syvetix.EFP
{
    public static class LoopingMethodHelper
    {
        /// <summary>
        /// The PA locals outside Act 32's combined reports: 005122 (Philadelphia, which files on its own) and 004508
        /// (Berea-Employer, not subject to Act 32), as EFileCreator's combined Act 32 totals name them.
        /// </summary>
        public static readonly IEnumerable<string> PaAct32ExemptLocals = new[] { "005122", "004508" };
    }
}
