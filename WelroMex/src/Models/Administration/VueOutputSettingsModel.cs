/*
 * Groups artefact generator models with output configurations; each concrete configuration must
 * supply its own read-only TypeId.
 */
using Newtonsoft.Json;

namespace WelroMex.Models.Administration
{
    public class VueOutputSettingsModel
    {
        public VueArtefactGeneratorModel[] Artefacts { get; set; }
        public VueOutputConfigurationModel[] Output { get; set; }
    }

    public abstract class VueOutputConfigurationModel
    {
        public abstract string TypeId { get; }
    }
}
