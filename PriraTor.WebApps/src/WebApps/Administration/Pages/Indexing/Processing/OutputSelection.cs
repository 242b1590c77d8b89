/*
 * Pairs what an output takes from an item with the format its metadata is written in.
 */
using PriraTor.WebApps.Administration.Pages.Indexing.Collections;

namespace PriraTor.WebApps.Administration.Pages.Indexing.Processing
{
    public class OutputSelection
    {
        public SelectionConfiguration Selection { get; set; }

        public DirectoryOutputFormat OutputFormat { get; set; }
    }
}
