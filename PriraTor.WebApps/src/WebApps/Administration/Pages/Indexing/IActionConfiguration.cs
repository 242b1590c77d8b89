using System.Collections.Generic;
using PriraTor.WebApps.Administration.Pages.Indexing.Processing;

namespace PriraTor.WebApps.Administration.Pages.Indexing
{
    /// <summary>
    /// An action on an indexing item ("submit", "route", "exception", ...): its button, the
    /// dialogs shown before it runs and the processing stages it runs.
    /// </summary>
    public interface IActionConfiguration
    {
        string Id { get; }

        string Name { get; }

        ActionDisplay Display { get; }

        IEnumerable<IFrontEnd> Frontends { get; }

        IEnumerable<IProcessorStage> Stages { get; }
    }

    public class ActionDisplay
    {
        public string Icon { get; set; }

        public string Colour { get; set; }
    }
}
