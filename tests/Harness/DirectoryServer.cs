using System;
using System.Diagnostics;
using System.IO;

namespace WelroMex.Tests.Harness
{
    /// <summary>
    /// Debian's slapd with the sample users and groups of tools/start-directory, on 127.0.0.1 at a free port,
    /// in a temporary folder: the directory the site's directory sign-in is pointed at.
    /// </summary>
    public class DirectoryServer : IDisposable
    {
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "welromex-directory-" + Guid.NewGuid().ToString("N"));

        public const string BindingUsername = "CN=EWA Service,OU=people,DC=example,DC=org";
        public const string BindingPassword = "ewa-service-pass";
        public const string BaseOU = "DC=example,DC=org";

        public DirectoryServer()
        {
            Address = "127.0.0.1:" + SiteFixture.freePort();
            var start = new ProcessStartInfo("bash", $"\"{Path.Combine(SiteFixture.findRepository(), "tools", "start-directory")}\"") { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
            start.EnvironmentVariables["DIRECTORY_DIR"] = _folder;
            start.EnvironmentVariables["DIRECTORY_PORT"] = Address.Split(':')[1];
            using (var process = Process.Start(start))
            {
                var output = process.StandardOutput.ReadToEnd() + process.StandardError.ReadToEnd();
                process.WaitForExit();
                if (process.ExitCode != 0)
                    throw new InvalidOperationException("slapd did not start:\n" + output);
            }
        }

        /// <summary>
        /// The server address as the authentication settings take it.
        /// </summary>
        public string Address { get; }

        public void Dispose()
        {
            var pid = Path.Combine(_folder, "slapd.pid");
            if (File.Exists(pid))
                Process.Start("kill", File.ReadAllText(pid).Trim())?.WaitForExit();
            try
            {
                Directory.Delete(_folder, true);
            }
            catch (IOException)
            {
            }
        }
    }
}
