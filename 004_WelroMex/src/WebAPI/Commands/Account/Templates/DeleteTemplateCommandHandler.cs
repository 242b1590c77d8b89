using System;
using System.IO;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Hosting;
using System.Xml.Serialization;
using WelroMex.New_Business.Types.Form.Template;
using MediatR;

namespace WelroMex.WebAPI.Commands.Account.Templates {
  public class DeleteTemplateCommandHandler : AsyncRequestHandler<DeleteTemplateCommand> {
    readonly IPrincipal _user;

    public DeleteTemplateCommandHandler(IPrincipal user) {
      _user = user;
    }

    protected override Task Handle(DeleteTemplateCommand message, CancellationToken cancellationToken) {
      var templateDirectory = Path.GetFullPath(HostingEnvironment.MapPath("~/App_Data/DFA/Templates"))
        .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
      var templatePath = Path.GetFullPath(
        Path.ChangeExtension(
          Path.Combine(templateDirectory, message.TemplateId, "template"),
          "xml"
        )
      );

      if (!templatePath.StartsWith(templateDirectory, StringComparison.OrdinalIgnoreCase))
        throw new TemplateNotFoundException(message.TemplateId);

      var template = new FileInfo(templatePath);

      if (!template.Exists) throw new TemplateNotFoundException(message.TemplateId);

      using (var fileStream = template.OpenRead()) {
        var serializer = new XmlSerializer(typeof(FormTemplate));
        var t = (FormTemplate) serializer.Deserialize(fileStream);
        if (t.User != _user.Identity.Name) throw new System.Security.SecurityException();
      }

      template.Delete();
      return Unit.Task;
    }
  }

  public class TemplateNotFoundException : Exception {
    public string TemplateId { get; }

    public TemplateNotFoundException(string templateId) {
      TemplateId = templateId;
    }
  }
}
