/*
 * Controls one TCP listener that accepts SMTP connections and runs a session for each client.
 * Start, Stop and Restart each hold a single semaphore, so the listener, token source and accept
 * task they share are changed by one caller at a time. start reads the options afresh, opens the
 * listener and launches an accept loop on a background task. Each accepted client gets an
 * SmtpSession whose task is tracked until it ends. stop cancels the shared token, closes the
 * listener, and waits for the accept loop and then for the open sessions.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using PriraTor.WebApps.SMTP.Storage;
using Serilog;

namespace PriraTor.WebApps.SMTP.Infrastructure.SmtpServer
{
    /// <summary>
    /// The SMTP server that receives mail for the site. It listens while enabled, on the address
    /// and port of the options read at each start, and stores every accepted message as pending.
    /// </summary>
    public class Server
    {
        private readonly ILogger _logger = Log.ForContext<Server>();
        private readonly IServerOptionsProvider _options;
        private readonly ISmtpStorageFactory _storageFactory;
        /// <summary>
        /// Held for the whole of a start, stop or restart, so a restart cannot interleave with a
        /// stop.
        /// </summary>
        private readonly SemaphoreSlim _lock = new SemaphoreSlim(1, 1);
        /// <summary>
        /// Running session tasks, used as a concurrent set whose values are ignored. stop waits on
        /// a snapshot of its keys.
        /// </summary>
        private readonly ConcurrentDictionary<Task, bool> _sessions = new ConcurrentDictionary<Task, bool>();
        private TcpListener _listener;
        private CancellationTokenSource _stopping;
        private Task _accepting;

        public Server(IServerOptionsProvider options, ISmtpStorageFactory storageFactory)
        {
            _options = options;
            _storageFactory = storageFactory;
        }

        /// <summary>
        /// Running means a listener is open. After Start on a disabled server this is still false.
        /// </summary>
        public bool IsRunning => _listener != null;

        /// <summary>
        /// Where the server listens while running (with the port taken when the options give 0).
        /// </summary>
        public IPEndPoint Endpoint { get; private set; }

        /// <summary>
        /// Starts listening, unless the server is disabled or already running.
        /// </summary>
        public async Task Start(CancellationToken cancellationToken)
        {
            await _lock.WaitAsync(cancellationToken);
            try
            {
                start();
            }
            finally
            {
                _lock.Release();
            }
        }

        /// <summary>
        /// Stops listening and closes the open connections; a message not fully received is not kept.
        /// </summary>
        public async Task Stop(CancellationToken cancellationToken)
        {
            await _lock.WaitAsync(cancellationToken);
            try
            {
                await stop(cancellationToken);
            }
            finally
            {
                _lock.Release();
            }
        }

        public async Task Restart(CancellationToken cancellationToken)
        {
            await _lock.WaitAsync(cancellationToken);
            try
            {
                // start reads the options again, so a restart picks up a changed address, port or
                // set of allowed networks.
                await stop(cancellationToken);
                start();
            }
            finally
            {
                _lock.Release();
            }
        }

        private void start()
        {
            if (_listener != null)
            {
                _logger.Debug("SMTP server already listening on {endpoint}", Endpoint);
                return;
            }

            var options = _options.GetOptions();
            if (!options.Enabled)
            {
                _logger.Information("SMTP server is disabled");
                return;
            }

            // IPAddress.Parse throws on an invalid address, and listener.Start throws when it
            // cannot bind. Either exception leaves Start before any field is set, so the server
            // stays stopped.
            var address = string.IsNullOrWhiteSpace(options.Address) ? IPAddress.Loopback : IPAddress.Parse(options.Address.Trim());
            var listener = new TcpListener(address, options.Port);
            listener.Start();

            _listener = listener;
            // Read back after Start so that port 0 shows the port the system actually chose.
            Endpoint = (IPEndPoint)listener.LocalEndpoint;
            _stopping = new CancellationTokenSource();
            // Parsed once per start and shared by every session of this run.
            var allowed = new NetworkList(options.AllowedNetworks);
            var token = _stopping.Token;
            // The loop gets the listener and token as arguments rather than reading the fields,
            // which stop clears.
            _accepting = Task.Run(() => accept(listener, options, allowed, token));

            _logger.Information("SMTP server listening on {endpoint}", Endpoint);
        }

        private async Task stop(CancellationToken cancellationToken)
        {
            if (_listener == null)
            {
                return;
            }

            // Cancelling before stopping the listener lets accept recognise the resulting
            // exception as a shutdown. It also makes each session close its client through its
            // registered callback.
            _stopping.Cancel();
            _listener.Stop();
            await _accepting;
            // Sessions have until the caller's token is cancelled to finish. The delay task only
            // ends on cancellation and is not awaited for its result, so a cancelled stop does not
            // throw and still clears the state while sessions may still be closing.
            await Task.WhenAny(Task.WhenAll(_sessions.Keys.ToArray()), Task.Delay(Timeout.Infinite, cancellationToken));

            _logger.Information("SMTP server on {endpoint} stopped", Endpoint);
            _stopping.Dispose();
            _listener = null;
            Endpoint = null;
        }

        private async Task accept(TcpListener listener, ServerOptions options, NetworkList allowed, CancellationToken token)
        {
            while (!token.IsCancellationRequested)
            {
                TcpClient client;
                try
                {
                    client = await listener.AcceptTcpClientAsync();
                }
                catch (Exception) when (token.IsCancellationRequested)
                {
                    return;
                }
                catch (Exception e)
                {
                    // Logged and skipped; the loop keeps accepting until the token is cancelled.
                    _logger.Warning(e, "Accepting an SMTP connection failed");
                    continue;
                }

                // Run is started without awaiting so the loop returns to accepting at once. The
                // session disposes the client.
                var session = new SmtpSession(client, options, allowed, _storageFactory).Run(token);
                _sessions.TryAdd(session, true);
                // The continuation runs whether the session completed, faulted or was cancelled,
                // so the set only holds live sessions.
                _ = session.ContinueWith(t => _sessions.TryRemove(t, out _), TaskContinuationOptions.ExecuteSynchronously);
            }
        }
    }
}
