/*
 * Exports a bundle using an export configuration and imports one using an import configuration;
 * both operations can be cancelled. An imported bundle is IDisposable, and the caller must dispose
 * of it.
 */
using System.Threading;
using System.Threading.Tasks;
using WelroMex.New_Business.Types.Form.Bundle;

namespace WelroMex.New_Business.Commands.Pages.Shared.Bundle
{
    public interface IBundleExporter
    {
        Task Export(IBundle bundle, IBundleExportConfiguration configuration, CancellationToken ct);

        Task<IBundle> Import(IBundleImportConfiguration configuration, CancellationToken ct);
    }
}
