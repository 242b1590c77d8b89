// Stand-in for System.DirectoryServices.AccountManagement, a framework assembly that Mono does not ship:
// the principal context, user and group lookups and credential checks that the site's directory sign-in
// calls, done over LDAP with Novell.Directory.Ldap, the library under Mono's System.DirectoryServices.
// Built with Mono's mcs by Directory.Build.targets under the framework assembly's name, version and public
// key, so that the site's references find it in bin. Own code, written from the site's calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.DirectoryServices;
using System.Linq;
using System.Reflection;
using System.Threading;
using Novell.Directory.Ldap;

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
                        if (!client.ConnectAsync(server[0], server.Length > 1 ? int.Parse(server[1]) : LdapConnection.DEFAULT_PORT).Wait(5000))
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

        /// <summary>
        /// The entry of the distinguished name with its attributes, read with the context's account; its
        /// connection is ended before it is handed out, so that no finalizer ends it later.
        /// </summary>
        internal DirectoryEntry Entry(string distinguishedName)
        {
            using (var connection = new Connection(Name, UserName, _password))
            {
                // Mono's DirectoryEntry reads over a given connection only through its internal constructor.
                var entry = (DirectoryEntry)Activator.CreateInstance(typeof(DirectoryEntry), BindingFlags.Instance | BindingFlags.NonPublic, null, new object[] { connection.Ldap }, null);
                entry.Path = "LDAP://" + Name + "/" + distinguishedName;
                entry.RefreshCache();
                return entry;
            }
        }

        internal IEnumerable<LdapEntry> Search(string filter)
        {
            using (var connection = new Connection(Name, UserName, _password))
            {
                var results = connection.Ldap.Search(Container ?? "", LdapConnection.SCOPE_SUB, filter, null, false);
                var entries = new List<LdapEntry>();
                while (results.hasMore())
                    entries.Add(results.next());
                return entries;
            }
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
                using (new Connection(Name, name, password))
                    return true;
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

    /// <summary>
    /// A connection to the directory server bound with an account. Novell's Disconnect (and its finalizer)
    /// closes the socket under the connection's reader thread: a reader between two replies then dies of
    /// an ObjectDisposedException, which ends the process, or the closing fails on the reader that just
    /// ended. So the server is asked to end the connection (unbind) and the reader ends at the end of the
    /// stream, after which neither has anything left to close.
    /// </summary>
    internal sealed class Connection : IDisposable
    {
        internal readonly LdapConnection Ldap = new LdapConnection();

        internal Connection(string server, string userName, string password)
        {
            var address = server.Split('/')[0].Split(':');
            try
            {
                Ldap.Connect(address[0], address.Length > 1 ? int.Parse(address[1]) : LdapConnection.DEFAULT_PORT);
                Ldap.Bind(userName, password);
            }
            catch
            {
                Dispose();
                throw;
            }
        }

        public void Dispose()
        {
            if (!Ldap.Connected)
                return;
            try
            {
                Ldap.SendRequest(new LdapUnbindRequest(null), null);
            }
            catch (LdapException)
            {
                return;
            }
            for (var waited = Stopwatch.StartNew(); Ldap.Connected && waited.ElapsedMilliseconds < 10000;)
                Thread.Sleep(1);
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

        internal static T From<T>(T principal, LdapEntry result) where T : Principal
        {
            principal.Name = first(result, "cn") ?? first(result, "name");
            // A directory without the distinguishedName attribute gives the name of the entry.
            principal.DistinguishedName = first(result, "distinguishedName") ?? result.DN;
            var classes = result.getAttribute("objectClass")?.StringValueArray;
            principal.StructuralObjectClass = classes?.Length > 0 ? classes[classes.Length - 1] : principal.ObjectClass;
            return principal;
        }

        private static string first(LdapEntry result, string property)
        {
            var values = result.getAttribute(property)?.StringValueArray;
            return values?.Length > 0 ? values[0] : null;
        }

        /// <summary>
        /// The directory entry the principal was read from, read when first asked for.
        /// </summary>
        public object GetUnderlyingObject() => _entry ?? (_entry = Context.Entry(DistinguishedName));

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
