/*
 * Rejects a ProcessCommand whose Action or PageId is null, using FluentValidation rules set up in
 * the constructor.
 */
using FluentValidation;
using Serilog;
using System;

namespace WelroMex.New_Business.Commands.Pages.DFA
{
    public class ProcessCommandValidator : AbstractValidator<ProcessCommand>
    {
        private readonly ILogger _logger;

        public ProcessCommandValidator(ILogger logger)
        {
            _logger = logger;

            RuleFor(command => command.Action).NotNull();
            RuleFor(command => command.PageId).NotNull();
        }
    }
}
