/*
 * Body of a permission search. Types limits which sources are searched, with null meaning both,
 * and the handler reads only the first entry of Terms.
 */
using System.Collections.Generic;
using WelroMex.WebAPI.Administration.Models;

namespace WelroMex.API.Administration.Permissions.Models
{
    public class AuthorizationQueryModel
    {
        public IEnumerable<string> Types { get; set; }
        public IEnumerable<AuthorizationQueryTermModel> Terms { get; set; }
        public string Resource { get; set; }
        public IEnumerable<AuthorizationEntryModel> Superset { get; set; }
    }
}
