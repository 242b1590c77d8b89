/*
 * Saves edits to a stored form template. It loads the template XML from the template's own
 * directory and checks that the template belongs to the current user and to the requested page. It
 * then rebuilds the metadata through the mediator from the posted fields and the page's field
 * definitions, and writes the template back. After saving, the session's session.xml is copied
 * into the template directory and the session directory is removed. Every template and session
 * path goes through GetChildPath, which keeps each id inside its base directory.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Hosting;
using System.Xml.Serialization;
using MediatR;
using WelroMex.New_Business.Commands.Artifacts;
using WelroMex.New_Business.Commands.Form;
using WelroMex.New_Business.Contexts.Pages;
using WelroMex.Interfaces.Services;
using WelroMex.New_Business.Types.Form.Template;
using WelroMex.Models.Settings.AppPages;
using WelroMex.MVC.Forms.Fields.Translators;
using WelroMex.New_Business.Services;
using WelroMex.WebAPI.Commands.Account.Templates;

namespace WelroMex.New_Business.Commands.Account.Templates
{
    // ReSharper disable once ClassNeverInstantiated.Global
    internal class SaveTemplateCommand:IRequest
    {
        public string SessionId { get; }

        public string TemplateId { get; }

        public MvcFormFieldCollectionProxy Metadata { get; }

        public string PageId { get; }

        public SaveTemplateCommand(string sessionId, string templateId, MvcFormFieldCollectionProxy metadata, string pageId)
        {
            SessionId = sessionId;
            TemplateId = templateId;
            Metadata = metadata;
            PageId = pageId;
        }
    }

    // ReSharper disable once ClassNeverInstantiated.Global
    internal class SaveTemplateCommandHandler:AsyncRequestHandler<SaveTemplateCommand>
    {
        private readonly IPrincipal _user;
        private readonly IMediator _mediator;
        private readonly IPageService _pageService;
        private readonly IAppPageContext _pageContext;

        public SaveTemplateCommandHandler(IPrincipal user, IMediator mediator, IPageService pageService, IAppPageContext pageContext)
        {
            _user = user;
            _mediator = mediator;
            _pageService = pageService;
            _pageContext = pageContext;
        }

        /// <summary>
        /// Order matters here. The template is written before the session files are copied, so a
        /// missing session directory leaves the new metadata saved but the session directory still
        /// in place. Deleting comes last, so nothing is removed before the copy finishes.
        /// </summary>
        protected override async Task Handle(SaveTemplateCommand message, CancellationToken cancellationToken)
        {
            var template = GetTemplate(message.TemplateId);

            // Both checks compare the stored template against the caller. A template saved for
            // another user, or requested under a different page id, is rejected with
            // SecurityException before anything is written.
            if (template.User != _user.Identity.Name) throw new System.Security.SecurityException();
            if (template.PageId != message.PageId) throw new System.Security.SecurityException();

            // The context is pointed at the template's own page before the metadata query runs.
            // The cast then reads that page back as the form page whose Fields and
            // SessionDirectory are used below.
            _pageContext.Page = GetPage(template.PageId);

            var page = (IDFAPage)_pageContext.Page;

            var metadataQuery = new GenerateMetadataQuery(message.Metadata, page.Fields);
            var metadata = await _mediator.Send(metadataQuery, cancellationToken);
            template.Metadata = new MetadataXmlSerializerProxy(metadata.Metadata);

            await SaveTemplate(template, cancellationToken);

            await CopySessionFiles(page, template, message.SessionId);

            DeleteSessionDirectory(page, message.SessionId);
        }

        private void DeleteSessionDirectory(IDFAPage page, string sessionId)
        {
            var sessionDirectory = new DirectoryInfo(GetSessionDirectory(page, sessionId));
            // The recursive delete removes the session's files and subdirectories together.
            sessionDirectory.Delete(true);
        }

        private async Task CopySessionFiles(IDFAPage page, FormTemplate template, string sessionId)
        {
            var sessionDirectory = new DirectoryInfo(GetSessionDirectory(page, sessionId));
            if(!sessionDirectory.Exists) throw new DirectoryNotFoundException();

            var templateDirectory = GetTemplateDirectory(template.Id);

            Directory.CreateDirectory(templateDirectory);

            // Only a file named exactly session.xml is copied; other session files stay behind and
            // are removed with the session directory.
            foreach (var file in sessionDirectory.EnumerateFiles().Where(f => new [] {"session.xml"}.Contains(f.Name)))
            {
                // FileMode.Create overwrites any earlier copy in the template directory.
                var destFile = new FileInfo(Path.Combine(templateDirectory, file.Name));
                using (var readStream = file.OpenRead())
                using (var writeStream = destFile.Open(FileMode.Create))
                {
                    await readStream.CopyToAsync(writeStream);
                }

            }
        }

        private Task SaveTemplate(FormTemplate template, CancellationToken cancellationToken)
        {
            // FileMode.Truncate needs the file to exist. Handle only reaches this point after
            // GetTemplate has found the file, and truncating drops the old content before the new
            // XML is written.
            using (var writeStream = new FileStream(GetTemplatePath(template.Id), FileMode.Truncate, FileAccess.ReadWrite, FileShare.None))
            {
                var serializer = new XmlSerializer(typeof (FormTemplate));
                serializer.Serialize(writeStream, template);
            }
            
            // Serialization runs synchronously, so an already completed task is returned.
            return Unit.Task;
        }

        private static string GetTemplatePath(string template)
        {
            // Builds <templates>/<id>/template.xml; for id abc that is
            // ~/App_Data/DFA/Templates/abc/template.xml, mapped to a physical path.
            return Path.ChangeExtension(Path.Combine(GetTemplateDirectory(template), "template"), "xml");
        }

        private static string GetTemplateDirectory(string template)
        {
            return GetChildPath(HostingEnvironment.MapPath("~/App_Data/DFA/Templates"), template);
        }

        private static string GetSessionDirectory(IDFAPage page, string sessionId)
        {
            return GetChildPath(HostingEnvironment.MapPath(page.SessionDirectory), sessionId);
        }

        private static string GetChildPath(string baseDirectory, string name)
        {
            // Example: base C:\Data\Templates gives root C:\Data\Templates\, and name abc gives
            // C:\Data\Templates\abc. Name ..\x resolves to C:\Data\x, which lacks the root prefix,
            // and an empty name resolves to the root itself, which fails the length test, so both
            // throw SecurityException. The trailing separator stops a sibling such as
            // C:\Data\TemplatesOld from passing the prefix test.
            var root = Path.GetFullPath(baseDirectory).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            var path = Path.GetFullPath(Path.Combine(root, name));
            if (!path.StartsWith(root, StringComparison.OrdinalIgnoreCase) || path.Length <= root.Length) throw new System.Security.SecurityException();
            return path;
        }

        private IDFAPage GetPage(string pageId)
        {
            return _pageService.GetPages().GetPage<IDFAPage>(pageId) ?? throw new AppPageNotFoundException(pageId);
        }

        private FormTemplate GetTemplate(string templateId)
        {
            var file = new FileInfo(GetTemplatePath(templateId));
            // A missing template file ends the command before any ownership check or write.
            if(!file.Exists) throw new FileNotFoundException();

            using (var readStream = file.OpenRead())
            {
                var serializer = new XmlSerializer(typeof(FormTemplate));
                return (FormTemplate) serializer.Deserialize(readStream);
            }
        }
    }
}
