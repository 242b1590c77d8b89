/*
 * Reads DFA sessions and form templates from disk for a given page. Sessions come from the
 * subfolders of the page's resolved session directory through the abstracted file system; each
 * folder containing a session.xml becomes a DFASession built from the metadata reader's output,
 * and folders without one are dropped. Templates come from the subfolders of the application's
 * App_Data DFA Templates folder, are read with System.IO and XmlSerializer, and are kept only when
 * their PageId equals the page's Id.
 */
using System.IO;
using System.IO.Abstractions;
using System.Linq;
using System.Web.Hosting;
using System.Xml.Serialization;
using PriraTor.WebApps.FileSource;
using WelroMex.Models.Settings.AppPages;
using WelroMex.New_Business.Commands.Pages.DFA;
using WelroMex.New_Business.Helpers.Path;
using WelroMex.New_Business.Services.Metadata;
using WelroMex.New_Business.Types.Form.Template;

namespace WelroMex.New_Business.Services.Page
{
    public class DFAService : IDFAService
    {
        private readonly IFileSourceService _sourceService;
        private readonly IFileSystem _filesystem;
        private readonly IPathResolverHelper _pathResolver;
        private readonly IMetadataReaderStrategy _serializerService;

        public DFAService(IFileSourceService sourceService, IFileSystem filesystem, IPathResolverHelper pathResolver, IMetadataReaderStrategy serializerService)
        {
            _sourceService = sourceService;
            _filesystem = filesystem;
            _pathResolver = pathResolver;
            _serializerService = serializerService;
        }

        public IQueryable<DFASession> GetSessions(IDFAPage page)
        {
            var sessionPath = _pathResolver.Resolve(page.SessionDirectory);
            // The query is lazy: folders are listed and session files parsed only when the result
            // is enumerated, and again on each enumeration.
            return _filesystem.DirectoryInfo.FromDirectoryName(sessionPath)
                .EnumerateDirectories()
                .Select(GetInfoModel)
                .Where(i => i != null)
                .AsQueryable();
        }

        public IQueryable<FormTemplate> GetTemplates(IDFAPage dfaPage)
        {
            // MapPath maps the app-relative path against the ASP.NET application root, so this
            // needs a hosted application.
            var templatesRoot = new DirectoryInfo(HostingEnvironment.MapPath("~/App_Data/DFA/Templates"));

            // A missing templates folder gives an empty result instead of an error.
            if (!templatesRoot.Exists)
            {
                return Enumerable.Empty<FormTemplate>().AsQueryable();
            }

            // A single serializer instance is reused for every template file.
            var formSerializer = new XmlSerializer(typeof(FormTemplate));

            // Each folder's template.xml is deserialized before the PageId filter runs, lazily on
            // enumeration; a malformed file makes Deserialize throw InvalidOperationException.
            return templatesRoot.EnumerateDirectories()
                                .Select(d => d.GetFiles().FirstOrDefault(f => f.Name == "template.xml"))
                                .Where(f => f != null)
                                .Select(info =>
                                {
                                    using (var file = info.OpenRead())
                                    {
                                        return (FormTemplate)formSerializer.Deserialize(file);
                                    }
                                })
                                .Where(f => f.PageId == dfaPage.Id)
                                .AsQueryable();
        }

        private DFASession GetInfoModel(DirectoryInfoBase directory)
        {
            // The name comparison is exact and case-sensitive, so a file named Session.xml is not
            // picked up and the folder is skipped.
            var metaFile = directory.EnumerateFiles().SingleOrDefault(f => f.Name == "session.xml");
            if (metaFile == null)
            {
                return null;
            }

            using (var fileStream = metaFile.OpenRead())
            {
                var sessionInfo = _serializerService.GetSessionInfoModel(fileStream);

                // The folder name becomes the session Id; the remaining values are copied from
                // what the metadata reader parsed.
                var info = new DFASession
                {
                    Id = directory.Name,
                    Created = sessionInfo.Created,
                    LastAccessed = sessionInfo.LastAccessed,
                    Metadata = sessionInfo.SavedMetadata,
                    Username = sessionInfo.Username
                };
                return info;
            }
        }
    }
}
