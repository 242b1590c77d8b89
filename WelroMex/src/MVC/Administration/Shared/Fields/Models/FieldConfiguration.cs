/*
 * Pairs a collection of strings named Available with a collection of Field objects; both are
 * settable and start unset.
 */
using System.Collections.Generic;
using WelroMex.API.Administration.Shared.Fields.Models;

namespace WelroMex.MVC.Administration.Shared.Fields.Models
{
    public class FieldConfiguration
    {
        public IEnumerable<string> Available { get; set; }
        public IEnumerable<Field> Fields { get; set; }
    }
}
