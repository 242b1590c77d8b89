/*
 * A user session identified by a token, with a creation time, a principal, settable credentials
 * and host, and integration state keyed by Guid. The session can be invalidated, and integrations
 * are looked up by a string id, either with a try-get or with a fetch-or-create call.
 */
using System;
using System.Collections.Generic;
using System.Security.Principal;
using WelroMex.Integrations;

namespace WelroMex.Session
{
    public interface ISession
    {
        bool Valid { get; }
        string Token { get; }
        DateTime Created { get; }
        IPrincipal Principal { get; }
        SessionCredentials Credentials { get; set; }
        IDictionary<Guid, SessionIntegration> Integrations { get; }

        string Host { get; set; }

        void Invalidate();
        bool TryGetIntegration(string integrationId, out SessionIntegration integration);
        SessionIntegration GetOrCreateIntegration(string integrationId);
    }
}
