/*
 * Serves custom barcode pages. Index renders a view built by the mediator from an id plus optional
 * barcode type and text. Image streams a PNG that the mediator writes into an in-memory stream.
 */
using System.IO;
using System.Threading.Tasks;
using System.Web.Mvc;
using MediatR;
using WelroMex.MVC.Pages.CustomBarcode.Models;
using WelroMex.MVC.Pages.CustomBarcode.Requests;

namespace WelroMex.Controllers
{
    [WelroMex.Licensing.Licensed("CBG")]
    [Authorize]
    public class CBGController : Controller
    {
        private readonly IMediator _mediator;
        public CBGController(IMediator mediator)
        {
            _mediator = mediator;
        }
        /// <summary>
        /// Has no HTTP verb attribute, so this action answers any method.
        /// </summary>
        public async Task<FileStreamResult> Image(string data, string type)
        {
            var memoryStream = new MemoryStream();

            try
            {
                await _mediator.Send(new GenerateCustomBarcodeImageRequest(memoryStream, data, type));
                // Rewinds after writing so the PNG is sent from its start; the stream is disposed
                // here only on failure, otherwise by the file result.
                memoryStream.Position = 0;

                return File(memoryStream, "image/png");
            }
            catch
            {
                memoryStream.Dispose();
                throw;
            }
        }

        [HttpGet]
        public async Task<ActionResult> Index(string id, string barcodeType, string barcodeText)
        {
            var response = await _mediator.Send(new CustomBarcodeRequest(id)
            {
                BarcodeType = barcodeType,
                BarcodeText = barcodeText
            });

            return View(response);
        }

    }

}
