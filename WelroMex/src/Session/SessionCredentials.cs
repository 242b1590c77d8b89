namespace WelroMex.Session
{
    /// <summary>
    /// The username and password the user signed in with, kept in the session so that integrations
    /// can pass them on. Only this assembly sets them.
    /// </summary>
    public class SessionCredentials
    {
        public string Username { get; internal set; }
        public string Password { get; internal set; }
    }
}
