/*
 * Handles the subject entry of a bundle archive. The name is read once from the archive and then
 * kept in _name. Create sets the name and adds an empty entry, Add replaces that entry's content,
 * and Remove deletes the entry.
 */
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using PriraTor.Abstractions.Archive;
using PriraTor.WebApps.Bundle;

namespace PriraTor.WebApps.FileManagement.Bundle.Archive
{
    /// <summary>
    /// The subject of a bundle archive: the one entry under subject/, named as the subject.
    /// </summary>
    internal class ArchiveSubject : ISubjectFile
    {
        public const string Folder = "subject/";

        private readonly IArchiveProxy _archive;
        private string _name;

        public ArchiveSubject(IArchiveProxy archive)
        {
            _archive = archive;
            // An entry with an empty Name is a folder entry such as "subject/" itself, so it is
            // skipped; the name is null when no other entry lies under subject/.
            _name = archive.Entries.FirstOrDefault(e => e.FullName.StartsWith(Folder) && e.Name != "")?.Name;
        }

        public string Name => _name;

        public bool Exists => _name != null && _archive.GetEntry(Folder + _name) != null;

        public IAttachment File => new ArchiveEntryFile(_archive, Folder + _name, _name, _name);

        public Stream Open() => (_archive.GetEntry(Folder + _name) ?? _archive.CreateEntry(Folder + _name)).Open();

        public Task Create(string name, bool overwrite = false)
        {
            if (Exists && !overwrite)
            {
                throw new IOException("The bundle already has a subject");
            }

            remove();
            _name = name;
            _archive.CreateEntry(Folder + name);
            return Task.CompletedTask;
        }

        public async Task Add(Stream stream)
        {
            // Deleting first leaves one entry per path: after Create("a.pdf") and then Add,
            // subject/a.pdf holds only the added stream.
            remove();
            using (var output = _archive.CreateEntry(Folder + _name).Open())
            {
                await stream.CopyToAsync(output);
            }
        }

        public Task Remove()
        {
            // Only the entry is deleted and the name is kept, so Name still returns it while
            // Exists becomes false.
            remove();
            return Task.CompletedTask;
        }

        private void remove()
        {
            if (_name != null)
            {
                _archive.GetEntry(Folder + _name)?.Delete();
            }
        }
    }
}
