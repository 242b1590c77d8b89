using System.Collections.Generic;

namespace WelroMex.New_Core.Interfaces.Services
{
    public class ScannerInstanceSettingsTemplate
    {
        public IEnumerable<TemplateOption> Options { get; set; }
    }

    /// <summary>
    /// Base for options in a scanner settings template. Each subclass fixes Type to a constant
    /// string, "toggle" or "dropdown", so readers can tell options apart.
    /// </summary>
    public abstract class TemplateOption
    {
        public string Id { get; internal set; }
        public string Name { get; internal set; }
        public string Description { get; internal set; }
        public abstract string Type { get; }
    }

    public class ToggleOption : TemplateOption
    {
        public bool Default { get; internal set; }
        public override string Type => "toggle";
    }

    public class DropdownOption : TemplateOption
    {
        /// <summary>
        /// The choices as key-value pairs; Default is held as a separate string.
        /// </summary>
        public IEnumerable<KeyValuePair<string, string>> Options { get; internal set; }
        public string Default { get; internal set; }
        public override string Type => "dropdown";

    }
}
