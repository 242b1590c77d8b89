/*
 * File content with its content type and name; disposing it disposes the data stream when one is
 * set.
 */
using System;
using System.IO;

namespace WelroMex.API.Shared.Models
{
    public class FileResponse : IDisposable
    {
        public Stream Data { get; set; }
        public string ContentType { get; set; }
        public string Name { get; set; }

        public void Dispose()
        {
            Data?.Dispose();
        }
    }
}
