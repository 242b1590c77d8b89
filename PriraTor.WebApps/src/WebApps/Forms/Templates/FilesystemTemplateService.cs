/*
 * Stores each template as an XML file in a folder of its own,
 * {root}/{pageId}/{templateId}/template.xml, and serves ITemplateService from those files. Every
 * path is built by combining the root, the page id and the id's "D" text, so reads, writes and
 * deletes all reach the same folder. All work is synchronous and returned as finished tasks, and
 * the cancellation token is not consulted. Update reads the whole file, swaps only the metadata
 * and writes the file back.
 */
using System;
using System.Collections.Generic;
using System.IO.Abstractions;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using PriraTor.WebApps.Common.Infrastructure.Filesystem;
using PriraTor.WebApps.Metadata;
using PriraTor.WebApps.Metadata.Serialization.Xml;
using PriraTor.WebApps.Metadata.Values;

namespace PriraTor.WebApps.Forms.Templates
{
    /// <summary>
    /// Keeps each template as {page}/{template}/template.xml under the templates folder.
    /// </summary>
    public class FilesystemTemplateService : ITemplateService
    {
        private readonly IFileSystem _filesystem;
        private readonly XmlTemplateReader _reader = new XmlTemplateReader();
        private readonly string _root;

        /// <param name="path">The templates folder, app-relative ("~/...") or physical.</param>
        public FilesystemTemplateService(string path, IFileSystem filesystem, IPathResolverHelper pathResolver)
        {
            _filesystem = filesystem;
            // A path starting with "~" is app-relative and is resolved once here. Any other path
            // is used as given.
            _root = path.StartsWith("~") ? pathResolver.Resolve(path) : path;
        }

        public Task<IEnumerable<ITemplate>> GetAll(string pageId, CancellationToken cancellationToken)
        {
            var directory = _filesystem.Path.Combine(_root, pageId);
            if (!_filesystem.Directory.Exists(directory))
                return Task.FromResult(Enumerable.Empty<ITemplate>());

            // Only subfolders that hold a template.xml count. Each one is deserialised and the
            // results are sorted by Name; ToList makes the files be read now, before the task is
            // returned.
            var templates = _filesystem.Directory.GetDirectories(directory)
                .Select(d => _filesystem.Path.Combine(d, "template.xml"))
                .Where(f => _filesystem.File.Exists(f))
                .Select(read)
                .OrderBy(t => t.Name)
                .Cast<ITemplate>()
                .ToList();
            return Task.FromResult<IEnumerable<ITemplate>>(templates);
        }

        public Task<ITemplate> Get(string pageId, Guid templateId, CancellationToken cancellationToken)
        {
            var file = templateFile(pageId, templateId);
            // A missing file gives null, not an exception, which the GetTemplate query passes on.
            return Task.FromResult<ITemplate>(_filesystem.File.Exists(file) ? read(file) : null);
        }

        public Task<Guid> Create(string pageId, string name, string user, CancellationToken cancellationToken)
        {
            var template = new TemplateInfo
            {
                Id = Guid.NewGuid(),
                PageId = pageId,
                Name = name,
                User = user,
                SavedMetadata = new XmlMetadataProxy(new MetadataCollection())
            };
            write(template);
            return Task.FromResult(template.Id);
        }

        public Task Update(string pageId, Guid templateId, IMetadataCollection metadata, CancellationToken cancellationToken)
        {
            var file = templateFile(pageId, templateId);
            if (!_filesystem.File.Exists(file))
                throw new InvalidOperationException($"Template {templateId} of page {pageId} does not exist");

            var template = read(file);
            // A new XmlMetadataProxy around the given collection replaces the old values as a
            // whole. Id, PageId, Name and User stay as read from the file.
            template.SavedMetadata = new XmlMetadataProxy(metadata);
            write(template);
            return Task.CompletedTask;
        }

        public Task Delete(string pageId, Guid templateId, CancellationToken cancellationToken)
        {
            var directory = _filesystem.Path.Combine(_root, pageId, templateId.ToString("D"));
            if (_filesystem.Directory.Exists(directory))
                _filesystem.Directory.Delete(directory, true);
            return Task.CompletedTask;
        }

        private string templateFile(string pageId, Guid templateId) =>
            _filesystem.Path.Combine(_root, pageId, templateId.ToString("D"), "template.xml");

        private TemplateInfo read(string file)
        {
            using (var stream = _filesystem.File.OpenRead(file))
                return _reader.Read(stream);
        }

        private void write(TemplateInfo template)
        {
            var file = templateFile(template.PageId, template.Id);
            // The folder is made first because Create writes into a folder that does not exist
            // yet. File.Create truncates an existing file, so Update overwrites it in place.
            _filesystem.Directory.CreateDirectory(_filesystem.Path.GetDirectoryName(file));
            using (var stream = _filesystem.File.Create(file))
                _reader.Write(template, stream);
        }
    }
}
