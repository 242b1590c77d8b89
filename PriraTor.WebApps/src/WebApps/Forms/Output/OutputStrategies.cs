/*
 * Delivers a submitted form in one of three ways: writing output items into a folder per
 * submission, mailing them as attachments, or creating a new form for an address and notifying
 * that address. Each strategy resolves placeholders in its configured values with a FilterHelper
 * built by OutputFilters from the bundle's metadata. The filesystem and e-mail strategies pass
 * each configured item, in order, to IOutputItemRunner together with a target directory. The
 * e-mail strategy writes into a temporary directory and removes it whether sending succeeds or
 * not. The dispatch strategy creates and stores the new form, then waits until a token for it can
 * be read before notifying.
 */
using System;
using System.IO;
using System.IO.Abstractions;
using System.Linq;
using System.Net.Mail;
using System.Threading.Tasks;
using MediatR;
using Polly;
using PriraTor.WebApps.Administration.Infrastructure.Models.Pages.Forms;
using PriraTor.WebApps.Common.Infrastructure.Filesystem;
using PriraTor.WebApps.Forms.Commands;
using PriraTor.WebApps.Forms.Forms;
using PriraTor.WebApps.Forms.Notifier;
using PriraTor.WebApps.Forms.Output.Items;
using PriraTor.WebApps.Forms.Sessions.Queries;
using PriraTor.WebApps.Metadata.Values;
using PriraTor.WebApps.Util.Encoding;
using PriraTor.WebApps.Util.Filter;
using PriraTor.WebApps.Util.Filter.Runtime;
using Serilog;

namespace PriraTor.WebApps.Forms.Output
{
    /// <summary>
    /// Writes the items of the output into a folder named by the submission under the output folder.
    /// </summary>
    public class FilesystemOutputStrategy : IOutputStrategy<FilesystemOutputConfiguration>
    {
        private readonly IFileSystem _filesystem;
        private readonly IPathResolverHelper _pathResolver;
        private readonly IOutputItemRunner _items;

        public FilesystemOutputStrategy(IFileSystem filesystem, IPathResolverHelper pathResolver, IOutputItemRunner items)
        {
            _filesystem = filesystem;
            _pathResolver = pathResolver;
            _items = items;
        }

        public async Task Run(FilesystemOutputConfiguration configuration, OutputStrategyContext context)
        {
            // The configured directory may hold placeholders. If it resolves to an empty or blank
            // string, the method throws before any folder is created.
            var root = await OutputFilters.For(context).Process(configuration.OutputDirectory);
            if (string.IsNullOrWhiteSpace(root))
                throw new InvalidOperationException("The filesystem output has no output directory");
            // Only a path that starts with "~" goes through the path resolver; any other path is
            // used exactly as it resolved.
            if (root.StartsWith("~"))
                root = _pathResolver.Resolve(root);

            // The folder is named by the submission id in "D" form (36 characters with hyphens). A
            // second run for the same submission therefore writes into the same folder.
            var directory = (DirectoryInfoBase)_filesystem.DirectoryInfo.FromDirectoryName(_filesystem.Path.Combine(root, context.SubmissionId.ToString("D")));
            directory.Create();
            // A null Items list counts as no items. Items run one at a time and each is awaited,
            // so the first item that throws stops the rest.
            foreach (var item in configuration.Items ?? new OutputItem[0])
                await _items.Run(directory, item, context.Bundle, context.CancellationToken);
        }
    }

    /// <summary>
    /// Mails the items of the output, as attachments, to the address of the output; subject and body
    /// may hold placeholders for the form's values.
    /// </summary>
    public class EmailOutputStrategy : IOutputStrategy<EmailOutputConfiguration>
    {
        private readonly IFileSystem _filesystem;
        private readonly IOutputItemRunner _items;
        private readonly IEmailSender _sender;
        /// <summary>
        /// Used only by body, to decode base64 HTML content.
        /// </summary>
        private readonly EncodingHelper _encoding = new EncodingHelper();

        public EmailOutputStrategy(IFileSystem filesystem, IOutputItemRunner items, IEmailSender sender)
        {
            _filesystem = filesystem;
            _items = items;
            _sender = sender;
        }

        public async Task Run(EmailOutputConfiguration configuration, OutputStrategyContext context)
        {
            // One filter serves the address, the subject and the body, so all three see the same
            // form values.
            var filter = OutputFilters.For(context);
            var to = await filter.Process(configuration.ToAddress);
            if (string.IsNullOrWhiteSpace(to))
                throw new InvalidOperationException("The e-mail output has no address to send to");
            // The sender address is checked and used as configured. Unlike the recipient, it does
            // not go through the filter.
            if (string.IsNullOrWhiteSpace(configuration.FromAddress))
                throw new InvalidOperationException("The e-mail output has no address to send from");

            // The new Guid in "N" form (32 hex digits) gives each run its own folder, so
            // concurrent sends do not mix attachments.
            var directory = (DirectoryInfoBase)_filesystem.DirectoryInfo.FromDirectoryName(_filesystem.Path.Combine(_filesystem.Path.GetTempPath(), Guid.NewGuid().ToString("N")));
            try
            {
                directory.Create();
                foreach (var item in configuration.Items ?? new OutputItem[0])
                    await _items.Run(directory, item, context.Bundle, context.CancellationToken);

                using (var message = new MailMessage(configuration.FromAddress, to))
                {
                    // When no subject is configured, the page name is used instead. That fallback
                    // also goes through the filter.
                    message.Subject = await filter.Process(configuration.Subject ?? context.Page.Name);
                    // The body is base64-decoded first and placeholders are resolved afterwards,
                    // so placeholders inside encoded content still resolve.
                    message.Body = await filter.Process(body(configuration.HtmlContent));
                    message.IsBodyHtml = true;
                    // Only files at the top level of the directory become attachments, each named
                    // after its file. Disposing the MailMessage at the end of the using block also
                    // disposes the attachments and their streams, which releases the files before
                    // the finally block deletes them.
                    foreach (var file in directory.GetFiles())
                        message.Attachments.Add(new Attachment(file.OpenRead(), file.Name));

                    await _sender.Send(message, context.CancellationToken);
                }
            }
            finally
            {
                // The Exists check covers a failure in Create. Recursive deletion removes whatever
                // the items wrote, even when sending failed.
                if (directory.Exists)
                    directory.Delete(true);
            }
        }

        /// <summary>
        /// Returns "" for null or empty content. Content that FromBase64 rejects with a
        /// FormatException, such as plain "&lt;p&gt;Hi&lt;/p&gt;", is used as it is.
        /// </summary>
        private string body(string htmlContent)
        {
            if (string.IsNullOrEmpty(htmlContent))
                return "";
            try
            {
                return _encoding.FromBase64(htmlContent);
            }
            catch (FormatException)
            {
                return htmlContent;
            }
        }
    }

    /// <summary>
    /// Sends a new form of the configured forms page to the address of the output and notifies the
    /// address.
    /// </summary>
    public class DispatchOutputStrategy : IOutputStrategy<DispatchOutputConfiguration>
    {
        private readonly IMediator _mediator;
        private readonly IFormStorageRepository _formStorage;
        private readonly IFormsNotifier _notifier;
        private readonly ILogger _logger = Log.ForContext<DispatchOutputStrategy>();

        public DispatchOutputStrategy(IMediator mediator, IFormStorageRepository formStorage, IFormsNotifier notifier)
        {
            _mediator = mediator;
            _formStorage = formStorage;
            _notifier = notifier;
        }

        public async Task Run(DispatchOutputConfiguration configuration, OutputStrategyContext context)
        {
            var to = await OutputFilters.For(context).Process(configuration.ToAddress);
            // A non-blank FormId wins over PageId. Whichever is chosen is passed to
            // CreateFormCommand as the forms page.
            var pageId = string.IsNullOrWhiteSpace(configuration.FormId) ? configuration.PageId : configuration.FormId;
            if (string.IsNullOrWhiteSpace(to) || string.IsNullOrWhiteSpace(pageId))
                throw new InvalidOperationException("The dispatch output needs an address and a forms page");

            // A missing or unparseable campaign id means the form gets no campaign; it does not
            // raise an error.
            var campaignId = Guid.TryParse(configuration.CampaignId, out var campaign) ? campaign : (Guid?)null;
            var formId = await _mediator.Send(new CreateFormCommand(pageId, campaignId) { Email = to }, context.CancellationToken);

            // The stored form starts with an empty metadata collection and is committed before
            // anything waits on the read model.
            var form = await _formStorage.CreateForm(formId, context.CancellationToken);
            form.Metadata = new MetadataCollection();
            await _formStorage.UpdateForm(form, context.CancellationToken);
            await _formStorage.Commit(context.CancellationToken);

            _logger.Debug("Submission {submissionId} dispatched form {formId} of page {pageId}", context.SubmissionId, (Guid)formId, pageId);

            // The notification reads the new form from the read model, which holds it once its token shows.
            await Policy.TimeoutAsync(TimeSpan.FromSeconds(30))
                .WrapAsync(Policy.HandleResult<string>(string.IsNullOrEmpty).WaitAndRetryForeverAsync(i => TimeSpan.FromMilliseconds(Math.Min(100 * i, 1000))))
                .ExecuteAsync(ct => _mediator.Send(new TokenForFormQuery(formId), ct), context.CancellationToken);
            // Reached only after the token query returns a non-empty value. Retries wait 100 ms,
            // 200 ms and so on, capped at 1000 ms from the tenth retry. The 30-second timeout ends
            // the wait with an exception, in which case no notification is sent.
            await _notifier.Dispatch(formId, context.CancellationToken);
        }
    }

    /// <summary>
    /// Every call builds a fresh FilterHelper from the default context plus the bundle's metadata;
    /// each strategy run creates its own.
    /// </summary>
    internal static class OutputFilters
    {
        /// <summary>
        /// Placeholders for the submitted form's values.
        /// </summary>
        public static FilterHelper For(OutputStrategyContext context) =>
            new FilterHelper(new FilterContextBuilderFactory().Default().AddMetadata(context.Bundle.Metadata).Build());
    }
}
