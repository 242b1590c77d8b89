/*
 * Serves barcode pages by sending each request to a mediator and then rendering a view or
 * streaming a file from the result. A GET to Index bounces to Fields, which builds the input form
 * from an optional query-string data blob. Posting that form to Print asks the mediator to turn
 * the fields into barcode values. The action then redirects to the GET Print view or the PDF
 * action, depending on the chosen output, with those values re-encoded as a query string. Those
 * actions parse the string back and pass it to the mediator.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Web;
using System.Web.Mvc;
using MediatR;
using PriraTor.WebApps.Administration.Pages.Barcode;
using WelroMex.MVC.Pages.Barcodes.Requests;
using WelroMex.Models.BCG;

namespace WelroMex.Controllers
{
    [WelroMex.Licensing.Licensed("BCG")]
    [Authorize]
    public class BCGController : Controller
    {
        private readonly IMediator _mediator;

        public BCGController(IMediator mediator)
        {
            _mediator = mediator;
        }

        /// <summary>
        /// Intent is to redirect all routing to Fields, however required views are Index/Fields/Print/PDF.
        /// Easisest working solution with some redirections 
        /// </summary>
        [HttpGet]
        public ActionResult Index(string urlName, string data = null)
        {
            // Passes data on unchanged, so Fields receives the same query-string payload.
            return RedirectToAction("Fields", new {urlName, data});
        }

        /// <summary>
        ///  This is the primary method is the routing for BCG pages, all others redirect to this first
        /// </summary>
        [HttpGet]
        public async Task<ActionResult> Fields(string urlName, string data = null)
        {
            // data is a query string such as "a=1&b=2"; when absent, Data stays null rather than
            // becoming an empty collection.
            var response = await _mediator.Send(new BarcodeInputRequest(urlName)
                                                 {
                                                     Data = data != null ? HttpUtility.ParseQueryString(data) : null
                                                 });

            return View(response);
        }

        [HttpPost]
        public async Task<ActionResult> Print(FormCollection formCollection, string urlName, string barcode_type)
        {
            var response = await _mediator.Send(new CreateBarcodeFromFormRequest(urlName, formCollection)
                                                 {
                                                     BarcodeType = barcode_type
                                                 });

            // Any output value other than Screen or Pdf throws.
            switch (response.Output)
            {
                case OutputFormat.Screen:
                    // The values travel in the URL to the GET Print overload, and urlName is
                    // replaced by the PageId the mediator returned.
                    return RedirectToAction("Print", new { data = encodeAsUrl(response.Values), urlName = response.PageId });
                case OutputFormat.Pdf:
                    return RedirectToAction("PDF", new { data = encodeAsUrl(response.Values), urlName = response.PageId });
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        private string encodeAsUrl(System.Collections.Specialized.NameValueCollection responseValues)
        {
            // Only values are URL-encoded, not keys; for keys a and b with values "x y" and "1"
            // the result is "a=x+y&b=1".
            return string.Join("&", responseValues.AllKeys.Select(a => a + "=" + HttpUtility.UrlEncode(responseValues[a])));
        }

        [HttpGet]
        public async Task<ActionResult> Print(string data, string urlName, string barcode_type)
        {
            // Unlike Fields, data is parsed here without a null check.
            var response = await _mediator.Send(new GetPrintPageRequest(HttpUtility.ParseQueryString(data), urlName, barcode_type));

            return View(response);
        }

        [HttpGet]
        public async Task<ActionResult> PDF(string data, string barcode_type, string urlName)
        {
            // On success the stream is handed to the FileStreamResult, which disposes it after
            // writing; on failure it is disposed in the catch before rethrowing.
            var ms = new System.IO.MemoryStream();

            try
            {
                await _mediator.Send(new GeneratePdfRequest(ms, HttpUtility.ParseQueryString(data), barcode_type, urlName));
                // Rewinds so the response is written from the first byte, not from where the PDF
                // generation left the position.
                ms.Position = 0;
                return File(ms, "application/pdf");
            }
            catch
            {
                ms.Dispose();
                throw;
            }
        }
    }
}
