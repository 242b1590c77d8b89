/*
 * Pairs a response stream with its content type; disposing it disposes the stream if one is set.
 */
using System;
using System.IO;

namespace WelroMex.MVC
{
    public class DataResponse : IDisposable {
        public virtual Stream Data { get; set; }
        public virtual string ContentType { get; set; }

        public void Dispose() {
            Data?.Dispose();
        }
    }
}
