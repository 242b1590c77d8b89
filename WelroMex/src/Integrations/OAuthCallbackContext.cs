namespace WelroMex.Integrations
{
    /// <summary>
    /// Carried through an OAuth sign-in as its state, so the callback finds the session and the
    /// integration the sign-in was for.
    /// </summary>
    public class OAuthCallbackContext
    {
        public string SessionId { get; set; }

        public string IntegrationId { get; set; }
    }
}
