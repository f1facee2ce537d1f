namespace IGOConnector
{
    /// <summary>
    /// What a sync gives back; the connectors upload their data instead and give none.
    /// </summary>
    public class PaycheckData
    {
    }
}
