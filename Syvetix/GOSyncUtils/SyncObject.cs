namespace GOSyncUtils
{
    /// <summary>
    /// One object a GO sync uploads: the view it is read from (Origin, staged in the table Origin + "TABLE") and the
    /// table it fills at GO (Destination). The key columns, the flag and the table name the connectors give are not
    /// read by the sync.
    /// </summary>
    public class SyncObject
    {
        public string Origin;
        public string Destination;
        public int Segment;

        public SyncObject(string origin, string destination, string[] keyColumns = null, bool flag = false, string tableName = null)
        {
            Origin = origin;
            Destination = destination;
        }
    }
}
