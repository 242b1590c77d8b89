/*
 * Request to search with a single term, answered as a list of SearchResult.
 */
using WelroMex.API.Pages.Indexing.Models;
using MediatR;
using System.Collections.Generic;
using System.Security.Principal;

namespace WelroMex.API.Pages.Indexing.Requests
{
    public class SearchRequest : IRequest<List<SearchResult>>
    {
        public SearchRequest(string term)
        {
            Term = term;
        }

        public string Term { get; }
    }
}
