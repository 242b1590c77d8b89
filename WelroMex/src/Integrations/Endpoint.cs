/*
 * Holds a base URI and an HTTPS flag, both set once at construction; the flag defaults to false.
 */
using System;

namespace WelroMex.Integrations
{
    public class Endpoint
    {
        public Uri BaseUrl { get; }

        public bool HttpsEnabled { get; }

        public Endpoint(Uri baseUrl, bool httpsEnabled = false)
        {
            HttpsEnabled = httpsEnabled;
            BaseUrl = baseUrl;
        }
    }
}
