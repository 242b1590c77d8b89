/*
 * Builds what a DFA form page needs to start or resume. It resolves the page, gets a session
 * folder on disk, and returns the page's fields, grouped into sections when the page has them and
 * filled from any saved metadata. Handle picks one of three session sources: a new session seeded
 * from a template folder, a new empty session, or an existing session found by token. Each source
 * writes or rewrites session.xml in a folder named by a Guid under the page's session directory.
 * Handle must store the page on the context, and the session and mapped fields in instance fields,
 * before building fields, because the later private methods read them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Principal;
using Microsoft.AspNet.Identity;
using WelroMex.Controllers;
using WelroMex.Models.Shared;
using WelroMex.New_Business.Metadata.Xml;

namespace WelroMex.New_Business.Commands.Pages.DFA
{
    public class GenerateCommandHandler : MediatR.IRequestHandler<GenerateCommand, GenerateResponse>
    {
        private readonly WelroMex.Interfaces.Services.IPageService _pageService;
        private readonly Serilog.ILogger _logger;
        private readonly WelroMex.New_Business.Contexts.Pages.IAppPageContext _context;
        private readonly WelroMex.New_Business.Helpers.SectionExtractor _sectionExtractor;
        private readonly WelroMex.Types.Helpers.VueHelper _vueHelper;
        private readonly System.Security.Principal.IPrincipal _user;
        private IFieldRepopulator _fieldRepopulator;

        /// <summary>
        /// Set by Handle; GetNameForFile reads its Files to recover stored file names, and GetField
        /// reads its Metadata to repopulate values.
        /// </summary>
        private DFASession _session;
        /// <summary>
        /// The page's fields after MapToFindFields, set by Handle before HasSections, GetFields and
        /// GetField use them.
        /// </summary>
        private System.Collections.Generic.IEnumerable<WelroMex.Models.Settings.Fields.Field> _fields;
        /// <summary>
        /// Names kept out of a session's Files list, so the session's own bookkeeping file is never
        /// offered as an uploaded file.
        /// </summary>
        private string[] _excludedFiles = new[] { "session.xml" };

        public GenerateCommandHandler(
            WelroMex.Interfaces.Services.IPageService pageService,
            Serilog.ILogger logger,
            WelroMex.New_Business.Contexts.Pages.IAppPageContext context,
            WelroMex.New_Business.Helpers.SectionExtractor sectionExtractor,
            WelroMex.Types.Helpers.VueHelper vueHelper,
            IPrincipal user,
            IFieldRepopulator fieldRepopulator)
        {
            _pageService = pageService;
            _logger = logger;
            _context = context;
            _sectionExtractor = sectionExtractor;
            _vueHelper = vueHelper;
            _user = user;
            _fieldRepopulator = fieldRepopulator;
        }

        public async System.Threading.Tasks.Task<GenerateResponse> Handle(GenerateCommand message, System.Threading.CancellationToken cancellationToken)
        {
            // Must come first: GetTempLocation, which every session source calls, reads the
            // session directory from _context.Page.
            _context.Page = GetPage(message);

            // TemplateId wins over ExistingToken when both are set; only with neither set is a
            // fresh, metadata-free session created.
            if (message.TemplateId != null) { _session = await GetTemplate(message.TemplateId); }
            else if (message.ExistingToken == null) { _session = await CreateSession(); }
            else { _session = await GetSession(message.ExistingToken); }

            var response = new GenerateResponse();

            _fields = ((WelroMex.Models.Settings.AppPages.IDFAPage)_context.Page).Fields.MapToFindFields();

            // With sections, the fields are built per section and each section carries its own
            // VueFields; otherwise one flat list is built and the Vue models are added here.
            if (_sectionExtractor.HasSections(_fields))
            {

                response.Sections = GetSections(_session.Metadata);
            }
            else
            {

                response.Fields = GetFields(_session.Metadata);

                // response.Fields is a deferred Select, so GetField runs during this call and
                // again for every later enumeration, each time building new models.
                response.VueFields = GetVueFields(response.Fields, _fields);
            }

            // Expires is always DateTime.MaxValue, whatever the session's age or LastAccessed.
            response.Session = new SessionModel { Id = _session.Id, Created = _session.Created, Expires = System.DateTime.MaxValue };

            return response;
        }

        /// <summary>
        /// Creates a new Guid-named session folder, copies every template file except template.xml
        /// into it, and records the template's metadata as SavedMetadata in session.xml, so a later
        /// GetSession on this token returns the same prefilled values.
        /// </summary>
        private async System.Threading.Tasks.Task<DFASession> GetTemplate(string templateId)
        {
            var root = GetTempLocation();
            var token = System.Guid.NewGuid().ToString();
            var @new = new System.IO.DirectoryInfo(System.IO.Path.Combine(root.FullName, token));
            if (@new.Exists)
            {
                throw new System.NotImplementedException();
            }
            @new.Create();

            var templatesRoot = new System.IO.DirectoryInfo(System.Web.Hosting.HostingEnvironment.MapPath("~/App_Data/DFA/Templates"));
            var templateDirectory = new System.IO.DirectoryInfo(System.IO.Path.Combine(templatesRoot.FullName, templateId));

            // Rejects a templateId that resolves outside the templates root, for example
            // "..\\Other", by treating it as not found.
            if (!IsWithinDirectory(templatesRoot, templateDirectory))
            {
                throw new System.IO.FileNotFoundException();
            }

            var templateFile = new System.IO.FileInfo(System.IO.Path.Combine(templateDirectory.FullName, "template.xml"));

            if (!templateFile.Exists)
            {
                throw new System.IO.FileNotFoundException();
            }

            WelroMex.New_Business.Types.Form.Template.FormTemplate template;
            using (var templateFileStream = templateFile.OpenRead())
            {
                template = (WelroMex.New_Business.Types.Form.Template.FormTemplate)new System.Xml.Serialization.XmlSerializer(typeof(WelroMex.New_Business.Types.Form.Template.FormTemplate)).Deserialize(templateFileStream);
            }

            var time = System.DateTime.UtcNow;


            var sessionData = new System.IO.FileInfo(System.IO.Path.Combine(@new.FullName, "session.xml"));

            var info = new SessionInfoModel
            {
                Created = time,
                Username = _user.Identity.Name,
                LastAccessed = time,
                SavedMetadata = template.Metadata
            };

            // Every file in the template folder except template.xml is copied, so resources keep
            // their names in the session folder.
            var templateResources = templateFile.Directory.EnumerateFiles().Where(f => f.Name != "template.xml");

            foreach (var file in templateResources)
            {
                var newfile = new System.IO.FileInfo(System.IO.Path.Combine(@new.FullName, file.Name));

                using (var readStream = file.OpenRead())
                using (var writeStream = newfile.Open(System.IO.FileMode.Create))
                    await readStream.CopyToAsync(writeStream);

            }


            var serializer = new System.Xml.Serialization.XmlSerializer(typeof(SessionInfoModel));
            using (var writeStream = sessionData.Open(System.IO.FileMode.Create))
            {
                serializer.Serialize(writeStream, info);
            }


            // Files is listed after the copy and after session.xml is written, so it holds the
            // copied resources and leaves out session.xml.
            var model = new DFASession
            {
                Id = token,
                Created = info.Created,
                LastAccessed = info.LastAccessed,
                Metadata = template.Metadata,
                Files = @new.GetFiles().Where(f => !_excludedFiles.Contains(f.Name)).ToArray()
            };

            return model;
        }

        private static bool IsWithinDirectory(System.IO.DirectoryInfo baseDirectory, System.IO.DirectoryInfo candidate)
        {
            var basePath = baseDirectory.FullName.TrimEnd(System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar);
            var candidatePath = candidate.FullName.TrimEnd(System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar);
            // Compares full paths, ignoring case, with trailing separators trimmed. The added
            // separator stops a sibling folder from passing: with base C:\T, C:\T\a passes but
            // C:\T2 fails because it does not start with C:\T\.
            return string.Equals(candidatePath, basePath, System.StringComparison.OrdinalIgnoreCase)
                || candidatePath.StartsWith(basePath + System.IO.Path.DirectorySeparatorChar, System.StringComparison.OrdinalIgnoreCase);
        }

        private System.Threading.Tasks.Task<DFASession> CreateSession()
        {
            var root = GetTempLocation();
            var token = System.Guid.NewGuid().ToString();
            var @new = new System.IO.DirectoryInfo(System.IO.Path.Combine(root.FullName, token));
            if (@new.Exists)
            {
                throw new System.NotImplementedException();
            }
            @new.Create();

            var time = System.DateTime.UtcNow;


            var sessionData = new System.IO.FileInfo(System.IO.Path.Combine(@new.FullName, "session.xml"));

            var info = new SessionInfoModel
            {
                Created = time,
                Username = _user.Identity.Name,
                LastAccessed = time
            };

            var serializer = new System.Xml.Serialization.XmlSerializer(typeof(SessionInfoModel));
            using (var writeStream = sessionData.Open(System.IO.FileMode.Create))
            {
                serializer.Serialize(writeStream, info);
            }


            // Metadata is null, so GetField finds no saved item and leaves every field at its
            // configured default.
            var model = new DFASession
            {
                Id = token,
                Created = info.Created,
                LastAccessed = info.LastAccessed,
                Metadata = null
            };

            return System.Threading.Tasks.Task.FromResult(model);
        }

        /// <summary>
        /// Finds a session folder by a full Guid token or a short saved-form reference, bumps
        /// LastAccessed in session.xml, and returns the folder's saved metadata and files.
        /// </summary>
        private System.Threading.Tasks.Task<DFASession> GetSession(string token)
        {
            if (token == null) throw new System.ArgumentNullException(nameof(token));
            string tokenString;
            // A Guid token becomes 32 lowercase hex digits in "N" form. A base64 reference decodes
            // to 6 bytes, so the bytes 1A 2B 3C 4D 5E 6F become "1a2b3c4d5e6f", a 12-character
            // prefix.
            if (!System.Guid.TryParse(token, out var tokenGuid))
            {
                var tokenBytes = System.Convert.FromBase64String(token);
                // A saved form's reference is the session's first 6 bytes (SaveFormCommand); a shorter one matches others.
                if (tokenBytes.Length != 6) throw new System.ArgumentException("Not a session reference", nameof(token));
                tokenString = System.BitConverter.ToString(tokenBytes).Replace("-", string.Empty).ToLowerInvariant();
            }
            else
            {
                tokenString = tokenGuid.ToString("N");
            }

            var location = GetTempLocation();
            // Folder names have their hyphens removed before the prefix test, so a hyphenated Guid
            // folder matches either form. SingleOrDefault throws if two folders share the prefix.
            var folder = location.GetDirectories().SingleOrDefault(d => d.Name.Replace("-", string.Empty).ToLowerInvariant().StartsWith(tokenString)) ?? throw new System.NotImplementedException();
            var file = folder.GetFiles("session.xml").SingleOrDefault() ?? throw new System.NotImplementedException();

            var serializer = new System.Xml.Serialization.XmlSerializer(typeof(SessionInfoModel));
            SessionInfoModel info;
            using (var fileStream = file.OpenRead())
            {
                info = (SessionInfoModel)serializer.Deserialize(fileStream);
            }


            // session.xml is rewritten in full with the new LastAccessed; FileMode.Create
            // truncates the old contents first.
            info.LastAccessed = System.DateTime.UtcNow;
            using (var writeStream = file.Open(System.IO.FileMode.Create))
            {
                serializer.Serialize(writeStream, info);
            }

            var model = new DFASession
            {
                Id = folder.Name,
                Created = info.Created,
                LastAccessed = info.LastAccessed,
                Metadata = info.SavedMetadata,
                Files = folder.GetFiles().Where(f => !_excludedFiles.Contains(f.Name)).ToArray()
            };

            return System.Threading.Tasks.Task.FromResult(model);
        }

        private System.Collections.Generic.IEnumerable<WelroMex.Models.Shared.ItemMetaDataField> GetFields(PriraTor.WebApps.Core.Metadata.IMetadataCollection existingMetadata)
        {
            return _fields.Select(field => GetField(field, existingMetadata));
        }

        private System.Collections.Generic.IEnumerable<WelroMex.Models.DFA.SectionModel> GetSections(PriraTor.WebApps.Core.Metadata.IMetadataCollection existingMetadata)
        {
            // Sections are extracted from the page's raw Fields, not from the MapToFindFields
            // result held in _fields.
            return _sectionExtractor.Extract(((WelroMex.Models.Settings.AppPages.IDFAPage)_context.Page).Fields).Select(s => GetSectionModel(s, existingMetadata));
        }

        private WelroMex.Models.Shared.ItemMetaDataField GetField(WelroMex.Models.Settings.Fields.Field field, PriraTor.WebApps.Core.Metadata.IMetadataCollection existingMetadata)
        {
            var model = field.ToItemMetaDataField();

            PriraTor.WebApps.Core.Metadata.IMetaDataItem metaDataItem;
            try
            {
                // Saved values are matched to the field by Id equal to FieldName. SingleOrDefault
                // throws when the id appears more than once, and the catch then takes the first
                // match instead.
                metaDataItem = existingMetadata?.Values.SingleOrDefault(f => f.Id == field.FieldName);
            }
            catch
            {
                metaDataItem = existingMetadata?.Values.FirstOrDefault(f => f.Id == field.FieldName);
            }

            // Repopulation runs only when a saved item exists; otherwise the model keeps what
            // ToItemMetaDataField produced.
            if (metaDataItem != null) _fieldRepopulator.Populate(field, model, metaDataItem);

            // Stored upload names carry a prefix, so each file's display name is recovered from
            // the session folder by its id.
            if (field is WelroMex.Models.Settings.Fields.UploadField && model.Files != null)
            {
                foreach (var file in model.Files)
                {
                    file.Name = GetNameForFile(file.Id);
                }
            }

            if (field is WelroMex.Models.Settings.Fields.UserInfoField)
            {
                // The name comes from the thread's current principal, not from the injected _user.
                model.FieldValue = System.Threading.Thread.CurrentPrincipal.Identity.GetUserName();
            }

            return model;
        }

        private string GetNameForFile(string id)
        {
            // Takes the first session file whose name starts with the id and keeps everything
            // after its first 37 characters. A stored name of a 36-character id, one separator
            // character and report.pdf gives report.pdf. The result is null when nothing matches.
            return _session?.Files?.FirstOrDefault(f => f.Name.StartsWith(id))?.Name.Substring(37);
        }

        private WelroMex.Models.Settings.AppPages.IDFAPage GetPage(GenerateCommand message)
        {
            if (!_pageService.TryGetPage(message.PageId, out var appPage))
            {
                throw new WelroMex.New_Business.Services.AppPageNotFoundException(message.PageId);
            }

            // A page that exists but is not a DFA page raises AppPageIncompatibleException instead
            // of AppPageNotFoundException.
            return appPage as WelroMex.Models.Settings.AppPages.IDFAPage ?? throw new WelroMex.New_Business.Services.AppPageIncompatibleException();
        }

        /// <summary>
        /// Reads saved.xml from the folder named exactly by the token and returns it as a metadata
        /// collection; an unknown token or a missing file throws.
        /// </summary>
        private System.Threading.Tasks.Task<PriraTor.WebApps.Core.Metadata.IMetadataCollection> GetExistingMetadata(string existingToken)
        {
            var existingDirectory = GetTempLocation().GetDirectories(existingToken).SingleOrDefault() ?? throw new System.ArgumentException("Unknown existing token", nameof(existingToken));
            var existingFile = existingDirectory.GetFiles("saved.xml").SingleOrDefault();

            if (existingFile == null)
            {
                throw new System.IO.FileNotFoundException("Could not find saved metadata for file.");
            }

            var savedMetadata = new WelroMex.New_Business.Commands.Artifacts.MetadataXmlSerializerProxy();
            using (var existingStream = existingFile.OpenRead())
                savedMetadata.DeserializeFrom(existingStream, null);

            return System.Threading.Tasks.Task.FromResult((PriraTor.WebApps.Core.Metadata.IMetadataCollection)savedMetadata);
        }

        private System.IO.DirectoryInfo GetTempLocation()
        {
            var dfaPage = (WelroMex.Models.Settings.AppPages.IDFAPage)_context.Page;
            // SessionDirectory is an application-relative path mapped to disk; a null mapping
            // throws InvalidOperationException.
            var path = System.Web.Hosting.HostingEnvironment.MapPath(dfaPage.SessionDirectory) ?? throw new System.InvalidOperationException();
            var root = new System.IO.DirectoryInfo(System.IO.Path.Combine(path));

            _logger.Verbose("Calculated root session loaction: {FullName}. Checking if exists", root.FullName);

            // The root is created on first use, so each session source can create its subfolder
            // without checking first.
            if (!root.Exists)
            {
                _logger.Verbose("Directory does not exist. Creating");
                root.Create();
                _logger.Verbose("Created successfully");
            }

            return root;
        }

        private WelroMex.Models.DFA.SectionModel GetSectionModel(WelroMex.Models.Settings.AppPages.DFAPage.Section section, PriraTor.WebApps.Core.Metadata.IMetadataCollection existingMetadata)
        {
            var sectionModel = new WelroMex.Models.DFA.SectionModel
            {
                Fields = section.Fields.Select(s => GetField(s, existingMetadata)).ToArray(),
                Id = section.Id,
                Name = section.Name,
                Optional = section.Optional,
                Helptext = section.Helptext
            };
            // Each section's Vue models are built from its own raw fields together with the models
            // just built for them.
            sectionModel.VueFields = GetVueFields(sectionModel.Fields, section.Fields);
            return sectionModel;
        }

        /// <summary>
        /// Both sequences are materialized before the call, so a deferred field sequence runs
        /// GetField here.
        /// </summary>
        private WelroMex.Types.Helpers.VueFieldModel[] GetVueFields(IEnumerable<ItemMetaDataField> metadataFields, IEnumerable<WelroMex.Models.Settings.Fields.Field> fields)
        {
            return _vueHelper.AddFieldsToDictionary(fields.ToList(), metadataFields.ToList()).ToArray();
        }
    }
}
