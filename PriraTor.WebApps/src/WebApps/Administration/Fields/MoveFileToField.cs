/*
 * A field offering a list of move locations, which starts empty.
 */
using System.Collections.Generic;

namespace PriraTor.WebApps.Administration.Fields
{
    public class MoveFileToField : Field
    {
        public List<MoveFileLocation> Locations { get; set; } = new List<MoveFileLocation>();
    }
}
