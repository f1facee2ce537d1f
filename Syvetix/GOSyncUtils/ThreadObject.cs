namespace GOSyncUtils
{
    /// <summary>
    /// One segment of a sync object for a thread that makes and sends its file over its own connection.
    /// </summary>
    public class ThreadObject
    {
        public string Connection;
        public int PCID;
        public int SyncID;
        public int Segment;
        public SyncObject SyncObj;
        public bool Transmitted;
    }
}
