// Stand-in for an outside mail server (the SMTP host that the site's notifications and relay rules send
// to, which cannot be had here): it accepts every message on 127.0.0.1 at a chosen port, without
// authentication or TLS, and writes each one, as received after DATA, to "{n}.eml" in its folder.
// Start it on 127.0.0.1 with a chosen port:
//   using (var receiver = new SmtpReceiver(2525, folder)) { receiver.Start(); ... }
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Stubs.SmtpReceiver
{
    public sealed class SmtpReceiver : IDisposable
    {
        private readonly TcpListener _listener;
        private int _count;

        public SmtpReceiver(int port, string folder)
        {
            Folder = folder;
            _listener = new TcpListener(IPAddress.Loopback, port);
        }

        public string Folder { get; }

        public SmtpReceiver Start()
        {
            Directory.CreateDirectory(Folder);
            _listener.Start();
            Task.Run(accept);
            return this;
        }

        private async Task accept()
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = await _listener.AcceptTcpClientAsync();
                }
                catch (Exception)
                {
                    return;
                }
                _ = Task.Run(() => converse(client));
            }
        }

        private void converse(TcpClient client)
        {
            using (client)
            using (var stream = client.GetStream())
            using (var reader = new StreamReader(stream, Encoding.UTF8))
            using (var writer = new StreamWriter(stream, new UTF8Encoding(false)) { NewLine = "\r\n", AutoFlush = true })
            {
                writer.WriteLine("220 127.0.0.1 ESMTP stand-in");
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    var verb = line.Split(' ')[0].ToUpperInvariant();
                    if (verb == "QUIT")
                    {
                        writer.WriteLine("221 Bye");
                        return;
                    }
                    if (verb == "EHLO")
                    {
                        writer.WriteLine("250-127.0.0.1\r\n250 8BITMIME");
                    }
                    else if (verb == "DATA")
                    {
                        // DATA is taken at any point, even before MAIL or RCPT, whereas an RFC
                        // 5321 server answers 503 to commands that come out of sequence.
                        writer.WriteLine("354 End with <CRLF>.<CRLF>");
                        var message = new StringBuilder();
                        while ((line = reader.ReadLine()) != null && line != ".")
                        {
                            message.Append(line.StartsWith("..") ? line.Substring(1) : line).Append("\r\n");
                        }
                        var file = Path.Combine(Folder, Interlocked.Increment(ref _count) + ".eml");
                        File.WriteAllText(file + ".part", message.ToString());
                        File.Move(file + ".part", file);
                        writer.WriteLine("250 OK");
                    }
                    else
                    {
                        writer.WriteLine(verb == "RCPT" || verb == "MAIL" || verb == "HELO" || verb == "RSET" || verb == "NOOP" ? "250 OK" : "502 Not implemented");
                    }
                }
            }
        }

        public void Dispose()
        {
            _listener.Stop();
        }
    }
}
