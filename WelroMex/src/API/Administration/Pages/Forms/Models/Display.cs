/*
 * Form display settings; Generate and Styling start as new objects, so they are non-null unless
 * JSON sets them to null.
 */
using MediatR;
using Newtonsoft.Json.Linq;

namespace WelroMex.API.Administration.Pages.Forms.Models
{
    public class Display
    {
        public Generate Generate { get; set; } = new Generate();
        public Styling Styling { get; set; } = new Styling();
    }
}
