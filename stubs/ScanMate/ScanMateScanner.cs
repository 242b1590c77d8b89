// Stand-in for a ScanMate network scanner (a device that cannot be had here): a small HTTP server on
// 127.0.0.1 that answers the calls of the site's ScanMate driver. Its feeder holds the sheets that a
// test or a try hands it (image files or bytes); a scan moves them into the scanner's image store.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Stubs.ScanMate
{
    public class ScanMateScanner : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly Queue<byte[]> _feeder = new Queue<byte[]>();
        private readonly List<byte[]> _images = new List<byte[]>();
        private readonly object _lock = new object();
        private readonly string _feederFolder;
        private string _session;
        private string _state = "Idle";
        private JObject _configuration = new JObject { ["DPI"] = 300, ["ScanSide"] = "Front", ["ColorModel"] = "Color", ["SkipBlankPages"] = 0 };

        /// <param name="port">The port on 127.0.0.1 to answer on.</param>
        /// <param name="feederFolder">Optional folder whose image files are fed, in name order, at each scan.</param>
        public ScanMateScanner(int port, string feederFolder = null)
        {
            _feederFolder = feederFolder;
            Address = $"http://127.0.0.1:{port}/";
            _listener.Prefixes.Add(Address);
        }

        public string Address { get; }

        /// <summary>
        /// While set, the scanner answers 503 as a scanner in standby does.
        /// </summary>
        public bool Standby { get; set; }

        /// <summary>
        /// The user name given when the last session was opened.
        /// </summary>
        public string LastUser { get; private set; }

        public JObject Configuration => _configuration;

        public void Feed(params byte[][] sheets)
        {
            lock (_lock)
            {
                foreach (var sheet in sheets)
                {
                    _feeder.Enqueue(sheet);
                }
            }
        }

        public ScanMateScanner Start()
        {
            _listener.Start();
            Task.Run(listen);
            return this;
        }

        public void Dispose()
        {
            _listener.Close();
        }

        private async Task listen()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await _listener.GetContextAsync();
                }
                catch (Exception) when (!_listener.IsListening)
                {
                    return;
                }

                try
                {
                    answer(context);
                }
                catch (Exception e)
                {
                    write(context.Response, 500, new { Error = e.Message });
                }
            }
        }

        private void answer(HttpListenerContext context)
        {
            var request = context.Request;
            var response = context.Response;
            var parts = request.Url.AbsolutePath.Trim('/').Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);

            if (Standby)
            {
                write(response, 503, null);
                return;
            }

            lock (_lock)
            {
                if (parts.Length == 1 && parts[0] == "sessions" && request.HttpMethod == "POST")
                {
                    if (_session != null)
                    {
                        write(response, 409, new { Error = "A session is open" });
                        return;
                    }

                    LastUser = (string) body(request)?["OCPUserName"];
                    _session = Guid.NewGuid().ToString("N");
                    _state = "Idle";
                    _images.Clear();
                    write(response, 200, new { SessionId = _session });
                    return;
                }

                if (parts.Length < 2 || parts[0] != "sessions" || parts[1] != _session)
                {
                    write(response, 404, new { Error = "No such session" });
                    return;
                }

                var action = parts.Length > 2 ? parts[2] : null;
                switch (request.HttpMethod + " " + action)
                {
                    case "GET ":
                        write(response, 200, new
                        {
                            Status = new { NumImagesStored = _images.Count, State = _state, LastError = (string) null, PaperDetected = _feeder.Count > 0 || feederFiles().Any() ? 1 : 0 },
                            Configuration = _configuration
                        });
                        return;
                    case "DELETE ":
                        _session = null;
                        _state = "Idle";
                        write(response, 200, null);
                        return;
                    case "PUT configuration":
                        foreach (var setting in (JObject) body(request)["Configuration"])
                        {
                            _configuration[setting.Key] = setting.Value;
                        }

                        write(response, 200, null);
                        return;
                    case "POST scan":
                        scan();
                        write(response, 200, null);
                        return;
                    case "POST stop":
                        _state = "Idle";
                        write(response, 200, null);
                        return;
                    case "GET images":
                        image(response, parts);
                        return;
                }

                write(response, 404, new { Error = "Unknown call" });
            }
        }

        /// <summary>
        /// A new scan replaces the stored images with the sheets in the feeder.
        /// </summary>
        private void scan()
        {
            _images.Clear();
            _state = "Scanning";
            foreach (var file in feederFiles())
            {
                _feeder.Enqueue(File.ReadAllBytes(file));
            }

            while (_feeder.Count > 0)
            {
                _images.Add(_feeder.Dequeue());
            }

            _state = "Idle";
        }

        private IEnumerable<string> feederFiles()
        {
            return _feederFolder != null && Directory.Exists(_feederFolder)
                ? Directory.GetFiles(_feederFolder).OrderBy(f => f, StringComparer.Ordinal)
                : Enumerable.Empty<string>();
        }

        private void image(HttpListenerResponse response, string[] parts)
        {
            if (parts.Length < 4 || !int.TryParse(parts[3], out var number) || number < 1 || number > _images.Count)
            {
                write(response, 404, new { Error = "No such image" });
                return;
            }

            var data = _images[number - 1];
            if (parts.Length > 4 && parts[4] == "metadata")
            {
                int width = 0, height = 0, xres = 0, yres = 0, depth = 0;
                try
                {
                    using (var picture = Image.FromStream(new MemoryStream(data)))
                    {
                        width = picture.Width;
                        height = picture.Height;
                        xres = (int) picture.HorizontalResolution;
                        yres = (int) picture.VerticalResolution;
                        depth = Image.GetPixelFormatSize(picture.PixelFormat);
                    }
                }
                catch (Exception)
                {
                    // Not an image that can be read here: its sizes stay 0.
                }

                write(response, 200, new
                {
                    Metadata = new
                    {
                        ImageNum = number.ToString(),
                        SheetNum = number.ToString(),
                        PaperSource = "ADF",
                        ImageSize = data.Length.ToString(),
                        ImageWidth = width.ToString(),
                        ImageHeight = height.ToString(),
                        XResolution = xres.ToString(),
                        YResolution = yres.ToString(),
                        BitDepth = depth.ToString()
                    }
                });
                return;
            }

            response.StatusCode = 200;
            response.ContentType = "image/jpeg";
            response.OutputStream.Write(data, 0, data.Length);
            response.Close();
        }

        private static JObject body(HttpListenerRequest request)
        {
            using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
            {
                var text = reader.ReadToEnd();
                return string.IsNullOrWhiteSpace(text) ? null : JObject.Parse(text);
            }
        }

        private static void write(HttpListenerResponse response, int status, object content)
        {
            response.StatusCode = status;
            if (content != null)
            {
                var bytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(content));
                response.ContentType = "application/json";
                response.OutputStream.Write(bytes, 0, bytes.Length);
            }

            response.Close();
        }
    }
}
