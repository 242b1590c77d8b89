/*
 * Mediator message carrying the pages in their requested order; the list reference is stored, not
 * copied.
 */
using WelroMex.API.Administration.AppPages.Models;
using MediatR;
using System.Collections.Generic;

namespace WelroMex.API.Administration.AppPages.Requests
{
    public class SetPagesOrderRequest:IRequest<List<AppPageModel>>
    {
        public SetPagesOrderRequest(List<AppPageModel> pages)
        {
            Pages = pages;
        }
        public List<AppPageModel> Pages { get; }
    }
}
