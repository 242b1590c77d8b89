/*
 * Extends an immutable submission with a validity flag and the collected FluentValidation
 * failures.
 */
using System.Collections.Generic;
using FluentValidation.Results;

namespace WelroMex.New_Business.Commands.Pages.DFA
{
    internal interface IValidatedSubmission : IImmutableSubmission
    {
        bool Valid { get; }

        ICollection<ValidationFailure> ValidationResults { get; }
    }
}
