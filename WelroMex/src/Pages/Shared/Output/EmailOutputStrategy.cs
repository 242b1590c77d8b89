/*
 * Emails a form submission: opens the given stream as an archive bundle, builds an SMTP client
 * from the notification settings and sends one message to the configured address. The attachments
 * follow the configured output items: a bundle item attaches the raw stream itself, an artefact
 * item attaches the first .pdf artefact copied into memory, and a metadata item attaches the
 * bundle metadata serialized as XML. The bundle and that raw attachment share one stream, so its
 * position is reset just before sending.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Mail;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Serialization;
using PriraTor.WebApps.Administration.Infrastructure.Models.Pages.Forms;
using PriraTor.WebApps.FileManagement.Bundle.Archive;
using PriraTor.WebApps.Metadata.Serialization.Xml;
using WelroMex.New_Business.Pages.DFA;
using WelroMex.New_Core.Types.Configuration;
using Serilog;
using PriraTor.WebApps.Bundle;
using WelroMex.Interfaces.Services;

namespace WelroMex.Pages.Shared.Output
{
	/// <summary>
	/// Determines what should be mailed, and mails it to the configured address.
	/// </summary>
	internal class EmailOutputStrategy : IDfaOutputStrategy
	{
		private readonly EmailOutputConfiguration _configuration;
		private readonly IConfigurationService _configService;
		private readonly Stream _stream;
		private readonly ILogger _logger;

		public EmailOutputStrategy(EmailOutputConfiguration configuration, IConfigurationService configService, Stream stream, ILogger logger = null)
		{
			_configuration = configuration;
			_configService = configService;
			_stream = stream;
			this._logger = logger ?? Log.Logger;
		}

		public async Task OutputAsync(PriraTor.WebApps.Administration.Infrastructure.Models.Pages.Forms.IDFAPage page, CancellationToken ct)
		{
			using (var bundle = ArchiveBundle.Open(_stream, false))
			{
				NotificationSettings notificationSettings = _configService.GetNotificationSettings();
				// Convert.ToInt32 turns the stored port setting into the int SmtpClient needs.
				using (var smtp = new SmtpClient(notificationSettings.SmtpHostName, System.Convert.ToInt32(notificationSettings.SmtpPort)))
				{
					// Credentials are set only when a username is configured; otherwise default
					// credentials are off and none are supplied.
					if (notificationSettings.SmtpUsername != null)
					{
						smtp.Credentials = new NetworkCredential(notificationSettings.SmtpUsername, notificationSettings.SmtpPassword);
					}
					else
					{
						smtp.UseDefaultCredentials = false;
					}

					smtp.DeliveryMethod = SmtpDeliveryMethod.Network;

					// A page named Feedback gives the subject "[Feedback] New submission".
					var message = new MailMessage(notificationSettings.SmtpFromAdddress, _configuration.ToAddress)
					{
						Subject = "[" + page.Name + "] New submission",
						Body = "Form results attached (as per page configuraiton)"
					};
					
					await LoadAttachments(message, bundle, ct);

					// Rewinds the stream the bundle also reads, so a raw-bundle attachment is sent
					// from its start.
					_stream.Position = 0;
					await smtp.SendMailAsync(message);
				}
			}
		}

		private async Task LoadAttachments(MailMessage message, IBundle bundle, CancellationToken ct)
		{
			OutputItem[] outputs = _configuration.Items;
			// SingleOrDefault throws InvalidOperationException when two items of one type are
			// configured; with none, that attachment is skipped.
			if (outputs.OfType<BundleOutputItem>().SingleOrDefault() != null)
			{
				// The raw input stream is attached as is; its position is reset before
				// sending.
				var attachment = new Attachment(_stream, bundle.Info.Id + ".ewb");
				attachment.ContentDisposition.DispositionType = System.Net.Mime.MediaTypeNames.Application.Octet;
				message.Attachments.Add(attachment);
			}

			if (outputs.OfType<ArtefactOutputItem>().SingleOrDefault() != null)
			{
				// Only the first artefact whose name ends in ".pdf" (case-sensitive) is attached;
				// with none, nothing is added.
				var artefact = bundle.Artefacts.FirstOrDefault(a => a.Info.Name.EndsWith(".pdf"));
				if (artefact != null)
				{
					// The artefact is copied into memory so its own stream can be disposed
					// straight away; on cancellation the buffer is disposed and the exception
					// rethrown.
					var ms = new MemoryStream();
					try
					{
						using (var artefactStream = artefact.Open())
						{
							await artefactStream.CopyToAsync(ms, 4096, ct);
						}
					}
					catch (TaskCanceledException ex)
					{
						this._logger.Debug(ex, "Cancellation of attachment loading requested");
						ms.Dispose();
						throw;
					}

					// Rewinds after the copy so the attachment reads the PDF from its start.
					ms.Position = 0;
					var fileAttachment = new Attachment(ms, artefact.Info.Name);
					fileAttachment.ContentDisposition.DispositionType = System.Net.Mime.MediaTypeNames.Application.Octet;
					message.Attachments.Add(fileAttachment);
				}
			}

			if (outputs.OfType<MetadataOutputItem>().SingleOrDefault() != null)
			{
				var ms = new MemoryStream();
				// The metadata is wrapped in XmlMetadataProxy for XmlSerializer, and the file is
				// named after the bundle id, e.g. id 42 gives 42.xml.
				var serialiser = new XmlSerializer(typeof(XmlMetadataProxy));

				serialiser.Serialize(ms, new XmlMetadataProxy(bundle.Metadata));
				ms.Position = 0;
				var xmlAttachment = new Attachment(ms, bundle.Info.Id + ".xml");
				message.Attachments.Add(xmlAttachment);
			}
		}
	}
}
