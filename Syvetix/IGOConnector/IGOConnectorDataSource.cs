using System.Collections.Generic;
using System.Data.SqlClient;
using GOSyncUtils;

namespace IGOConnector
{
    /// <summary>
    /// A payroll system whose company data a GO sync uploads (GP_GOConnector.GPConnector, SL_GOConnector.SLConnector).
    /// ToString is the name a sync picks it by.
    /// </summary>
    public interface IGOConnectorDataSource
    {
        /// <summary>The views copied and uploaded: their origin, the destination table at GO and its key columns.</summary>
        List<SyncObject> GetObjectsToSyncUp();

        /// <summary>Uploads the company's objects for the year to GO under the parent company and sync ID.</summary>
        PaycheckData GetGSCPayCheckData(int parentCompanyID, int syncID, TheirCompany company, int year, string server, string database, string username, string password);

        /// <summary>The company's name, address and phone, as the payroll system keeps them.</summary>
        string[] GetCompanyInfo(SqlConnection con, string companyID, string systemCatalogName);
    }
}
