/*
 * Saves a form template as an XML file under the application's App_Data template folder through a
 * MediatR request and its handler. The handler gives the template a new id when it has none, turns
 * it into an XmlDocument with XmlSerializer, then writes that to template.xml in a folder named
 * after the id. The same template instance, now with its id set, is returned to the caller.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Hosting;
using System.Xml;
using System.Xml.Serialization;
using WelroMex.New_Business.Metadata.Values;
using WelroMex.New_Business.Types.Form.Template;
using FluentValidation;
using MediatR;
using Newtonsoft.Json.Linq;
using Serilog;

namespace WelroMex.New_Business.Commands.Form.Templates {
    class SaveFormTemplateCommand : IRequest<FormTemplate> {
        public FormTemplate Template { get; }

        public SaveFormTemplateCommand(FormTemplate template) {
            Template = template;
        }
    }

    class SaveFormTemplateCommandHandler : IRequestHandler<SaveFormTemplateCommand, FormTemplate> {
        public Task<FormTemplate> Handle(SaveFormTemplateCommand message, CancellationToken cancellationToken) {

            if (message.Template.Id == null) {
                // The "N" format gives 32 hex digits with no hyphens or braces, which keeps the id
                // usable as a folder name.
                message.Template.Id = Guid.NewGuid().ToString("N");
            }

            var templateXml = CreateTemplateXml(message.Template);

            var outputDir = HostingEnvironment.MapPath(Path.Combine(@"~/App_Data/DFA/Templates", message.Template.Id));

            // CreateDirectory does nothing when the folder already exists, so saving the same
            // template again reuses its folder.
            Directory.CreateDirectory(outputDir);

            // FileMode.Create truncates any existing template.xml, so a later save replaces the
            // earlier one.
            using (var fileStream = new FileStream(Path.ChangeExtension(Path.Combine(outputDir, "template"), "xml"), FileMode.Create)) {
                templateXml.Save(fileStream);
            }
            return Task.FromResult(message.Template);
        }

        private XmlDocument CreateTemplateXml(FormTemplate template) {
            var serializer = new XmlSerializer(typeof(FormTemplate));
            XmlDocument document = null;
            using (var stream = new MemoryStream()) {
                serializer.Serialize(stream, template);

                // Rewind so the reader starts at the serialized XML instead of at the end of the
                // stream.
                stream.Position = 0;

                // Whitespace-only nodes from the serializer's output are dropped while loading the
                // document.
                var settings = new XmlReaderSettings { IgnoreWhitespace = true };

                using (var reader = XmlReader.Create(stream, settings)) {
                    document = new XmlDocument();
                    document.Load(reader);
                }
            }


            return document;
        }
    }
}
