/*
 * Maps each driver session onto a session of a scanner reached through a JSON HTTP API at the
 * instance address. Per session, a SessionState counts the images already handed over, so image
 * ids and the Stored count are relative to that count, and StartScanning resets it for the next
 * scan. A LiveSession opens the scanner session on Submit, links itself into that state and then
 * polls once a second. CloseSession stops that polling before it deletes the scanner session.
 * Every request goes through call, which turns unreachable scanners, timeouts and refusing status
 * codes into the scanner exceptions.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using WelroMex.New_Core.Interfaces.Services;
using WelroMex.New_Core.Types.Exceptions;
using Newtonsoft.Json;
using Serilog;

namespace WelroMex.New_Core.Types.Internal
{
    /// <summary>
    /// Driver of ScanMate scanners, reached over HTTP at the instance address. A scanner holds the
    /// images of its last scan; the live session polls the scanner and hands each new image to the
    /// scan session, so Stored in the status counts the images not yet handed over.
    /// </summary>
    public class ScanMateDriver : ScanDriver
    {
        /// <summary>
        /// Shared by every driver and request. When its 30 second timeout fires, call turns the
        /// resulting TaskCanceledException into ScannerTimeoutException.
        /// </summary>
        private static readonly HttpClient Client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
        /// <summary>
        /// The wait before each poll round, so the first status read of a live session comes one
        /// interval after Submit.
        /// </summary>
        private static readonly TimeSpan PollInterval = TimeSpan.FromSeconds(1);

        private readonly ILogger _logger = Log.ForContext<ScanMateDriver>();

        /// <summary>
        /// Per open scanner session: how many images of the current scan were handed over, and
        /// its live session.
        /// </summary>
        private readonly ConcurrentDictionary<string, SessionState> _sessions = new ConcurrentDictionary<string, SessionState>();

        public override string Id => "scanmate";
        public override string Name => "ScanMate";
        public override string Description => "ScanMate network scanner";

        /// <summary>
        /// Creates the scanner session and then starts a fresh SessionState for its id, replacing
        /// any state left under that id. The configuration request is sent only when settings are
        /// given; null or empty settings skip it.
        /// </summary>
        public override async Task<IDriverSession> InitiateSession(ScannerInstance scanner, IDictionary<string, string> settings, CancellationToken ct)
        {
            var created = await send<ScanMateCreateSessionResponseModel>(scanner, HttpMethod.Post, "sessions",
                new ScanMateCreateSessionRequestModel { Username = scanner.Username }, ct);
            var session = new ScanMateSession { Id = created.SessionId, Connected = true };
            _sessions[session.Id] = new SessionState();

            if (settings != null && settings.Count > 0)
            {
                await send<object>(scanner, HttpMethod.Put, $"sessions/{session.Id}/configuration", new UpdateSettingsModel(settings), ct);
            }

            return session;
        }

        /// <summary>
        /// Nothing is contacted here; the scanner session opens only when Submit runs on the
        /// returned session.
        /// </summary>
        public override ILiveDriverSession CreateLiveSession(ScannerInstance instance, IDictionary<string, string> settings)
        {
            return new LiveSession(this, instance, settings);
        }

        public override async Task StartScanning(IDriverSession session, ScannerInstance instance, CancellationToken ct)
        {
            // Delivered is reset only after the scanner accepted the scan request, so a refused
            // start keeps the count of the previous scan.
            await send<object>(instance, HttpMethod.Post, $"sessions/{session.Id}/scan", null, ct);
            state(session).Delivered = 0;
            // The session is scanning now: the next state the scanner reports is news, even when the
            // scan ended before the poll saw it start.
            state(session).Live?.Scanning();
        }

        public override Task StopScanning(IDriverSession session, ScannerInstance instance, CancellationToken ct)
        {
            // Only asks the scanner to stop; a live poll keeps running and still hands over images
            // already stored.
            return send<object>(instance, HttpMethod.Post, $"sessions/{session.Id}/stop", null, ct);
        }

        public override async Task<ScannerStatus> GetStatus(IDriverSession session, ScannerInstance instance, CancellationToken ct)
        {
            // Stored is the scanner's count minus the images handed over, clamped at 0: 5 stored
            // with 3 delivered gives 2. Any non-zero PaperDetected counts as true.
            var status = (await readSession(session, instance, ct)).Status;
            return new ScannerStatus
            {
                Stored = Math.Max(0, status.NumImagesStored - state(session).Delivered),
                State = status.State,
                Error = status.LastError,
                PaperDetected = status.PaperDetected != 0
            };
        }

        /// <summary>
        /// The id counts from 1 over the images not yet handed over; the image is handed over by
        /// this call.
        /// </summary>
        public override async Task<RawScannedPage> GetScannedPage(string id, IDriverSession session, ScannerInstance instance, CancellationToken ct)
        {
            var sessionState = state(session);
            // The id is relative: with 3 delivered, id "2" reads image 5. A non-numeric id makes
            // int.Parse throw before any request is made.
            var number = sessionState.Delivered + int.Parse(id, CultureInfo.InvariantCulture);
            var page = await readImage(session, instance, number, ct);
            // The count moves only after a successful read and never goes down. Reading image 5
            // while 3 were delivered also counts image 4 as handed over, so image 4 drops out of
            // Stored.
            sessionState.Delivered = Math.Max(sessionState.Delivered, number);
            return page;
        }

        /// <summary>
        /// A fixed template with three dropdowns and one toggle, each with its default; the scanner
        /// is not asked.
        /// </summary>
        public override ScannerInstanceSettingsTemplate GetAvailableOptions()
        {
            return new ScannerInstanceSettingsTemplate
            {
                Options = new TemplateOption[]
                {
                    new DropdownOption
                    {
                        Id = "DPI", Name = "Resolution", Description = "Dots per inch", Default = "300",
                        Options = new[] { "200", "300", "600" }.Select(v => new KeyValuePair<string, string>(v, v + " dpi")).ToArray()
                    },
                    new DropdownOption
                    {
                        Id = "ScanSide", Name = "Sides", Description = "Sides of each sheet to scan", Default = "Front",
                        Options = new[] { new KeyValuePair<string, string>("Front", "Single sided"), new KeyValuePair<string, string>("Both", "Double sided") }
                    },
                    new DropdownOption
                    {
                        Id = "ColorModel", Name = "Colour", Description = "Colour model of the images", Default = "Color",
                        Options = new[] { new KeyValuePair<string, string>("BW", "Black and white"), new KeyValuePair<string, string>("Gray", "Greyscale"), new KeyValuePair<string, string>("Color", "Colour") }
                    },
                    new ToggleOption { Id = "SkipBlankPages", Name = "Skip blank pages", Description = "Leave out pages without content", Default = false }
                }
            };
        }

        public override async Task CloseSession(IDriverSession session, ScannerInstance instance, CancellationToken ct)
        {
            // Captured first, because the flag is cleared below and this value decides the DELETE
            // at the end.
            var connected = session.Connected;
            // The live poll is stopped and awaited before the scanner session is deleted, so no
            // poll request runs after the DELETE. Because the state is removed, a later state()
            // call for this id starts again from 0.
            if (_sessions.TryRemove(session.Id, out var closed) && closed.Live != null)
            {
                await closed.Live.Stop(ct);
            }

            if (session is ScanMateSession scanMate)
            {
                scanMate.Connected = false;
            }

            // A session closed before (finished, then submitted or disposed) or lost by the scanner
            // is not closed on the scanner again.
            if (connected)
            {
                await send<object>(instance, HttpMethod.Delete, $"sessions/{session.Id}", null, ct);
            }
        }

        private Task<ScanMateSessionResponseModel> readSession(IDriverSession session, ScannerInstance instance, CancellationToken ct)
        {
            return send<ScanMateSessionResponseModel>(instance, HttpMethod.Get, $"sessions/{session.Id}", null, ct);
        }

        /// <summary>
        /// GetOrAdd gives a zeroed state for an id it does not know, such as one already closed, so
        /// callers never get null.
        /// </summary>
        private SessionState state(IDriverSession session) => _sessions.GetOrAdd(session.Id, id => new SessionState());

        private async Task<RawScannedPage> readImage(IDriverSession session, ScannerInstance instance, int number, CancellationToken ct)
        {
            // Each image takes two requests, the metadata and then the bytes. Id takes the
            // scanner's absolute image number, not the relative id.
            var metadata = (await send<ScanMateImageMetadataResponseModel>(instance, HttpMethod.Get, $"sessions/{session.Id}/images/{number}/metadata", null, ct)).Metadata;
            var page = new RawScannedPage
            {
                Id = metadata.ImageNum,
                PaperSource = metadata.PaperSource,
                Size = toInt(metadata.ImageSize),
                Width = toInt(metadata.ImageWidth),
                Height = toInt(metadata.ImageHeight),
                XRes = toInt(metadata.XResolution),
                YRes = toInt(metadata.YResolution),
                BitDepth = toInt(metadata.BitDepth)
            };

            using (var response = await call(instance, HttpMethod.Get, $"sessions/{session.Id}/images/{number}", null, ct))
            {
                page.Type = response.Content.Headers.ContentType?.MediaType;
                await response.Content.CopyToAsync(page.Data);
            }

            return page;
        }

        /// <summary>
        /// Null, empty or non-numeric metadata values become 0 instead of failing the read.
        /// </summary>
        private static int toInt(string value) => int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var result) ? result : 0;

        private async Task<T> send<T>(ScannerInstance instance, HttpMethod method, string path, object body, CancellationToken ct)
        {
            using (var response = await call(instance, method, path, body, ct))
            {
                var content = await response.Content.ReadAsStringAsync();
                // An empty or whitespace body gives default(T), which is null for the response
                // models; callers that ignore the answer pass object.
                return string.IsNullOrWhiteSpace(content) ? default(T) : JsonConvert.DeserializeObject<T>(content);
            }
        }

        /// <summary>
        /// A refused connection means the scanner is not there, a busy scanner answers 409 and a
        /// sleeping one 503.
        /// </summary>
        private async Task<HttpResponseMessage> call(ScannerInstance instance, HttpMethod method, string path, object body, CancellationToken ct)
        {
            // One trailing slash is forced so that the relative path is appended. An address
            // ending in /api gives /api/sessions/...; without the slash the path would replace the
            // api segment.
            var request = new HttpRequestMessage(method, new Uri(new Uri(instance.Address.TrimEnd('/') + "/"), path));
            if (body != null)
            {
                request.Content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
            }

            HttpResponseMessage response;
            try
            {
                response = await Client.SendAsync(request, ct);
            }
            catch (TaskCanceledException e) when (!ct.IsCancellationRequested)
            {
                // Reached only when the HttpClient timeout fired. When the caller's own token was
                // cancelled, that cancellation propagates unchanged.
                throw new ScannerTimeoutException($"Scanner {instance.Id} did not answer in time", e);
            }
            catch (HttpRequestException e)
            {
                _logger.Warning(e, "Scanner {instanceId} at {address} cannot be reached", instance.Id, instance.Address);
                // The cause is logged here, because the thrown exception carries none.
                throw new ScannerNotFoundException();
            }

            // Each refusal disposes the response, since the caller never receives it. A 404 maps
            // to ScannerSessionNotFoundException only on paths under sessions/, so a 404 on
            // creating a session falls through to the general failure.
            switch (response.StatusCode)
            {
                case HttpStatusCode.Conflict:
                    response.Dispose();
                    throw new ScannerInUseException();
                case HttpStatusCode.ServiceUnavailable:
                    response.Dispose();
                    throw new ScannerInStandbyException();
                case HttpStatusCode.NotFound when path.StartsWith("sessions/"):
                    response.Dispose();
                    throw new ScannerSessionNotFoundException();
            }

            if (!response.IsSuccessStatusCode)
            {
                // The exception is built while the response is still open, and the response is
                // disposed after.
                var exception = new ScannerDriverCommunicationException(response);
                response.Dispose();
                throw exception;
            }

            // On success the caller owns the response and must dispose it, as send and readImage
            // do with using.
            return response;
        }

        /// <summary>
        /// Delivered is the absolute number of the last image handed over in the current scan. Live
        /// is set only for sessions opened through LiveSession.Submit.
        /// </summary>
        private class SessionState
        {
            public int Delivered { get; set; }

            public LiveSession Live { get; set; }
        }

        /// <summary>
        /// Opens the scanner session on Submit, then polls the scanner until the session is
        /// closed: new images go to the page handler, state changes to the status handler and a
        /// new error to the error handler.
        /// </summary>
        private class LiveSession : ILiveDriverSession
        {
            private readonly ScanMateDriver _driver;
            private readonly ScannerInstance _instance;
            private readonly IDictionary<string, string> _settings;
            private readonly CancellationTokenSource _stop = new CancellationTokenSource();
            /// <summary>
            /// The handlers start as no-ops so the poll can call them unconditionally. Events that
            /// come before a handler is set are dropped, but their images still count as delivered.
            /// </summary>
            private Func<RawScannedPage, Task> _onNewPage = page => Task.CompletedTask;
            private Func<ScanSessionStatus, Task> _onStatusChanged = status => Task.CompletedTask;
            private Func<string, Task> _onError = error => Task.CompletedTask;
            private Task _polling = Task.CompletedTask;
            /// <summary>
            /// The last state text seen; it starts null, so the first state that parses is
            /// reported.
            /// </summary>
            private string _state;

            public LiveSession(ScanMateDriver driver, ScannerInstance instance, IDictionary<string, string> settings)
            {
                _driver = driver;
                _instance = instance;
                _settings = settings;
            }

            public ILiveDriverSession OnNewPage(Func<RawScannedPage, Task> action)
            {
                _onNewPage = action;
                return this;
            }

            public ILiveDriverSession OnStatusChanged(Func<ScanSessionStatus, Task> action)
            {
                _onStatusChanged = action;
                return this;
            }

            public ILiveDriverSession OnError(Func<string, Task> action)
            {
                _onError = action;
                return this;
            }

            /// <summary>
            /// Opens the scanner session with no cancellation, then links this object into its
            /// state so StartScanning can mark it scanning and CloseSession can stop it. Polling
            /// runs on the thread pool, and Submit does not wait for it.
            /// </summary>
            public async Task<IDriverSession> Submit()
            {
                var session = (ScanMateSession) await _driver.InitiateSession(_instance, _settings, CancellationToken.None);
                _driver.state(session).Live = this;
                _polling = Task.Run(() => poll(session));
                return session;
            }

            /// <summary>
            /// Cancels the delay or request in flight and waits for the loop to end; the ct
            /// argument is unused. Awaiting this from a handler of the same session would wait on
            /// the poll that is running that handler.
            /// </summary>
            public async Task Stop(CancellationToken ct)
            {
                _stop.Cancel();
                await _polling;
            }

            /// <summary>
            /// Stores the enum name, so a later scanner report of exactly that text is not reported
            /// again, while any other state is.
            /// </summary>
            public void Scanning() => _state = ScanSessionStatus.Scanning.ToString();

            private async Task poll(ScanMateSession session)
            {
                // The last error text reported. A repeated error is reported once, and once the
                // error clears, the same text can be reported again.
                string error = null;
                while (!_stop.IsCancellationRequested)
                {
                    try
                    {
                        await Task.Delay(PollInterval, _stop.Token);
                        var status = (await _driver.readSession(session, _instance, _stop.Token)).Status;

                        // Drains the backlog one image at a time: id "1" always means the first
                        // image not yet handed over, and each read advances Delivered. With 2
                        // delivered and 4 stored, images 3 and 4 are read.
                        while (_driver.state(session).Delivered < status.NumImagesStored && !_stop.IsCancellationRequested)
                        {
                            var page = await _driver.GetScannedPage("1", session, _instance, _stop.Token);
                            await _onNewPage(page);
                        }

                        // Compared as raw text, then parsed case-insensitively; a state that does
                        // not parse is remembered but not reported.
                        if (status.State != _state && Enum.TryParse<ScanSessionStatus>(status.State, true, out var changed))
                        {
                            await _onStatusChanged(changed);
                        }

                        if (!string.IsNullOrEmpty(status.LastError) && status.LastError != error)
                        {
                            await _onError(status.LastError);
                        }

                        // Saved only after every handler ran. If an exception comes earlier, the
                        // change is reported again next round, while images already read are not
                        // read again.
                        _state = status.State;
                        error = status.LastError;
                    }
                    catch (OperationCanceledException) when (_stop.IsCancellationRequested)
                    {
                        // Only a cancellation from Stop ends quietly; other cancellations fall
                        // through to the general handler.
                        return;
                    }
                    catch (Exception e)
                    {
                        // Other failures, such as timeouts or busy and standby answers, go to the
                        // error handler, and polling continues with the next round.
                        _driver._logger.Warning(e, "Polling scanner {instanceId} for session {sessionId} failed", _instance.Id, session.Id);
                        await _onError(e.Message);
                        if (e is ScannerSessionNotFoundException || e is ScannerNotFoundException)
                        {
                            // Losing the session or the scanner ends polling. The session is
                            // marked disconnected so CloseSession skips the DELETE, and Faulted is
                            // reported.
                            session.Connected = false;
                            await _onStatusChanged(ScanSessionStatus.Faulted);
                            return;
                        }
                    }
                }
            }
        }
    }
}
