using System;
using System.Collections.Generic;
using System.Linq;
using LicenseLibrary.Models;

namespace PriraTor.WebApps.Licensing
{
    /// <summary>
    /// A licence read from a licence file of the licence library.
    /// </summary>
    public class License
    {
        public License(LicenseModel model)
        {
            Id = model.LicenseID;
            Company = model.Company;
            HostName = model.HostName;
            Expiry = model.ExpiryDate;
            Demonstration = model.LicenseType == LicenseLibrary.Models.Type.Demonstration;
            LicensedModules = (model.LicensedModules ?? new List<LicenseLibrary.Module>()).Select(module => new Module(module)).ToList();
        }

        public string Id { get; }

        public string Company { get; }

        public string HostName { get; }

        public DateTime Expiry { get; }

        public bool Demonstration { get; }

        public IReadOnlyList<Module> LicensedModules { get; }
    }

    /// <summary>
    /// A licensed application module. The licence library gives each module one count, offered as the option
    /// that the module's callers read: the number of capture devices ("Devices") for the capture module MCD,
    /// the number of pages ("MaxPages") for the apps.
    /// </summary>
    public class Module
    {
        public Module(LicenseLibrary.Module module)
        {
            Name = module.Name;
            Enabled = module.Enabled;
            Instances = module.Instances;
            Options = new List<ModuleOption> { new ModuleOption(module.Name == "MCD" ? "Devices" : "MaxPages", module.Instances.ToString()) };
        }

        public string Name { get; }

        public bool Enabled { get; }

        public int Instances { get; }

        public IReadOnlyList<ModuleOption> Options { get; }
    }

    public class ModuleOption
    {
        public ModuleOption(string name, string value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; }

        public string Value { get; }
    }
}
