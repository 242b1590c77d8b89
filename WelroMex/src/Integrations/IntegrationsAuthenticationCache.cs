/*
 * Keeps connector credentials in memory as username/password pairs keyed by connector id; setting
 * an id again overwrites it, deleting an absent id does nothing, and a lookup for an unknown id
 * returns null.
 */
using System;
using System.Collections.Generic;

namespace WelroMex.Integrations
{
    public class IntegrationsAuthenticationCache
    {
        private Dictionary<string, Tuple<string, string>> _credentials;        
        public IntegrationsAuthenticationCache()
        {
            _credentials = new Dictionary<string, Tuple<string, string>>();
        }

        /// <summary>
        /// A null id makes the dictionary throw ArgumentNullException.
        /// </summary>
        public Tuple<string, string> GetForConnector(string id)
        {
            if (_credentials.ContainsKey(id))
            {
                return _credentials[id];
            }

            return null;
        }

        public void SetCredentials(string id, string username, string password)
        {
            _credentials[id] = new Tuple<string, string>(username, password);
        }

        public void DeleteCredentials(string id)
        {
            _credentials.Remove(id);
        }
    }
}
