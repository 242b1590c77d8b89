namespace WelroMex.New_Core.Types.Configuration
{
    public class ConnectorSettings
    {
        public string Endpoint { get; set; }
        public string ApiKey { get; set; }
        /// <summary>
        /// Plain settings holder; Enabled is false unless set.
        /// </summary>
        public bool Enabled { get; set; }
    }
}
