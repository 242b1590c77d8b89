/*
 * Grid field settings: its columns are themselves fields, in a list that starts empty, plus row
 * limits and flags.
 */
using System.Collections.Generic;

namespace PriraTor.WebApps.Administration.Fields
{
    /// <summary>
    /// A table whose columns are fields.
    /// </summary>
    public class GridField : Field
    {
        public List<Field> Columns { get; set; } = new List<Field>();
        public int MinRows { get; set; }
        public int MaxRows { get; set; }
        public bool Readonly { get; set; }
        public bool RemoveEmptyRows { get; set; }
    }
}
