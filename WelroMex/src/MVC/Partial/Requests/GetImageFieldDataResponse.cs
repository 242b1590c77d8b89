/*
 * Pairs a data stream with its content type; disposing the response also disposes the stream if
 * one is set.
 */
using System;
using System.IO;

namespace WelroMex.MVC.Partial.Requests
{
    public class GetImageFieldDataResponse : IDisposable
    {
        public Stream Data { get; set; }
        public string ContentType { get; set; }

        public void Dispose()
        {
            Data?.Dispose();
        }
    }
}
