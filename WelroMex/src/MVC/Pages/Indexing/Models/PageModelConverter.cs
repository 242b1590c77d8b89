/*
 * AutoMapper converter from an IIndexingPage to a PageModel that copies the id and the name.
 */
using AutoMapper;
using PriraTor.WebApps.Administration.Pages.Indexing;
using WelroMex.Models.RIA;
using PageModel = WelroMex.Models.RIA.PageModel;

namespace WelroMex.MVC.Pages.Indexing.Models
{
    internal class PageModelConverter : ITypeConverter<IIndexingPage, PageModel>
    {
        public PageModel Convert(IIndexingPage source, PageModel destination, ResolutionContext context)
        {
            // Keeps a supplied destination, so fields not set below survive.
            destination = destination ?? new PageModel();

            destination.Id = source.Id;
            // Set to false for every page, and nothing is read from the source for it.
            destination.DetailedHistory = false;
            destination.Name = source.Name;

            return destination;
        }
    }
}
