// Stand-in for System.DirectoryServices.AccountManagement, a framework assembly that Mono does not ship:
// the principal context, user and group lookups and credential checks that the site's directory sign-in
// calls, done over LDAP with Mono's System.DirectoryServices. Built with Mono's mcs by
// Directory.Build.targets under the framework assembly's name, version and public key, so that the site's
// references find it in bin. Own code, written from the site's calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.DirectoryServices;
using System.Linq;
using System.Reflection;

[assembly: AssemblyVersion("4.0.0.0")]

namespace System.DirectoryServices.AccountManagement
{
    public enum ContextType
    {
        Machine,
        Domain,
        ApplicationDirectory
    }

    /// <summary>
    /// A directory server (Name), optionally a container in it, and the account that binds to it.
    /// </summary>
    public class PrincipalContext : IDisposable
    {
        private readonly string _password;

        public PrincipalContext(ContextType contextType, string name, string userName, string password)
            : this(contextType, name, null, userName, password)
        {
        }

        public PrincipalContext(ContextType contextType, string name, string container, string userName, string password)
        {
            ContextType = contextType;
            Name = name;
            Container = container;
            UserName = userName;
            _password = password;
            // As the framework's does, a directory context contacts its server when it is made.
            if (contextType != ContextType.Machine && !string.IsNullOrEmpty(name))
                try
                {
                    var server = name.Split('/')[0].Split(':');
                    using (var client = new System.Net.Sockets.TcpClient())
                        if (!client.ConnectAsync(server[0], server.Length > 1 ? int.Parse(server[1]) : 389).Wait(5000))
                            throw new TimeoutException();
                }
                catch (Exception e)
                {
                    throw new PrincipalServerDownException("The server could not be contacted.", e);
                }
        }

        public ContextType ContextType { get; }

        public string Name { get; }

        public string Container { get; }

        public string UserName { get; }

        internal string Path => "LDAP://" + Name + (string.IsNullOrEmpty(Container) ? "" : "/" + Container);

        internal DirectoryEntry Root() => new DirectoryEntry(Path, UserName, _password);

        /// <summary>
        /// The entry of the distinguished name, read with the context's account on a connection of its own
        /// (Mono's search results share the searcher's connection, which ends with the searcher).
        /// </summary>
        internal DirectoryEntry Entry(string distinguishedName) => new DirectoryEntry("LDAP://" + Name + "/" + distinguishedName, UserName, _password);

        internal IEnumerable<SearchResult> Search(string filter)
        {
            using (var searcher = new DirectorySearcher(Root(), filter))
                return searcher.FindAll().Cast<SearchResult>().ToList();
        }

        /// <summary>
        /// True when the directory accepts the password for the account of this name.
        /// </summary>
        public bool ValidateCredentials(string userName, string password)
        {
            if (string.IsNullOrEmpty(password))
                return false;
            try
            {
                // An LDAP server binds by distinguished name: a name that is none is looked up with the
                // context's account. Reading the entry binds as the user (Mono's DirectoryEntry has no
                // NativeObject).
                var name = (userName ?? "").Contains("=") ? userName : UserPrincipal.FindByIdentity(this, userName)?.DistinguishedName;
                if (name == null)
                    return false;
                using (var entry = new DirectoryEntry(Path, name, password))
                {
                    entry.RefreshCache();
                    return true;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        public void Dispose()
        {
        }
    }

    public class PrincipalServerDownException : SystemException
    {
        public PrincipalServerDownException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }

    public abstract class Principal : IDisposable
    {
        private DirectoryEntry _entry;

        protected Principal(PrincipalContext context)
        {
            Context = context;
        }

        public PrincipalContext Context { get; }

        public string Name { get; protected set; }

        public string DistinguishedName { get; protected set; }

        public string StructuralObjectClass { get; protected set; }

        internal abstract string ObjectClass { get; }

        internal static T From<T>(T principal, SearchResult result) where T : Principal
        {
            principal.Name = first(result, "cn") ?? first(result, "name");
            // A directory without the distinguishedName attribute gives the name in the result's path.
            principal.DistinguishedName = first(result, "distinguishedName") ?? result.Path.Substring(result.Path.IndexOf('/', "LDAP://".Length) + 1);
            principal._entry = principal.Context.Entry(principal.DistinguishedName);
            var classes = result.Properties["objectClass"];
            principal.StructuralObjectClass = classes.Count > 0 ? classes[classes.Count - 1]?.ToString() : principal.ObjectClass;
            return principal;
        }

        private static string first(SearchResult result, string property)
        {
            // Mono's result holds no collection for an attribute the entry lacks.
            var values = result.Properties[property];
            return values?.Count > 0 ? values[0]?.ToString() : null;
        }

        /// <summary>
        /// The directory entry the principal was read from.
        /// </summary>
        public object GetUnderlyingObject() => _entry;

        public void Dispose() => _entry?.Dispose();
    }

    public class UserPrincipal : Principal
    {
        public UserPrincipal(PrincipalContext context) : base(context)
        {
        }

        internal override string ObjectClass => "user";

        /// <summary>
        /// The user whose account name, user principal name, common name or distinguished name (the
        /// distinguishedName attribute, or entryDN where the directory names it so) is the identity; null when none is.
        /// </summary>
        public static UserPrincipal FindByIdentity(PrincipalContext context, string identityValue)
        {
            var value = escape(identityValue);
            var result = context.Search($"(&(objectClass=user)(|(sAMAccountName={value})(userPrincipalName={value})(cn={value})(distinguishedName={value})(entryDN={value})))").FirstOrDefault();
            return result == null ? null : From(new UserPrincipal(context), result);
        }

        internal static string escape(string value)
        {
            return string.Concat((value ?? "").Select(c => c == '\\' || c == '*' || c == '(' || c == ')' || c == '\0' ? "\\" + ((int)c).ToString("x2") : c.ToString()));
        }
    }

    public class GroupPrincipal : Principal
    {
        public GroupPrincipal(PrincipalContext context) : base(context)
        {
        }

        internal override string ObjectClass => "group";
    }

    /// <summary>
    /// Finds the principals of the query filter's kind in the filter's context.
    /// </summary>
    public class PrincipalSearcher : IDisposable
    {
        public PrincipalSearcher(Principal queryFilter)
        {
            QueryFilter = queryFilter;
        }

        public Principal QueryFilter { get; set; }

        public PrincipalSearchResult<Principal> FindAll()
        {
            var context = QueryFilter.Context;
            var kind = QueryFilter.ObjectClass;
            return new PrincipalSearchResult<Principal>(context.Search($"(objectClass={kind})")
                .Select(result => kind == "group"
                    ? (Principal)Principal.From(new GroupPrincipal(context), result)
                    : Principal.From(new UserPrincipal(context), result))
                .ToList());
        }

        public void Dispose()
        {
        }
    }

    public class PrincipalSearchResult<T> : IEnumerable<T>, IDisposable
    {
        private readonly IReadOnlyList<T> _results;

        internal PrincipalSearchResult(IReadOnlyList<T> results)
        {
            _results = results;
        }

        public IEnumerator<T> GetEnumerator() => _results.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public void Dispose()
        {
        }
    }
}
