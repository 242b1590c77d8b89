/*
 * Runs a private copy of the site for tests. It writes a settings XML derived from the
 * repository's default settings, then runs a start script with folders and ports passed through
 * environment variables. The constructor blocks until the site answers. Tests then use Client,
 * which keeps no cookies, or clients from SignedIn. Dispose runs the stop script, waits briefly
 * for the start process and deletes the temporary folder. Ports come from freePort before any
 * process binds them.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;
using System.Xml.Serialization;
using PriraTor.WebApps.Administration.Fields;
using PriraTor.WebApps.Administration.Infrastructure.Models;
using PriraTor.WebApps.Administration.Infrastructure.Models.SMTP;
using PriraTor.WebApps.SMTP.Rules;
using PriraTor.WebApps.SMTP.Rules.Actions;
using PriraTor.WebApps.SMTP.Rules.Conditions;
using PriraTor.WebApps.Administration.Infrastructure.Models.Pages;
using WelroMex.New_Core.Types;

namespace WelroMex.Tests.Harness
{
    /// <summary>
    /// Starts the built site through tools/start-harness (the README's start, fastcgi-mono-server4 behind nginx
    /// on 127.0.0.1, from a copy of the site whose Global.asax names <see cref="HarnessApplication"/>) in a
    /// temporary folder, so runs leave the checkout untouched.
    /// </summary>
    public class SiteFixture : IDisposable
    {
        /// <summary>
        /// A new folder per fixture. It holds settings.xml, the site copy, the run folder given to
        /// the stop script, and the watch and faa folders named in the settings.
        /// </summary>
        private readonly string _root = Path.Combine(Path.GetTempPath(), "welromex-harness-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Found once by walking up from the test binaries' folder; the start and stop scripts are
        /// taken from its tools folder.
        /// </summary>
        private readonly string _repository = findRepository();
        private readonly Process _process;

        /// <summary>
        /// A site with the harness settings unchanged.
        /// </summary>
        public SiteFixture() : this(null)
        {
        }

        /// <summary>
        /// A site whose settings <paramref name="tweak"/> changes before it starts.
        /// </summary>
        internal SiteFixture(Action<SettingsModel> tweak)
        {
            SiteDirectory = Path.Combine(_root, "site");
            Directory.CreateDirectory(_root);
            var settings = Path.Combine(_root, "settings.xml");
            // Both ports are chosen before the settings are written, because the settings embed
            // them.
            SmtpPort = freePort();
            RelayPort = freePort();
            writeSettings(settings, SmtpPort, RelayPort, tweak);

            // The site's HTTP port, separate from the FCGI port given to the start script below.
            var port = freePort();
            BaseAddress = new Uri($"http://127.0.0.1:{port}/");
            var start = new ProcessStartInfo("bash", $"\"{Path.Combine(_repository, "tools", "start-harness")}\"")
            {
                UseShellExecute = false
            };
            start.EnvironmentVariables["HARNESS_DIR"] = _root;
            start.EnvironmentVariables["HARNESS_SETTINGS"] = settings;
            start.EnvironmentVariables["PORT"] = port.ToString();
            start.EnvironmentVariables["FCGI_PORT"] = freePort().ToString();
            start.EnvironmentVariables["NO_HOSTS"] = "1";
            // Process.Start returns without waiting for the site; readiness is left to
            // waitForStart.
            _process = Process.Start(start);

            // Redirects are not followed, so tests can assert on 302 answers. There are no
            // cookies, so this client stays anonymous. The five-minute timeout also bounds each
            // request of the startup poll.
            Client = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false, UseCookies = false }) { BaseAddress = BaseAddress, Timeout = TimeSpan.FromMinutes(5) };
            waitForStart();
        }

        public string SiteDirectory { get; }

        public Uri BaseAddress { get; }

        public HttpClient Client { get; }

        /// <summary>
        /// The port of the site's own SMTP server, on 127.0.0.1. Its rules: "Drop spam" deletes messages whose
        /// subject contains "spam"; "Relay" sends messages for @relay.example on to 127.0.0.1:<see cref="RelayPort"/>;
        /// "Scans" hands the attachments of messages whose subject starts with "scan " to the indexing page "mail-intake".
        /// </summary>
        public int SmtpPort { get; }

        public int RelayPort { get; }

        /// <summary>
        /// The built-in administrator and two local users (alice, in the group "clerks", and bob) that the
        /// harness site starts with; passwords are the user names followed by "-pass".
        /// </summary>
        public const string Administrator = "admin";

        /// <summary>
        /// A client that signed in through the login page as the user; it keeps the session's cookies.
        /// </summary>
        public HttpClient SignedIn(string user)
        {
            // Each signed-in client has its own cookie container holding its session. Redirects
            // are not followed, so a successful login shows as a 302. The password follows the
            // user-plus-"-pass" rule that writeSettings uses.
            var client = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false, CookieContainer = new CookieContainer() }) { BaseAddress = BaseAddress, Timeout = Client.Timeout };
            var login = new FormUrlEncodedContent(new[] { new KeyValuePair<string, string>("Username", user), new KeyValuePair<string, string>("Password", user + "-pass") });
            // Any status other than a redirect, including 200, counts as a failed sign-in.
            using (var response = client.PostAsync("Account/Login", login).GetAwaiter().GetResult())
                if (response.StatusCode != HttpStatusCode.Redirect)
                    throw new InvalidOperationException($"{user} could not sign in: {(int)response.StatusCode}");
            return client;
        }

        /// <summary>
        /// Starts from the repository's default-settings.xml and switches authentication to local
        /// users with the administrator, two users and one group. It then enables the SMTP server
        /// with three rules and adds one FAA page. The tweak runs last, so it can override any of
        /// these. File.Create overwrites an existing settings file.
        /// </summary>
        private static void writeSettings(string path, int smtpPort, int relayPort, Action<SettingsModel> tweak)
        {
            var serializer = new XmlSerializer(typeof(SettingsModel));
            SettingsModel settings;
            using (var defaults = File.OpenRead(Path.Combine(findRepository(), "WelroMex", "App_Data", "default-settings.xml")))
                settings = (SettingsModel)serializer.Deserialize(defaults);
            // Passwords are stored encrypted with LegacyEncryptionHelper, never as plain text.
            var encryption = new LegacyEncryptionHelper();
            settings.GeneralSettings.AdminPassword = encryption.Encrypt(Administrator + "-pass");
            settings.AuthenticationSettings.Provider = AuthenticationSettings.AuthenticationProviders.LocalUsers;
            settings.LocalUsersSettings.Users.Add(new LocalUser { UserName = "alice", Password = encryption.Encrypt("alice-pass"), EmailAddress = "alice@example.org" });
            settings.LocalUsersSettings.Users.Add(new LocalUser { UserName = "bob", Password = encryption.Encrypt("bob-pass"), EmailAddress = "bob@example.org" });
            settings.LocalUsersSettings.Groups.Add(new LocalGroup { Name = "clerks", Members = { "alice" } });
            // Monitoring pages may watch folders below the harness folder's "watch".
            settings.MTFAllowedPaths.Add(Path.Combine(Path.GetDirectoryName(path), "watch"));
            settings.SMTPSettings.Enabled = true;
            settings.SMTPSettings.Port = smtpPort;
            settings.SMTPRules.Add(new SmtpRule { Id = Guid.NewGuid(), Name = "Drop spam", Action = new DeleteActionDefinition(),
                Conditions = { new ConditionDefinition { Property = ConditionProperty.Subject, Constraint = ConditionConstraint.Contains, Value = "spam" } } });
            // Only this rule sets its operator explicitly; it has one condition, on the recipient
            // address.
            settings.SMTPRules.Add(new SmtpRule { Id = Guid.NewGuid(), Name = "Relay", Operator = Operator.And, Action = new RelayActionDefinition { Host = "127.0.0.1", Port = relayPort },
                Conditions = { new ConditionDefinition { Property = ConditionProperty.ToAddress, Constraint = ConditionConstraint.EndsWith, Value = "@relay.example" } } });
            settings.SMTPRules.Add(new SmtpRule { Id = Guid.NewGuid(), Name = "Scans", Action = new IndexingActionDefinition { PageId = "mail-intake" },
                Conditions = { new ConditionDefinition { Property = ConditionProperty.Subject, Constraint = ConditionConstraint.StartsWith, Value = "scan " } } });
            // A file approval page whose folders are below the harness folder's "faa".
            var faa = Path.Combine(Path.GetDirectoryName(path), "faa");
            // The page's three folders are absolute paths below the harness folder, while the
            // MoveTo location is given relative to the application root.
            settings.AppPages.Add(new FAAPage
            {
                UrlName = "approvals", PageName = "Approvals", PendingDirectory = Path.Combine(faa, "pending"),
                ApprovedDirectory = Path.Combine(faa, "approved"), RejectedDirectory = Path.Combine(faa, "rejected"),
                Fields =
                {
                    new CustomField { FieldName = "Invoice", DisplayName = "Invoice", ShowInSummary = true },
                    new MoveFileToField { FieldName = "MoveTo", Locations = { new MoveFileLocation { Name = "held", DisplayName = "Held", Location = "~/App_Data/FAA/held" } } }
                }
            });
            tweak?.Invoke(settings);
            using (var file = File.Create(path))
                serializer.Serialize(file, settings);
        }

        /// <summary>
        /// Everything the site's Serilog log holds so far.
        /// </summary>
        public string Log()
        {
            // Returns an empty string until the site has created its log folder. The files are
            // opened with FileShare.ReadWrite, so they can be read while the site keeps writing.
            var logs = Path.Combine(SiteDirectory, "App_Data", "Logs");
            if (!Directory.Exists(logs))
                return "";
            return string.Join("\n", Directory.GetFiles(logs, "global*.log").Select(f =>
            {
                using (var stream = new FileStream(f, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                using (var reader = new StreamReader(stream))
                    return reader.ReadToEnd();
            }));
        }


        /// <summary>
        /// Polls every 500 ms for up to three minutes. A connection failure is retried. On timeout
        /// the exception carries the site's log.
        /// </summary>
        private void waitForStart()
        {
            var until = DateTime.UtcNow.AddMinutes(3);
            while (DateTime.UtcNow < until)
            {
                try
                {
                    // The first request runs Application_Start; any answer but nginx's 502 means it is up.
                    using (var response = Client.GetAsync("").GetAwaiter().GetResult())
                        if (response.StatusCode != HttpStatusCode.BadGateway)
                            return;
                }
                catch (HttpRequestException)
                {
                }

                Thread.Sleep(500);
            }

            throw new InvalidOperationException("The site did not start; log:\n" + Log());
        }

        /// <summary>
        /// Binds port 0 on loopback so the system picks a port, reads it and releases it at once;
        /// the port is only known to be free at that moment.
        /// </summary>
        internal static int freePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// Throws once the walk passes the root without finding WelroMex.sln.
        /// </summary>
        internal static string findRepository()
        {
            var directory = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (directory != null && !File.Exists(Path.Combine(directory.FullName, "WelroMex.sln")))
                directory = directory.Parent;
            return directory?.FullName ?? throw new InvalidOperationException("Repository not found");
        }

        /// <summary>
        /// Disposes Client first and stops the site through the run folder, then gives the start
        /// process up to ten seconds to end. An IOException while deleting the folder is swallowed,
        /// so leftover files do not fail the run.
        /// </summary>
        public void Dispose()
        {
            Client.Dispose();
            var stop = new ProcessStartInfo("bash", $"\"{Path.Combine(_repository, "tools", "stop-site")}\"") { UseShellExecute = false };
            stop.EnvironmentVariables["RUN_DIR"] = Path.Combine(_root, "run");
            Process.Start(stop)?.WaitForExit();
            _process.WaitForExit(10000);
            try
            {
                Directory.Delete(_root, true);
            }
            catch (IOException)
            {
            }
        }
    }
}
