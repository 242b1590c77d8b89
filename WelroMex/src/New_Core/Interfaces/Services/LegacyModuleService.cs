using WelroMex.New_Core.Interfaces.Types;
using WelroMex.New_Core.Types;
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;
using PageType = WelroMex.New_Core.Types.PageType;

namespace WelroMex.New_Core.Interfaces.Services
{
    /// <summary>
    /// Builds module descriptions from the PageType values rather than from anything found on disk.
    /// </summary>
    class LegacyModuleService : IModuleService
    {
        private readonly ILogger _logger;

        public LegacyModuleService(ILogger logger)
        {
            _logger = logger;
        }

        /// <summary>
        /// Provides information about modules currently installed.
        /// </summary>
        /// <param name="moduleId"></param>
        /// <returns></returns>
        /// <exception cref="ArgumentException"></exception>
        private IModule GetInstalledModule(string moduleId)
        {
            _logger.Verbose("Getting module {moduleId}", moduleId);
            // An id that does not parse yields null rather than an exception. Enum.TryParse is
            // case-sensitive here and also accepts numeric strings.
            if (!Enum.TryParse(moduleId, out PageType moduleType))
            {
                _logger.Information("Failed to load module {moduleId}", moduleId);
                return null;
            }

            // Id is always the enum name, even when moduleId was given as a number.
            var module = new Module() { Id = Enum.GetName(typeof(PageType), moduleType) };

            switch (moduleType)
            {
                case PageType.BCG:
                    module.ShortName = "BCGPage";
                    module.FullName = "Barcode Coversheet Generator";
                    module.Description = "Generate coversheets from metadata, including referenceable barcodes";
                    break;

                case PageType.FUA:
                    module.ShortName = "FUAPage";
                    module.FullName = "File Upload Assistant";
                    module.Description = "Upload and attach data to a collection of files.";
                    break;

                case PageType.RIA:
                    module.ShortName = "RIAPage";
                    module.FullName = "Remote Indexing Assitant";
                    module.Description = "Delegate, and organise a queue of files";
                    break;

                case PageType.CBG:
                    module.ShortName = "CBGPage";
                    module.FullName = "Custom Barcode Generator";
                    module.Description = "Generate a barcode from a numerical, or text input.";
                    break;

                case PageType.MTF:
                    module.ShortName = "MTFPage";
                    module.FullName = "Monitor These Folders";
                    module.Description = "Monitor a filesystem locaiton, and action files that appear";
                    break;

                case PageType.DFA:
                    module.ShortName = "DFAPage";
                    module.FullName = "Digital Forms Assistant";
                    module.Description = "Create rich forms, that generate records-friendly output on submission";
                    break;

                case PageType.WSA:
                    module.ShortName = "WSAPage";
                    module.FullName = "Web Scanner Assistant";
                    module.Description = "Scan documents using a supported network scanner, and send to a queue, page, or other destination";
                    break;

                case PageType.QLA:
                    module.ShortName = "QLAPage";
                    module.FullName = "Quick Link Assistant";
                    module.Description = "Quickly link to internal, or external sites and pages";
                    break;
                // File access pages are no module of their own.
                case PageType.FAA:
                    // FAA yields null, which GetInstalledModules filters out.
                    return null;
                default:
                    // Reached for a number that parses but is not a defined member, or for a
                    // member with no case above. A new PageType member needs a case here, or
                    // GetInstalledModules throws.
                    throw new ArgumentException("Module Identifier is not valid.", nameof(moduleId));
            }

            return module;
        }

        /// <summary>
        /// Gets all modules installed on this instance.
        /// </summary>
        /// <returns>List of installed modules</returns>
        /// <exception cref="ArgumentException"></exception>
        private IEnumerable<IModule> _modules;
        public IEnumerable<IModule> GetInstalledModules()
        {
            if(_modules == null)
            {
                _logger.Verbose("Loaded modules not cached. Computing");
                // ToList runs GetInstalledModule once per PageType value. The result is cached for
                // the life of this instance, so later calls return the same list.
                return _modules = Enum.GetValues(typeof(PageType))
                                        .OfType<PageType>()
                                        .Select(p => GetInstalledModule(Enum.GetName(typeof(PageType), p)))
                                        .Where(m => m != null)
                                        .ToList();
            }

            _logger.Verbose("Modules already cached. {_modules} ", _modules);
            return _modules;
        }
    }
}
