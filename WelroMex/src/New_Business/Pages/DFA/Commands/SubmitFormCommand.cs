/*
 * Defines a MediatR request that carries the chosen submit action, the submitted field results and
 * the DFA page, and is answered with a response holding a reference token string. The
 * FluentValidation validator for the request defines no rules, so every command passes validation;
 * its constructor only writes a debug log line naming its own type.
 */
using System.Collections.Generic;
using WelroMex.Models.Settings.AppPages;
using WelroMex.New_Business.Commands.Pages.Shared.Process;
using WelroMex.New_Business.Forms.Fields;
using FluentValidation;
using MediatR;
using Serilog;

namespace WelroMex.New_Business.Pages.DFA.Commands
{
    public class SubmitFormCommand : IRequest<SubmitFormResponse>
    {
        public SubmitAction Action { get; }
        public IEnumerable<IFieldResult> Metadata { get; }
        public IDFAPage Page { get; }

        public SubmitFormCommand(SubmitAction action, IEnumerable<IFieldResult> metadata, IDFAPage page)
        {
            Action = action;
            // The sequence is stored as given, so a lazy enumerable is evaluated each time a
            // handler enumerates Metadata.
            Metadata = metadata;
            Page = page;
        }
    }

    public class SubmitFormResponse
    {
        public SubmitFormResponse(string referenceToken)
        {
            ReferenceToken = referenceToken;
        }

        public string ReferenceToken { get; }
    }

    public class SubmitFormCommandValidator : AbstractValidator<SubmitFormCommand>
    {
        public SubmitFormCommandValidator(ILogger logger)
        {
            logger.Debug("No validation rules for {GetType}", GetType());
        }
    }
}
