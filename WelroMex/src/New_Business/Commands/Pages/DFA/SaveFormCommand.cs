/*
 * Saves a DFA form's answers into an existing session on disk and returns a short reference for
 * it. The handler first asks the mediator to turn the field results into a metadata collection. It
 * then checks that the session id is a GUID, finds the session folder under the page's mapped
 * session directory and reads session.xml. It stamps the record with the current user, the UTC
 * time and the new metadata, then rewrites the file. The reference is derived from the session
 * GUID alone.
 */
using WelroMex.New_Business.Commands.Artifacts;
using WelroMex.New_Business.Commands.Form;
using WelroMex.New_Business.Commands.Pages.Shared.Process;
using WelroMex.New_Business.Forms.Fields;
using WelroMex.Models.Settings.AppPages;
using WelroMex.Models.Shared;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Hosting;
using System.Xml.Serialization;
using WelroMex.New_Business.Metadata.Values;
using PriraTor.WebApps.Core.Metadata;
using FluentValidation;
using MediatR;
using Serilog;

namespace WelroMex.New_Business.Commands.Pages.DFA
{
    public class SaveFormCommand : IRequest<SaveFormResponse>
    {
        public SaveFormCommand(IEnumerable<IFieldResult> metadata, SaveAction action, IDFAPage page)
        {
            Metadata = metadata;
            Action = action;
            Page = page;
        }

        public IEnumerable<IFieldResult> Metadata { get; }

        public SaveAction Action { get; }
        public IDFAPage Page { get; }
    }

    public class SaveFormResponse
    {
        public string Reference { get; }

        public SaveFormResponse(string reference)
        {
            Reference = reference;
        }
    }

    /// <summary>
    /// No rules are registered, so every SaveFormCommand passes validation.
    /// </summary>
    public class SaveFormCommandValidator : AbstractValidator<SaveFormCommand>
    {
        public SaveFormCommandValidator(ILogger logger)
        {
            logger.Debug("No validation rules for {GetType}", GetType());
        }
    }

    public class SaveFormCommandHandler : IRequestHandler<SaveFormCommand, SaveFormResponse>
    {
        private readonly ILogger _logger;
        private readonly MetadataXmlSerializerProxy.Factory _metadataFactory;
        private readonly IMediator _mediator;
        private readonly System.Security.Principal.IPrincipal _user;

        private MetadataXmlSerializerProxy.Factory _factory;

        public SaveFormCommandHandler(ILogger logger,
            MetadataXmlSerializerProxy.Factory metadataFactory, IMediator mediator, System.Security.Principal.IPrincipal user, MetadataXmlSerializerProxy.Factory factory)
        {
            _logger = logger;
            _metadataFactory = metadataFactory;
            _mediator = mediator;
            _user = user;
            _factory = factory;
        }

        public async Task<SaveFormResponse> Handle(SaveFormCommand message, CancellationToken ct)
        {
            // Metadata generation runs before any session checks, so errors in the submitted
            // fields surface before the file system is touched.
            var outputMetadata = await ValidateAndGenerateMetadata(message.Metadata, message.Page, ct);

            _logger.Verbose("Handling save command for {SessionId}", message.Action.SessionId);

            // Only a GUID-shaped session id reaches Path.Combine below, so the folder name taken
            // from it holds no path separators.
            if (!Guid.TryParse(message.Action.SessionId, out _))
            {
                throw new ArgumentException();
            }

            var sessionInfo = new DirectoryInfo(Path.Combine(GetTempLocation(message.Page).FullName, message.Action.SessionId));
            // A missing session folder is created here. A missing session.xml in it still fails
            // below, so a save never starts a new session.
            if (!sessionInfo.Exists)
            {
                sessionInfo.Create();
            }

            var sessionXml = new FileInfo(Path.Combine(sessionInfo.FullName, "session.xml"));
            if (!sessionXml.Exists)
            {
                throw new FileNotFoundException("Session file not found", sessionXml.FullName);
            }

            SessionInfoModel session;
            var modified = DateTime.UtcNow;
            var serializer = new XmlSerializer(typeof(SessionInfoModel));
            using (var stream = sessionXml.OpenRead())
            {
                session = (SessionInfoModel)serializer.Deserialize(stream);
            }
            session.LastAccessed = modified;
            // The saving user replaces whatever username the session held before.
            session.Username = _user.Identity.Name;
            session.SavedMetadata = _factory(outputMetadata);

            // FileMode.Create truncates the existing file, so the rewritten record fully replaces
            // the old one.
            using (var stream = sessionXml.Open(FileMode.Create))
            {
                var ser = new XmlSerializer(typeof(SessionInfoModel));
                ser.Serialize(stream, session);
            }

            return new SaveFormResponse(GetOutputSession(message.Action.SessionId));
        }

        /// <summary>
        /// Builds the reference from the first six bytes of the GUID's 32-digit hex form, and six
        /// bytes encode to eight Base64 characters with no padding. For a GUID starting
        /// 0123456789ab, the bytes 01 23 45 67 89 AB give "ASNFZ4mr".
        /// </summary>
        private string GetOutputSession(string sessionId)
        {
            if (!Guid.TryParse(sessionId, out var id))
            {
                throw new ArgumentException();
            }

            var output = GetBytes(id.ToString("N")).Take(6).ToArray();

            return Convert.ToBase64String(output);
        }

        /// <summary>
        /// Reads hex digits in pairs from even offsets, so "ab12" gives the bytes 0xAB and 0x12.
        /// </summary>
        private byte[] GetBytes(string hex)
        {
            return Enumerable.Range(0, hex.Length)
                .Where(x => x % 2 == 0)
                .Select(x => Convert.ToByte(hex.Substring(x, 2), 16))
                .ToArray();
        }

        /// <summary>
        /// Maps the page's virtual session directory to a physical path and creates the folder when
        /// it is absent. A null mapping throws InvalidOperationException.
        /// </summary>
        private DirectoryInfo GetTempLocation(IDFAPage page)
        {
            var sessionPath = new DirectoryInfo(Path.Combine(
               HostingEnvironment.MapPath(page.SessionDirectory) ?? throw new InvalidOperationException()
            ));

            _logger.Verbose("Calculated root session loaction: {FullName}. Checking if exists", sessionPath.FullName);
            if (!sessionPath.Exists)
            {
                _logger.Verbose("Directory does not exist. Creating");
                sessionPath.Create();
                _logger.Verbose("Created successfully");
            }
            return sessionPath;
        }

        private async Task<IMetadataCollection> ValidateAndGenerateMetadata(IEnumerable<IFieldResult> results, IDFAPage page, CancellationToken ct)
        {
            // The GenerateMetadataQuery is sent with the page's field definitions alongside the
            // submitted results, and only the Metadata of its response is kept.
            var response = await _mediator.Send(new GenerateMetadataQuery(results, page.Fields), ct);
            return response.Metadata;
        }
    }
}
