namespace WebAutomater
{
    /// <summary>
    /// One field of a posted form: its name and its value, sent as given.
    /// </summary>
    public class QueryPair
    {
        public readonly string Name, Value;

        public QueryPair(string name, string value)
        {
            Name = name;
            Value = value;
        }
    }
}
