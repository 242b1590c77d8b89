/*
 * Immutable request to render free text as a barcode of a named type directly into a stream the
 * caller supplies; the handler returns nothing else.
 */
using System.IO;
using WelroMex.MVC.Pages.CustomBarcode.Models;
using MediatR;

namespace WelroMex.MVC.Pages.CustomBarcode.Requests
{
    public class GenerateCustomBarcodeImageRequest: IRequest
    {
        public Stream Target { get; }
        public string Data { get; }
        public string Type { get; }

        public GenerateCustomBarcodeImageRequest(Stream target, string data, string type)
        {
            Target = target;
            Data = data;
            Type = type;
        }
    }
}
