/*
 * Body of a search call: constraints, each an id, type and value triple, plus the subjects to
 * search, each given only by id.
 */
using System;

namespace WelroMex.API.Pages.Indexing.Models
{
    public class ExecuteConstraint
    {
        public string Id { get; set; }
        public string Type { get; set; }
        public string Value { get; set; }
    }

    public class ExecuteSearchRequest
    {
        public ExecuteConstraint[] Constraints { get; set; }
        public ExecuteSubject[] Subjects { get; set; }
    }

    public class ExecuteSubject
    {
        public string Id { get; set; }
    }
}
