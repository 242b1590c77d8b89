/*
 * Fetches named files, each with its .xml metadata, from the PriraTor servers of a target into a
 * new temporary folder. For each instance it tries the configured folders in order. It returns as
 * soon as one folder yields at least one file. A failing instance is logged and the next one is
 * tried. If no instance and no folder has any of the names, the result is empty.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Abstractions;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Serilog;

namespace PriraTor.WebApps.Integrations.PriraTor
{
    /// <summary>
    /// Looks for the files on the target's instances in turn, in the configured folders best
    /// first, and takes what the first folder holding any of them has.
    /// </summary>
    public class PriraTorServerDownloadFacade : IPriraTorServerDownloadFacade
    {
        private readonly ILogger _logger = Log.ForContext<PriraTorServerDownloadFacade>();
        private readonly IPriraTorServerService _service;
        private readonly IFileSystem _filesystem;

        public PriraTorServerDownloadFacade(IPriraTorServerService service, IFileSystem filesystem)
        {
            _service = service;
            _filesystem = filesystem;
        }

        public async Task<RetrievedFiles> GetFiles(Guid targetId, PathConfiguration paths, IEnumerable<string> names, CancellationToken cancellationToken)
        {
            // Folders go best first, and empty ones are dropped; e.g. with only CompletedPath and
            // NotFoundPath set, just those two are tried, in that order.
            var folders = new[] { paths.CompletedPath, paths.AdditionalPath, paths.PredefinedPath, paths.NotFoundPath }
                .Where(p => !string.IsNullOrEmpty(p))
                .ToList();
            // The names are copied once, because they are walked again for every folder of every
            // instance.
            var nameList = names.ToList();
            // Each call gets its own folder, named by a new GUID, so calls never share files; it
            // is created even when nothing is found.
            var directory = _filesystem.DirectoryInfo.FromDirectoryName(_filesystem.Path.Combine(_filesystem.Path.GetTempPath(), Guid.NewGuid().ToString("D")));
            directory.Create();

            // Instances are tried in the order the target resolves to them.
            foreach (var instance in await PriraTorTargets.Resolve(_service, targetId, cancellationToken).ConfigureAwait(false))
            {
                // No key is given, so these requests carry no key header.
                var client = new PriraTorServerClient(new Uri(instance.Endpoint));
                try
                {
                    foreach (var folder in folders)
                    {
                        var found = new List<IFileInfo>();
                        foreach (var name in nameList)
                        {
                            // Only the file-name part is kept locally, e.g. "scans/a.tif" is saved
                            // as a.tif in the temporary folder.
                            var local = _filesystem.FileInfo.FromFileName(_filesystem.Path.Combine(directory.FullName, _filesystem.Path.GetFileName(name)));
                            if (!await download(client, folder, name, local.FullName, cancellationToken).ConfigureAwait(false))
                            {
                                continue;
                            }

                            // The metadata takes the same name with .xml, e.g. a.tif gives a.xml;
                            // if it is missing, the file is still counted.
                            var metadataName = _filesystem.Path.ChangeExtension(name, "xml");
                            await download(client, folder, metadataName, _filesystem.Path.ChangeExtension(local.FullName, "xml"), cancellationToken).ConfigureAwait(false);
                            // Refresh makes the FileInfo see the file as it is after the download,
                            // not as it was when the object was made.
                            local.Refresh();
                            found.Add(local);
                        }

                        // The first folder with any hit ends the search, and later folders and
                        // instances are not asked, even for names missing here; with names A and B
                        // and only A in the completed folder, just A is returned.
                        if (found.Any())
                        {
                            _logger.Debug("Retrieved {count} files from {instance} folder {folder}", found.Count, instance.Name, folder);
                            return new RetrievedFiles(found);
                        }
                    }
                }
                catch (Exception e) when (!cancellationToken.IsCancellationRequested)
                {
                    // Only errors raised while cancellation is not requested are caught and
                    // logged, so cancellation still leaves GetFiles; after any other error, the
                    // next instance is tried.
                    _logger.Warning(e, "Retrieving files from PriraTor server {instance} failed", instance.Name);
                }
            }

            _logger.Debug("None of {names} was found on target {targetId}", nameList, targetId);
            // An empty result means no instance had any of the names in any folder.
            return new RetrievedFiles(Enumerable.Empty<IFileInfo>());
        }

        /// <summary>
        /// Writes the remote file to path and returns true, or returns false and leaves no file at
        /// path when the server has none.
        /// </summary>
        private async Task<bool> download(PriraTorServerClient client, string folder, string name, string path, CancellationToken cancellationToken)
        {
            // FileMode.Create empties any file already at path, e.g. one left from an earlier
            // folder or instance.
            using (var stream = _filesystem.FileStream.Create(path, FileMode.Create))
            {
                if (await client.TryDownload(folder, name, stream, cancellationToken).ConfigureAwait(false))
                {
                    return true;
                }
            }

            // Deleted only after the stream is closed, so no empty file is left for a name the
            // folder lacks.
            _filesystem.File.Delete(path);
            return false;
        }
    }
}
