namespace WelroMex.Integrations
{
    /// <summary>
    /// This class holds the client's API key.
    /// </summary>
    public class ApiKeyAuthorisation
    {
        public ApiKeyAuthorisation(string key)
        {
            // The key is stored exactly as given; a null or empty key is not rejected here.
            Key = key;
        }

        public string Key { get; }
    }
}
