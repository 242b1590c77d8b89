using FluentValidation;
using MediatR.Pipeline;
using Serilog;
using System.Collections.Generic;
using System.Linq;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;

namespace WelroMex.New_Core.Mediator
{
    /// <summary>
    /// Runs before the handler. It throws ValidationException only when at least one failure has
    /// Error severity.
    /// </summary>
    internal class RequestValidator<TRequest> : IRequestPreProcessor<TRequest>
    {
        private readonly IEnumerable<IValidator<TRequest>> _validators;
        private readonly ILogger _logger = Log.ForContext<RequestValidator<TRequest>>();

        /// <summary>
        /// Null when no validators are registered; treated the same as an empty set.
        /// </summary>
        public RequestValidator(IEnumerable<IValidator<TRequest>> validators = null)
        {
            _validators = validators;
        }

        public async Task Process(TRequest request, CancellationToken ct)
        {
            if (_validators == null || !_validators.Any())
            {
                _logger.Verbose("No validators found for {FillName}. Continuing", typeof(TRequest).FullName);
                return;
            }

            var validationFailures = new List<FluentValidation.Results.ValidationFailure>();
            bool valid = true;
            _logger.Verbose("Validating Request: {FullName}", typeof(TRequest).FullName);
            FluentValidation.Results.ValidationResult validationResult = null;

            // Every validator runs even after one fails, so all failures are collected and logged
            // together.
            foreach (var validator in _validators)
            {

                _logger.Verbose("Running validator {FullName}", validator.GetType().FullName);
                validationResult = await validator.ValidateAsync(request, ct);

                if (validationResult.IsValid)
                {
                    _logger.Debug("Validator {FullName} passed", validator.GetType().FullName);
                }
                else
                {
                    valid = false;
                }

                validationFailures.AddRange(validationResult.Errors);
            }

            if (!validationFailures.Any())
            {
                _logger.Debug("No validation message to report");
                return;
            }

            _logger.Debug("Validation result messages found for request.");

            foreach (var message in validationFailures)
            {
                _logger.Information($"Validation ({message.Severity:G}) on {message.PropertyName}; {message.ErrorMessage}", message);
            }


            // Failures that only carry Warning or Info severity are logged, and the request
            // continues.
            if (!valid)
            {
                if (validationFailures.Any(r => r.Severity == FluentValidation.Severity.Error))
                {
                    _logger.Debug("Severe validation errors found. Throwing");
                    throw new ValidationException(validationFailures);
                }
            }

            _logger.Debug("No severe validation errors found. Continuing");
        }
    }

    /// <summary>
    /// Base for per-request security checks. A subclass denies a request by throwing from
    /// TestSecurity.
    /// </summary>
    public abstract class SecurityValidator<TRequest> : IRequestPreProcessor<TRequest>
    {
        internal readonly ILogger Logger;
        private readonly IPrincipal _user;

        protected abstract Task TestSecurity(TRequest request, IPrincipal user);

        protected SecurityValidator(ILogger logger, IPrincipal user)
        {
            Logger = logger;
            _user = user;
        }

        public async Task Process(TRequest request, CancellationToken ct)
        {
            Logger.Debug("Starting security checks");
            try
            {
                await TestSecurity(request, _user);
            }
            catch
            {
                Logger.Warning("Failed to validate security");
                // Rethrows the original exception unchanged after logging, keeping its stack
                // trace.
                throw;
            }

            Logger.Debug("Security checks passed. Continuing...");
        }
    }
}
