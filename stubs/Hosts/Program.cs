// Starts the stand-ins of the outside servers and devices that the site talks to (stubs/), on 127.0.0.1, for
// tools/start-site: the integration service, the PriraTor capture server, a ScanMate scanner and a mail server
// that receives what the site sends. Their ports come from the environment (INTEGRATIONS_PORT, PRIRATOR_PORT,
// SCANNER_PORT, SMTP_RECEIVER_PORT), their data from the folder
// given as the first argument; it runs until it is stopped.
using System;
using System.IO;
using System.Threading;
using Stubs.IntegrationServices;
using Stubs.PriraTorServer;
using Stubs.ScanMate;

namespace Stubs.Hosts
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var data = Path.GetFullPath(args.Length > 0 ? args[0] : "hosts");
            var integrations = new IntegrationServicesStandIn(port("INTEGRATIONS_PORT", 5101), Path.Combine(data, "integrations"), Environment.GetEnvironmentVariable("INTEGRATIONS_API_KEY"));
            integrations.Start();
            Console.WriteLine($"integration service: {integrations.BaseUrl}");

            var server = new PriraTorServerStandIn(port("PRIRATOR_PORT", 5102), Path.Combine(data, "prirator"));
            server.AddRoute("Inbox", "Inbox");
            server.Start();
            Console.WriteLine($"PriraTor server: {server.BaseUrl}");

            var feeder = Directory.CreateDirectory(Path.Combine(data, "feeder")).FullName;
            var scanner = new ScanMateScanner(port("SCANNER_PORT", 5103), feeder).Start();
            Console.WriteLine($"ScanMate scanner: {scanner.Address} (feeder: {feeder})");

            var mail = Path.Combine(data, "mail");
            new SmtpReceiver.SmtpReceiver(port("SMTP_RECEIVER_PORT", 2525), mail).Start();
            Console.WriteLine($"mail server: 127.0.0.1:{port("SMTP_RECEIVER_PORT", 2525)} (messages in {mail})");

            Thread.Sleep(Timeout.Infinite);
        }

        private static int port(string name, int fallback)
        {
            return int.TryParse(Environment.GetEnvironmentVariable(name), out var value) ? value : fallback;
        }
    }
}
