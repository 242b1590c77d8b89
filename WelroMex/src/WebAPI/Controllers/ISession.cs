using System;
using System.Collections.Generic;
using System.Security.Principal;
using WelroMex.Integrations;

namespace WelroMex.WebAPI.Controllers
{
    /// <summary>
    /// Session object
    /// </summary>
    public interface ISession
    {
        /// <summary>
        /// Whether the session is valid; each implementation decides how. Only Credentials and Host
        /// are settable here; the others are read-only, though the returned Integrations list may
        /// still be modifiable.
        /// </summary>
        bool Valid { get; }
        /// <summary>
        /// Session Token
        /// </summary>
        string Token { get; }
        /// <summary>
        /// Datetime when the session record was created
        /// </summary>
        DateTime Created { get; }
        /// <summary>
        /// Principal
        /// </summary>
        IPrincipal Principal { get; }
        /// <summary>
        /// Session Credentials
        /// </summary>
        SessionCredentials Credentials { get; set; }
        /// <summary>
        /// Session Integrations
        /// </summary>
        IList<SessionIntegration> Integrations { get; }
        /// <summary>
        /// Host
        /// </summary>
        string Host { get; set; }
    }
}
