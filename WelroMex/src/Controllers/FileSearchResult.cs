/*
 * Name and id of one file found by FileSearchQueryHandler.
 */
using System;

namespace WelroMex.Controllers
{
    public class FileSearchResult
    {
        public string Name { get; set; }

        public Guid Id { get; set; }
    }
}
