/*
 * Defines the MVC process request for a submitted DFA form, which carries the page, session and
 * posted form values, along with the redirect result and the FluentValidation rules for the
 * request.
 */
using System.Web.Mvc;
using FluentValidation;
using MediatR;
using WelroMex.New_Business.Commands.Account.Templates;
using WelroMex.New_Business.Forms.Fields;
using WelroMex.Models.Settings.AppPages;
using WelroMex.New_Business.Commands.Pages.Shared.Process;
using WelroMex.New_Business.Services.Page;
using WelroMex.MVC.Forms.Fields.Translators;
using WelroMex.New_Business.Commands.Pages.DFA;
using Serilog;
using Task = System.Threading.Tasks.Task;

namespace WelroMex.MVC.Commands.DFA
{
    public class ProcessCommand : IRequest<ProcessResult>
    {
        public ProcessCommand(FormCollection formCollection, string urlname, string returnUrl, string session)
            : base()
        {
            SessionId = session;
            PageId = urlname;
            Form = formCollection;
        }

        public string SessionId { get; }
        
        public string PageId { get; }
        
        public FormCollection Form { get; }

        public string EditingTemplate { get; set; }
    }

    public class ProcessResult
    {
        /// <summary>
        /// Only code in the same assembly can set this, and outside callers can only read it.
        /// </summary>
        public string RedirectTarget { get; internal set; }
    }

    public class ProcessCommandValidator : AbstractValidator<ProcessCommand>
    {
        public ProcessCommandValidator()
        {
            // The page id must be present and non-empty, with an Error severity failure otherwise.
            RuleFor(c => c.PageId)
                .NotEmpty()
                .WithSeverity(Severity.Error)
                .WithMessage("Provided PageId is null or empty");

            // Null passes, but "" or "   " fails, so a session id is either absent or has real
            // content.
            RuleFor(c => c.SessionId)
                .Must(s => s == null || !string.IsNullOrWhiteSpace(s))
                .WithSeverity(Severity.Error)
                .WithMessage("SessionId Must be null, or have a non-empty value");
        }
    }
}
