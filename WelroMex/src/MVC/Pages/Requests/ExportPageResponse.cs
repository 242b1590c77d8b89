/*
 * Pairs an export stream with its file name. Disposing the response disposes the stream, and a
 * null stream is skipped.
 */
using System;

namespace WelroMex.MVC.Pages.Requests
{
    public class ExportPageResponse : IDisposable
    {
        public System.IO.Stream Stream { get; set; }
        public string Name { get; set; }

        public void Dispose()
        {
            Stream?.Dispose();
        }
    }
}
