namespace GOSyncUtils
{
    /// <summary>
    /// One segment of a sync object: the query that reads its rows, and the file made of them until it is uploaded.
    /// </summary>
    public class BulkToSyncObject
    {
        public int ParentCompanyID;
        public int SyncID;
        public int Segment;
        public string CompanyID;
        public SyncObject SyncObj;
        public string Query;
        public string FileLocation;
        public bool Transmitted;
    }
}
