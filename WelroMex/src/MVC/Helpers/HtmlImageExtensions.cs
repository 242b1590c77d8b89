/*
 * Renders raw image bytes inline as an img tag with a base64 data URI.
 */
using System;
using System.Web;
using System.Web.Mvc;
using System.Web.UI;

namespace WelroMex.MVC.Helpers
{
    public static class HtmlImageExtensions
    {
        public static MvcHtmlString Image(this HtmlHelper html, byte[] image)
        {
            // The data URI is always labelled image/png, whatever format the bytes are in. A null
            // array makes Convert.ToBase64String throw.
            var base64 = String.Format("data:image/png;base64,{0}", Convert.ToBase64String(image));
            return new MvcHtmlString("<img src='" + @base64 + "' />");
        }
    }
}
