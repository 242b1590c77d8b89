/*
 * Creates an indexing item from a file, optionally together with metadata settings. The settings
 * default to null, so callers without settings can pass only the file; how a null is handled
 * depends on the implementation.
 */
using PriraTor.WebApps.Exceptions;
using PriraTor.WebApps.Extensions;
using WelroMex.New_Core.Interfaces.Factories;
using WelroMex.New_Core.Interfaces.Types;
using WelroMex.New_Core.Interfaces.Types.Metadata;
using WelroMex.New_Core.Services.DFA.Page;
using PriraTor.WebApps.FileSource;
using WelroMex.Core.Types;
using WelroMex.Validation;
using FluentValidation;
using Microsoft.Win32;
using Newtonsoft.Json;
using WelroMex.New_Core.Types;
using PriraTor.WebApps.Core.Metadata;
using WelroMex.IO.FileSource;

namespace WelroMex.New_Business.Services
{
    public interface IIndexingItemFactory
    {
        IIndexingItem Create(IFile file, IMetadataSettings settings = null);
    }
}
