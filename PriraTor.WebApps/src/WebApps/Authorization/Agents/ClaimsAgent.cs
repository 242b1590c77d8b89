namespace PriraTor.WebApps.Authorization.Agents
{
    /// <summary>
    /// Any principal holding a claim of this type with this value.
    /// </summary>
    public class ClaimsAgent : IAgent
    {
        public ClaimsAgent(string type, string value)
        {
            Type = type;
            Value = value;
        }

        public string Type { get; }

        public string Value { get; }
    }
}
