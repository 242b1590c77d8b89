/*
 * Sends HTML email to a form's contact when the form is dispatched or rejected; a reminder request
 * only logs. Each send loads the form through the mediator, finds its page, and stops quietly if
 * the form has no contact email. It then picks the most specific HTML template (link, then page,
 * then root), fills it through a filter context with the form URL, page name, address, saved
 * token, logo markup and stored metadata (plus comments for rejections), and takes the subject
 * from the rendered <title>. The logo file is attached as a linked resource whose content id
 * matches the cid in the logo markup, and the sender address comes from cached notification
 * settings.
 */
using System;
using System.IO;
using System.Net.Mail;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using PriraTor.WebApps.Administration;
using PriraTor.WebApps.Administration.Pages;
using PriraTor.WebApps.Administration.Pages.Forms;
using PriraTor.WebApps.Forms;
using PriraTor.WebApps.Forms.Forms;
using PriraTor.WebApps.Forms.Notifier;
using PriraTor.WebApps.Forms.Queries;
using PriraTor.WebApps.Forms.Sessions.Queries;
using PriraTor.WebApps.Metadata;
using PriraTor.WebApps.Metadata.Values;
using PriraTor.WebApps.Util;
using PriraTor.WebApps.Util.Filter;
using PriraTor.WebApps.Util.Filter.Data;
using PriraTor.WebApps.Util.Filter.Runtime;
using MediatR;
using WelroMex.Administration;
using PriraTor.WebApps.Common.Infrastructure.Filesystem;
using System.IO.Abstractions;
using Serilog;

namespace WelroMex.API.Pages.Forms.Notifications
{
    internal class FormsNotifier : IFormsNotifier
    {
        private readonly IEmailSender _emailSender;
        private readonly IMediator _mediator;
        private readonly IFileSystem _filesystem;
        private readonly SettingsManager _settings;
        private readonly IPageLocator<IFormsPage> _pageLocator;
        private readonly IFormStorageRepository _formStorage;
        private readonly IPathResolverHelper _paths;
        /// <summary>
        /// Logger whose events carry this type as their source context.
        /// </summary>
        private readonly ILogger _logger = Log.ForContext<FormsNotifier>();

        /// <summary>
        /// Built-in logo, used only when no file exists at CustomLogoPath; both are virtual paths
        /// resolved through _paths.
        /// </summary>
        public const string LogoPath = "~/Content/logo.png";
        public const string CustomLogoPath = "~/App_Data/Customisation/logo.png";

        public FormsNotifier(IMediator mediator, IEmailSender emailSender, IFileSystem filesystem, SettingsManager settings,
            IPageLocator<IFormsPage> pageLocator, IFormStorageRepository formStorage, IPathResolverHelper paths)
        {
            _paths = paths;
            _mediator = mediator;
            _emailSender = emailSender;
            _filesystem = filesystem;
            _settings = settings;
            _pageLocator = pageLocator;
            _formStorage = formStorage;
        }

        /// <summary>
        /// Runs query, page lookup, contact check, message build and send in that order; the page
        /// is looked up before the contact check, so it is resolved even when nothing is sent.
        /// </summary>
        public async Task Dispatch(Guid formId, CancellationToken cancellationToken)
        {
            _logger.Information("Requested dispatch notification for form {formId}", formId);
            var form = await getForm(formId, cancellationToken);
            var page = getPage(form.Form.PageId);
            
            var contact = form.Form.Contact;
            // A missing contact or a blank email ends the call with a debug log, not an exception.
            if (contact == null || contact.Email.IsNullOrWhitespace())
            {
                _logger.Debug("Form {formId} has no contact information associated. Not sending dispatch notification", formId);
                return;
            }

            var sender = _emailSender;
            var message = await createDispatchMessage(page, formId, contact.Email, cancellationToken);
            await sender.Send(message, cancellationToken);
            _logger.Information("Successfully sent dispatch notification to contact {email}.", contact);
        }

        /// <summary>
        /// Same flow as Dispatch, but renders the rejection template and adds the form's rejection
        /// comments to the template values.
        /// </summary>
        public async Task Rejected(Guid formId, CancellationToken cancellationToken)
        {
            _logger.Debug("Requested rejection notification for form {formId}", formId);
            var form = await getForm(formId, cancellationToken);
            var page = getPage(form.Form.PageId);

            var contact = form.Form.Contact;
            if (contact == null || contact.Email.IsNullOrWhitespace())
            {
                _logger.Debug("Form {formId} has no contact information associated. Not sending dispatch notification", formId);
                return;
            }

            var sender = _emailSender;
            var message = await createRejectionMessage(page, formId, contact.Email, cancellationToken);
            await sender.Send(message, cancellationToken);
            _logger.Information("Successfully sent rejection notification to contact {email}.", contact);
        }

        /// <summary>
        /// Only logs; returns a completed task so callers can await it like the other
        /// notifications.
        /// </summary>
        public Task Remind(Guid formId, CancellationToken cancellationToken)
        {
            _logger.Debug("Requested reminder notification for form {formId}", formId);
            return Task.CompletedTask;
        }

        /// <summary>
        /// The result's Form supplies the PageId and Contact used by Dispatch and Rejected.
        /// </summary>
        private async Task<FormQueryResult> getForm(Guid formId, CancellationToken cancellationToken)
        {
            return await _mediator.Send(new FormQuery(formId), cancellationToken);
        }

        /// <summary>
        /// Looks up the saved token for the form, then builds a message from the configured sender
        /// to the contact; getFromAddress throws before any template work if no sender is set.
        /// </summary>
        private async Task<MailMessage> createDispatchMessage(IFormsPage page, Guid formId, string toAddress, CancellationToken cancellationToken)
        {
            _logger.Debug("Building form notification message body for {savedId} in {page}", formId, page);

            var savedToken = await _mediator.Send(new TokenForFormQuery(formId), cancellationToken);
            var message = new MailMessage(getFromAddress(), toAddress);

            var body = await getDispatchBody(page, savedToken, toAddress, formId, cancellationToken);

            // The HTML goes in an alternate view rather than Body so the logo can be embedded as a
            // linked resource of that view.
            var alternateView = AlternateView.CreateAlternateViewFromString(body, Encoding.Default, "text/html");
            addLogo(alternateView);
            // The subject comes from the already rendered body, so placeholders inside <title> are
            // substituted first.
            message.Subject = extractSubject(body);
            message.AlternateViews.Add(alternateView);
            return message;
        }

        private async Task<MailMessage> createRejectionMessage(IFormsPage page, Guid formId, string toAddress, CancellationToken cancellationToken)
        {
            _logger.Debug("Building form notification message body for {savedId} in {page}", formId, page);

            var savedToken = await _mediator.Send(new TokenForFormQuery(formId), cancellationToken);
            var message = new MailMessage(getFromAddress(), toAddress);

            var body = await getRejectionBody(page, savedToken, toAddress, formId, cancellationToken);

            var alternateView = AlternateView.CreateAlternateViewFromString(body, Encoding.Default, "text/html");
            addLogo(alternateView);
            message.Subject = extractSubject(body);
            message.AlternateViews.Add(alternateView);
            return message;
        }

        /// <summary>
        /// Receives the form's PageId despite the parameter name, and returns whatever the page
        /// locator gives for it.
        /// </summary>
        private IFormsPage getPage(string formId)
        {
            return _pageLocator.GetPage(formId);
        }

        /// <summary>
        /// ContentId "LogoImage" must match the cid:LogoImage source in buildSiteLogo, or the image
        /// will not show inline.
        /// </summary>
        private void addLogo(AlternateView htmlView)
        {
            var logo = new LinkedResource(getLogo())
            {
                ContentId = "LogoImage",
                ContentType = { MediaType = "image/png" }
            };
            htmlView.LinkedResources.Add(logo);
        }

        /// <summary>
        /// A custom logo file, when present, takes precedence over the built-in one.
        /// </summary>
        private string getLogo()
        {
            return !_filesystem.File.Exists(_paths.Resolve(CustomLogoPath))
                ? _paths.Resolve(LogoPath)
                : _paths.Resolve(CustomLogoPath);
        }

        /// <summary>
        /// Takes the first &lt;title&gt; non-greedily; "." does not match newlines, so a title
        /// split over lines is not found, and then Groups[1] of the failed match has an empty
        /// Value, giving an empty subject. Example: "&lt;title&gt;Form sent&lt;/title&gt;" gives
        /// "Form sent".
        /// </summary>
        private string extractSubject(string body)
        {
            var match = Regex.Match(body, @"<title>(.*?)</title>");
            if (match.Groups.Count == 0)
            {
                return "";
            }

            return match.Groups[1].Value;
        }

        /// <summary>
        /// Builds the filter before opening the template, reads the whole template as text, and
        /// substitutes values through the filter; both streams are disposed when done.
        /// </summary>
        private async Task<string> getDispatchBody(IFormsPage page, string savedToken, string toAddress, Guid savedId, CancellationToken cancellationToken)
        {
            var filter = await buildDispatchFilter(page, savedToken, toAddress, cancellationToken, savedId);
            using (var fs = openDispatchTemplate(page))
            using (var bodyReader = new StreamReader(fs))
            {
                var body = await bodyReader.ReadToEndAsync();
                return await filter.Process(body);
            }
        }

        /// <summary>
        /// Same as getDispatchBody but with the rejection filter and rejection template.
        /// </summary>
        private async Task<string> getRejectionBody(IFormsPage page, string savedToken, string toAddress, Guid savedId, CancellationToken cancellationToken)
        {
            var filter = await buildRejectionFilter(page, savedToken, toAddress, cancellationToken, savedId);
            using (var fs = openRejectTemplate(page))
            using (var bodyReader = new StreamReader(fs))
            {
                var body = await bodyReader.ReadToEndAsync();
                return await filter.Process(body);
            }
        }

        /// <summary>
        /// Carries the same values as buildDispatchFilter plus "comments", which a second FormQuery
        /// fetches.
        /// </summary>
        private async Task<FilterHelper> buildRejectionFilter(IFormsPage page, string savedToken, string toAddress, CancellationToken cancellationToken, Guid formId)
        {
            var contextBuilder = new FilterContextBuilderFactory().Default();
            // formUrl has the form {EmailUrl}/DFA/Generate/{pageId}?formId={guid}; see getUrl.
            contextBuilder.AddMember(new FilterPrimitive<string>("formUrl", getUrl(page.Id, formId)));
            contextBuilder.AddMember(new FilterPrimitive<string>("pageName", page.Name));
            contextBuilder.AddMember(new FilterPrimitive<string>("toAddress", toAddress));
            contextBuilder.AddMember(new FilterPrimitive<string>("token", savedToken));
            // siteLogo is fixed markup pointing at the linked logo resource added by addLogo.
            contextBuilder.AddMember(new FilterPrimitive<string>("siteLogo", buildSiteLogo()));

            // Stored form metadata is added too; forms not in storage add an empty collection.
            contextBuilder.AddMetadata(await getMetadata(formId, cancellationToken));

            var comment = await getRejectionComments(formId, cancellationToken);
            contextBuilder.AddMember(new FilterPrimitive<string>("comments", comment));

            return new FilterHelper(contextBuilder.Build());
        }

        private async Task<string> getRejectionComments(Guid formId, CancellationToken cancellationToken)
        {
            var form = await _mediator.Send(new FormQuery(formId), cancellationToken);
            // Null when the form or its rejection is missing, so the "comments" value can be null.
            return form.Form?.Rejection?.Comments;
        }

        private async Task<FilterHelper> buildDispatchFilter(IFormsPage page, string savedToken, string toAddress, CancellationToken cancellationToken, Guid formId)
        {
            var contextBuilder = new FilterContextBuilderFactory().Default();
            contextBuilder.AddMember(new FilterPrimitive<string>("formUrl", getUrl(page.Id, formId)));
            contextBuilder.AddMember(new FilterPrimitive<string>("pageName", page.Name));
            contextBuilder.AddMember(new FilterPrimitive<string>("toAddress", toAddress));
            contextBuilder.AddMember(new FilterPrimitive<string>("token", savedToken));
            contextBuilder.AddMember(new FilterPrimitive<string>("siteLogo", buildSiteLogo()));

            contextBuilder.AddMetadata(await getMetadata(formId, cancellationToken));

            return new FilterHelper(contextBuilder.Build());
        }

        /// <summary>
        /// Reads from form storage rather than the mediator; a null form falls back to
        /// MetadataCollection.Empty.
        /// </summary>
        private async Task<IMetadataCollection> getMetadata(Guid formId, CancellationToken cancellationToken)
        {
            return (await _formStorage.GetForm(formId, cancellationToken))?.Metadata ?? MetadataCollection.Empty;
        }

        /// <summary>
        /// Resolves the saved session for a page and token and throws InvalidOperationException
        /// when none exists.
        /// </summary>
        private async Task<Guid> openSession(IFormsPage page, string savedToken, CancellationToken cancellationToken)
        {
            var sessionId = await _mediator.Send(new GetSavedSession(page.Id, savedToken), cancellationToken);
            if (sessionId == null)
            {
                throw new InvalidOperationException();
            }

            return sessionId.Value;
        }

        /// <summary>
        /// Fixed image tag that loads the logo by content id, capped at 327 pixels wide.
        /// </summary>
        private static string buildSiteLogo()
        {
            return "<img alt=\"EWALogo\" src=\"cid:LogoImage\" id=\"EWALogo\" width=\"327\" style=\"width: 100 %; max-width: 327px;\">";
        }

        /// <summary>
        /// Searches in order: {Templates/Forms}/{basePageId}/{linkId}/DFA-Dispatch.html for linked
        /// pages, then {basePageId}/DFA-Dispatch.html, then the root DFA-Dispatch.html. Example:
        /// base page "p1" with link "l2" tries p1/l2 first, then p1, then the root. The caller owns
        /// and disposes the returned stream.
        /// </summary>
        private Stream openDispatchTemplate(IFormsPage page)
        {
            _logger.Debug("Loading form template");

            var pageTemplateDirectory = _paths.Resolve("~/App_Data/Templates/Forms");
            if (page is ILinkedFormsPage linkedPage)
            {
                // Present a specific template when we have a template specific to the selected link
                var linkedFileInfo = _filesystem.FileInfo.FromFileName(_filesystem.Path.Combine(pageTemplateDirectory, linkedPage.GetBasePage().Id, linkedPage.Id, "DFA-Dispatch.html"));
                if (linkedFileInfo.Exists)
                {
                    _logger.Debug("Found linked form template for {pageId} and link {linkId}", linkedPage.BasePage.Id, linkedPage.Id);
                    return linkedFileInfo.OpenRead();
                }
            }

            var basePageFileInfo = _filesystem.FileInfo.FromFileName(_filesystem.Path.Combine(pageTemplateDirectory, page.GetBasePage().Id, "DFA-Dispatch.html"));
            if (basePageFileInfo.Exists)
            {
                // Present a specific template when we have one matching the form page id
                _logger.Debug("Found template for page {pageId}", page.Id);
                return basePageFileInfo.OpenRead();
            }

            _logger.Debug("Using root template");
            // The root template is opened with no existence check, so a missing file fails the
            // whole send.
            return _filesystem.File.OpenRead(_filesystem.Path.Combine(pageTemplateDirectory, "DFA-Dispatch.html"));
        }

        /// <summary>
        /// Same three-level search as openDispatchTemplate, using DFA-Rejection.html.
        /// </summary>
        private Stream openRejectTemplate(IFormsPage page)
        {
            _logger.Debug("Loading form template");

            var pageTemplateDirectory = _paths.Resolve("~/App_Data/Templates/Forms");
            if (page is ILinkedFormsPage linkedPage)
            {
                // Present a specific template when we have a template specific to the selected link
                var linkedFileInfo = _filesystem.FileInfo.FromFileName(_filesystem.Path.Combine(pageTemplateDirectory, linkedPage.GetBasePage().Id, linkedPage.Id, "DFA-Rejection.html"));
                if (linkedFileInfo.Exists)
                {
                    _logger.Debug("Found linked form template for {pageId} and link {linkId}", linkedPage.BasePage.Id, linkedPage.Id);
                    return linkedFileInfo.OpenRead();
                }
            }

            var basePageFileInfo = _filesystem.FileInfo.FromFileName(_filesystem.Path.Combine(pageTemplateDirectory, page.GetBasePage().Id, "DFA-Rejection.html"));
            if (basePageFileInfo.Exists)
            {
                // Present a specific template when we have one matching the form page id
                _logger.Debug("Found template for page {pageId}", page.Id);
                return basePageFileInfo.OpenRead();
            }

            _logger.Debug("Using root template");
            return _filesystem.File.OpenRead(_filesystem.Path.Combine(pageTemplateDirectory, "DFA-Rejection.html"));
        }

        /// <summary>
        /// EmailUrl is used as stored, so the address format depends on how that setting is
        /// written.
        /// </summary>
        private string getUrl(string pageId, Guid formId)
        {
            return $"{_settings.Cached.NotificationSettings.EmailUrl}/DFA/Generate/{pageId}?formId={formId}";
        }

        /// <summary>
        /// Throws a general Exception when the cached sender address is null or empty, which stops
        /// the message from being built.
        /// </summary>
        private string getFromAddress()
        {
            if (string.IsNullOrEmpty(_settings.Cached.NotificationSettings.SmtpFromAdddress))
                throw new Exception("SmtpFromAdddress is null");
            return _settings.Cached.NotificationSettings.SmtpFromAdddress;
        }
    }
}
