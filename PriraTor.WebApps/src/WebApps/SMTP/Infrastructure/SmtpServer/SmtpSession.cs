/*
 * Runs the SMTP conversation with one connected client, using a byte buffer and a small state
 * machine. Run checks the client's address, sends the greeting and calls command until it returns
 * false. command splits each line into a verb and an argument and hands it to that verb's handler.
 * The handlers share the envelope state: greeted, authenticated, sender and recipients. RSET,
 * EHLO, HELO and every finished DATA clear the envelope. readLine fills a fixed buffer from the
 * stream and arms an idle timer before each read. Both the timer and cancellation end the session
 * by closing the client, which makes the pending read or write fail.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using PriraTor.WebApps.SMTP.Storage;
using Serilog;

namespace PriraTor.WebApps.SMTP.Infrastructure.SmtpServer
{
    /// <summary>
    /// One SMTP conversation (RFC 5321) with one client: EHLO/HELO, AUTH PLAIN and LOGIN when the
    /// options require authentication, MAIL, RCPT, DATA, RSET, NOOP, VRFY and QUIT. Each message
    /// received through DATA goes to a fresh <see cref="SmtpStorage"/>. A client silent for five
    /// minutes is disconnected.
    /// </summary>
    internal class SmtpSession
    {
        private static readonly TimeSpan IdleTimeout = TimeSpan.FromMinutes(5);
        /// <summary>
        /// Limit in bytes for one line across buffer refills. A longer line ends the session with
        /// an IOException.
        /// </summary>
        private const int MaxLineLength = 1024 * 1024;
        private static readonly byte[] CrLf = { (byte)'\r', (byte)'\n' };
        /// <summary>
        /// Captures the address inside angle brackets, or else the first run of non-space
        /// characters, and ignores any trailing parameters. "FROM:&lt;&gt;" matches with an empty
        /// address.
        /// </summary>
        private static readonly Regex MailFrom = new Regex(@"^FROM:\s*(?:<([^>]*)>|(\S+))", RegexOptions.IgnoreCase);
        private static readonly Regex RcptTo = new Regex(@"^TO:\s*(?:<([^>]*)>|(\S+))", RegexOptions.IgnoreCase);

        private readonly ILogger _logger = Log.ForContext<SmtpSession>();
        private readonly TcpClient _client;
        private readonly ServerOptions _options;
        private readonly NetworkList _allowed;
        private readonly ISmtpStorageFactory _storageFactory;
        private readonly string _hostName = Dns.GetHostName();
        private readonly byte[] _buffer = new byte[8192];
        /// <summary>
        /// Bytes from _bufferStart up to _bufferEnd have been read but not yet returned as a line.
        /// The buffer is empty when the two are equal.
        /// </summary>
        private int _bufferStart;
        private int _bufferEnd;
        private Stream _stream;
        /// <summary>
        /// Fires once after the idle timeout and closes the client. readLine re-arms it before each
        /// read.
        /// </summary>
        private Timer _idle;

        private bool _greeted;
        /// <summary>
        /// Stays true for the rest of the connection; EHLO, HELO and RSET do not clear it.
        /// </summary>
        private bool _authenticated;
        /// <summary>
        /// Null until MAIL is accepted. An empty string is a valid sender here, since the checks
        /// only test for null.
        /// </summary>
        private string _sender;
        private readonly List<string> _recipients = new List<string>();

        public SmtpSession(TcpClient client, ServerOptions options, NetworkList allowed, ISmtpStorageFactory storageFactory)
        {
            _client = client;
            _options = options;
            _allowed = allowed;
            _storageFactory = storageFactory;
        }

        public async Task Run(CancellationToken cancellationToken)
        {
            EndPoint remote = null;
            // The timer and the cancellation registration both close the client from another
            // thread. The awaited read or write then throws, and the first catch treats this as a
            // normal end.
            using (_client)
            using (_idle = new Timer(_ => _client.Close(), null, Timeout.Infinite, Timeout.Infinite))
            using (cancellationToken.Register(() => _client.Close()))
            {
                try
                {
                    remote = _client.Client.RemoteEndPoint;
                    _stream = _client.GetStream();

                    // Refused clients get 554 instead of the greeting, and the connection is
                    // closed without reading any command.
                    if (!_allowed.Allows(((IPEndPoint)remote).Address))
                    {
                        _logger.Warning("SMTP client {client} is not in the allowed networks", remote);
                        await reply("554 5.7.1 Access denied", cancellationToken);
                        return;
                    }

                    await reply($"220 {_hostName} ESMTP ready", cancellationToken);
                    while (await command(cancellationToken))
                    {
                    }
                }
                catch (Exception e) when (e is IOException || e is SocketException || e is ObjectDisposedException || cancellationToken.IsCancellationRequested)
                {
                    // Closed sockets, idle timeouts, stop requests and over-long lines all end
                    // here and are logged only at debug level.
                    _logger.Debug(e, "SMTP connection from {client} closed", remote);
                }
                catch (Exception e)
                {
                    _logger.Error(e, "SMTP session with {client} failed", remote);
                }
            }
        }

        /// <summary>
        /// Reads and answers one command; false when the conversation is over.
        /// </summary>
        private async Task<bool> command(CancellationToken cancellationToken)
        {
            var line = await readLine(cancellationToken);
            if (line == null)
            {
                return false;
            }

            var text = Encoding.UTF8.GetString(line);
            var space = text.IndexOf(' ');
            // Upper-casing makes verbs case-insensitive; the argument keeps its case.
            var verb = (space < 0 ? text : text.Substring(0, space)).ToUpperInvariant();
            // Example: "MAIL FROM:<a@b>" gives verb "MAIL" and argument "FROM:<a@b>". "QUIT" gives
            // an empty argument.
            var argument = space < 0 ? string.Empty : text.Substring(space + 1).Trim();

            switch (verb)
            {
                case "EHLO":
                    // A new greeting starts over: the envelope is cleared but authentication is
                    // kept.
                    reset();
                    _greeted = true;
                    // Multiline reply in which every line except the last starts with "250-". AUTH
                    // is advertised only when the options require it.
                    await reply(_options.RequireAuthentication
                        ? $"250-{_hostName} Hello {argument}\r\n250-8BITMIME\r\n250 AUTH PLAIN LOGIN"
                        : $"250-{_hostName} Hello {argument}\r\n250 8BITMIME", cancellationToken);
                    return true;
                case "HELO":
                    reset();
                    _greeted = true;
                    await reply($"250 {_hostName} Hello {argument}", cancellationToken);
                    return true;
                case "AUTH":
                    await authenticate(argument, cancellationToken);
                    return true;
                case "MAIL":
                    await mail(argument, cancellationToken);
                    return true;
                case "RCPT":
                    await recipient(argument, cancellationToken);
                    return true;
                case "DATA":
                    await data(cancellationToken);
                    return true;
                case "RSET":
                    reset();
                    await reply("250 2.0.0 OK", cancellationToken);
                    return true;
                case "NOOP":
                    await reply("250 2.0.0 OK", cancellationToken);
                    return true;
                case "VRFY":
                    await reply("252 2.5.0 Cannot verify the user, but will accept the message", cancellationToken);
                    return true;
                case "QUIT":
                    await reply($"221 2.0.0 {_hostName} closing connection", cancellationToken);
                    // False ends the command loop, and Run's using blocks then close the
                    // connection.
                    return false;
                default:
                    await reply("500 5.5.2 Command not recognized", cancellationToken);
                    return true;
            }
        }

        private async Task mail(string argument, CancellationToken cancellationToken)
        {
            if (!_greeted)
            {
                await reply("503 5.5.1 Send EHLO or HELO first", cancellationToken);
                return;
            }
            // The order of checks decides the error code: a missing greeting gives 503 before
            // missing authentication gives 530.
            if (_options.RequireAuthentication && !_authenticated)
            {
                await reply("530 5.7.0 Authentication required", cancellationToken);
                return;
            }
            // A second MAIL needs RSET, a new greeting or a finished DATA first.
            if (_sender != null)
            {
                await reply("503 5.5.1 Sender already given", cancellationToken);
                return;
            }

            var match = MailFrom.Match(argument);
            if (!match.Success)
            {
                await reply("501 5.5.4 Syntax: MAIL FROM:<address>", cancellationToken);
                return;
            }

            _sender = address(match);
            await reply("250 2.1.0 Sender OK", cancellationToken);
        }

        private async Task recipient(string argument, CancellationToken cancellationToken)
        {
            if (_sender == null)
            {
                await reply("503 5.5.1 Need MAIL before RCPT", cancellationToken);
                return;
            }

            var match = RcptTo.Match(argument);
            // Unlike MAIL, an empty address "<>" is refused here. Duplicate recipients are kept as
            // given.
            if (!match.Success || address(match).Length == 0)
            {
                await reply("501 5.5.4 Syntax: RCPT TO:<address>", cancellationToken);
                return;
            }

            _recipients.Add(address(match));
            await reply("250 2.1.5 Recipient OK", cancellationToken);
        }

        private async Task data(CancellationToken cancellationToken)
        {
            // DATA needs a sender and at least one recipient; otherwise no 354 is sent and nothing
            // is read.
            if (_sender == null || _recipients.Count == 0)
            {
                await reply("503 5.5.1 Need MAIL and RCPT before DATA", cancellationToken);
                return;
            }

            await reply("354 Start mail input; end with <CRLF>.<CRLF>", cancellationToken);

            using (var content = new MemoryStream())
            {
                while (true)
                {
                    // If the client closes during the message, the exception ends the session and
                    // the partial content is never saved.
                    var line = await readLine(cancellationToken) ?? throw new EndOfStreamException("Connection closed during DATA");
                    // A line holding only "." ends the message and is not stored.
                    if (line.Length == 1 && line[0] == '.')
                    {
                        break;
                    }

                    // A leading dot was doubled by the client (dot-stuffing).
                    var offset = line.Length > 0 && line[0] == '.' ? 1 : 0;
                    // Lines are joined again with CRLF, so a line the client ended with a bare LF
                    // is stored with CRLF.
                    content.Write(line, offset, line.Length - offset);
                    content.Write(CrLf, 0, CrLf.Length);
                }
                // Rewound so Save reads the content from the start.
                content.Position = 0;

                try
                {
                    // Each message gets a fresh storage from the factory, with the sender and the
                    // recipients gathered so far.
                    var id = await _storageFactory.Create().Save(_sender, _recipients, content, cancellationToken);
                    await reply($"250 2.0.0 OK queued as {id:N}", cancellationToken);
                }
                catch (Exception e) when (!cancellationToken.IsCancellationRequested)
                {
                    // A failed save gets a temporary 451 so the client can try again. While
                    // cancelling, the exception propagates instead and Run ends the session.
                    _logger.Error(e, "Storing a message from {sender} failed", _sender);
                    await reply("451 4.3.0 Message not stored, try again later", cancellationToken);
                }
            }

            // The envelope is cleared whether the save succeeded or not, so the next message must
            // start again with MAIL.
            reset();
        }

        private async Task authenticate(string argument, CancellationToken cancellationToken)
        {
            if (!_options.RequireAuthentication)
            {
                await reply("503 5.5.1 Authentication not enabled", cancellationToken);
                return;
            }
            // AUTH is accepted once only, after a greeting and before MAIL.
            if (!_greeted || _authenticated || _sender != null)
            {
                await reply("503 5.5.1 Bad sequence of commands", cancellationToken);
                return;
            }

            // Separates the mechanism from an optional initial response, as in "PLAIN <response>";
            // extra spaces between them are dropped.
            var parts = argument.Split(new[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
            var mechanism = parts.Length > 0 ? parts[0].ToUpperInvariant() : string.Empty;
            string username;
            string password;

            if (mechanism == "PLAIN")
            {
                // authorization identity NUL authentication identity NUL password
                var fields = decode(parts.Length > 1 ? parts[1] : await challenge(string.Empty, cancellationToken))?.Split('\0');
                if (fields == null || fields.Length != 3)
                {
                    await reply("501 5.5.2 Cannot decode the credentials", cancellationToken);
                    return;
                }
                // The authorization identity in fields[0] is ignored; only the authentication
                // identity and the password are compared.
                username = fields[1];
                password = fields[2];
            }
            else if (mechanism == "LOGIN")
            {
                // The username comes from the initial response or from the first challenge, and
                // the password always comes from a second challenge. A null username skips that
                // second round trip.
                username = decode(parts.Length > 1 ? parts[1] : await challenge("VXNlcm5hbWU6", cancellationToken));
                password = username == null ? null : decode(await challenge("UGFzc3dvcmQ6", cancellationToken));
                // Null here covers an undecodable or cancelled username as well as a bad password.
                if (password == null)
                {
                    await reply("501 5.5.2 Cannot decode the credentials", cancellationToken);
                    return;
                }
            }
            else
            {
                await reply("504 5.5.4 Unrecognized authentication type", cancellationToken);
                return;
            }

            // Plain string equality with the configured values. A failure leaves the session
            // unauthenticated, so the client may try AUTH again.
            if (username == _options.Username && password == _options.Password)
            {
                _authenticated = true;
                await reply("235 2.7.0 Authentication successful", cancellationToken);
            }
            else
            {
                _logger.Warning("SMTP authentication failed for {username}", username);
                await reply("535 5.7.8 Authentication credentials invalid", cancellationToken);
            }
        }

        private async Task<string> challenge(string text, CancellationToken cancellationToken)
        {
            await reply("334 " + text, cancellationToken);
            // A client that closes mid-exchange ends the session through this exception.
            var line = await readLine(cancellationToken) ?? throw new EndOfStreamException("Connection closed during AUTH");
            // Decoded as ASCII and trimmed, so surrounding spaces do not reach the base64 decoder.
            return Encoding.ASCII.GetString(line).Trim();
        }

        /// <summary>
        /// A base64 answer as text; null when it is no base64 or "*" (the client cancelled).
        /// </summary>
        private static string decode(string base64)
        {
            // Handled before decoding, as an empty response.
            if (base64 == "=")
            {
                return string.Empty;
            }
            try
            {
                return base64 == "*" ? null : Encoding.UTF8.GetString(Convert.FromBase64String(base64));
            }
            catch (FormatException)
            {
                return null;
            }
        }

        private static string address(Match match)
        {
            // Group 1 is the bracketed form and group 2 the bare form. Only one branch of the
            // alternation can match, so exactly one group holds the address.
            return (match.Groups[1].Success ? match.Groups[1].Value : match.Groups[2].Value).Trim();
        }

        /// <summary>
        /// Clears only the envelope; the greeting and authentication flags stay.
        /// </summary>
        private void reset()
        {
            _sender = null;
            _recipients.Clear();
        }

        private async Task reply(string text, CancellationToken cancellationToken)
        {
            // Every reply gets its final CRLF here; multiline replies carry their own inner CRLFs.
            var bytes = Encoding.UTF8.GetBytes(text + "\r\n");
            await _stream.WriteAsync(bytes, 0, bytes.Length, cancellationToken);
            // Flushed per reply so the client has it before the next read waits.
            await _stream.FlushAsync(cancellationToken);
        }

        /// <summary>
        /// The next line without its line end (CRLF or LF); null when the client has closed.
        /// </summary>
        private async Task<byte[]> readLine(CancellationToken cancellationToken)
        {
            using (var line = new MemoryStream())
            {
                while (true)
                {
                    if (_bufferStart == _bufferEnd)
                    {
                        // Armed only when a real read is about to start, so the five minutes count
                        // from the start of each wait for data.
                        _idle.Change(IdleTimeout, Timeout.InfiniteTimeSpan);
                        _bufferStart = 0;
                        // A read returns 0 only when the client has closed its side. Any partial
                        // line collected so far is then dropped.
                        _bufferEnd = await _stream.ReadAsync(_buffer, 0, _buffer.Length, cancellationToken);
                        if (_bufferEnd == 0)
                        {
                            return null;
                        }
                    }

                    // Example: buffer "NOOP\r\nQU" has its newline at index 5. The line gets
                    // "NOOP\r", _bufferStart moves to 6, and "QU" waits for the next call.
                    var newline = Array.IndexOf(_buffer, (byte)'\n', _bufferStart, _bufferEnd - _bufferStart);
                    var end = newline < 0 ? _bufferEnd : newline;
                    line.Write(_buffer, _bufferStart, end - _bufferStart);
                    _bufferStart = newline < 0 ? _bufferEnd : newline + 1;

                    // Checked after every chunk, so a line that ends within the same chunk is
                    // still refused once it passes the limit.
                    if (line.Length > MaxLineLength)
                    {
                        throw new IOException("Line too long");
                    }

                    if (newline >= 0)
                    {
                        var bytes = line.ToArray();
                        // One trailing CR is removed; a line ended by a bare LF is returned
                        // unchanged.
                        if (bytes.Length > 0 && bytes[bytes.Length - 1] == '\r')
                        {
                            Array.Resize(ref bytes, bytes.Length - 1);
                        }
                        return bytes;
                    }
                }
            }
        }
    }
}
