using System.Data;
using System.IO;
using System.Windows.Forms;

namespace Syvetix.EFP
{
    /// <summary>
    /// The payroll source of a data file already extracted: its MagDataSet XML.
    /// </summary>
    public class XmlSourceIntegration
    {
        /// <summary>
        /// The MagDataSet the XML holds. The schema is inferred as well, so the sections XmlToSqlSnapshot maps that
        /// the MagDataSet schema lacks (PaymentHistoryInfo, Company940ScheduleR, ...) are read too.
        /// </summary>
        public MagDataSet Extract(Stream xml, ProgressBar bar, ProgressBar bar2, Label label)
        {
            MagDataSet data = new MagDataSet();
            data.ReadXml(xml, XmlReadMode.InferSchema);
            return data;
        }
    }
}
