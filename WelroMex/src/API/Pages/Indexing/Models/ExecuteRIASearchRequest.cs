/*
 * Carries the single search term for a search request.
 */
using System.ComponentModel.DataAnnotations;

namespace WelroMex.API.Pages.Indexing.Models
{
    public class ExecuteRIASearchRequest
    {
        public string Term { get; set; }
    }
}
