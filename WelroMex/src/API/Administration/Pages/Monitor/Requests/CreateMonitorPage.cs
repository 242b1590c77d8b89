/*
 * Adds a new monitor page to the cached settings and saves it, through a MediatR request and its
 * handler. The handler first rejects a page whose Id is already cached. It then maps the incoming
 * page onto a new MTFPage, checks each directory observee's path against the cached allowed paths,
 * appends the page and saves. Every check throws instead of returning, so nothing is added or
 * saved when one fails.
 */
using AutoMapper;
using PriraTor.WebApps.Administration.Infrastructure.Models.Pages.Monitoring;
using WelroMex.API.Administration.Pages.Monitor.Models;
using WelroMex.Pages;
using FluentValidation;
using MediatR;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using DirectoryObservee = WelroMex.API.Administration.Pages.Monitor.Models.DirectoryObservee;
using Observee = WelroMex.API.Administration.Pages.Monitor.Models.Observee;

namespace WelroMex.API.Administration.Pages.Monitor.Requests
{
    public static class CreateMonitorPage
    {

        /// <summary>
        /// Returns true or throws, never false. Only observees whose Type is "directory" are
        /// checked, and one matching allowed path is enough. An empty allowedPaths list makes any
        /// directory observee fail.
        /// </summary>
        public static bool HasValidMonitorPaths(Observee[] observees, List<string> allowedPaths)
        {
            foreach (Observee observee in observees.Where(ob => ob.Type == "directory"))
            {
                bool hasValidPath = false;
                DirectoryObservee directory = observee as DirectoryObservee;
                foreach (string path in allowedPaths)
                {
                    if (isWithinPath(directory.Path, path))
                    {
                        hasValidPath = true;
                    }
                }
                
                if (hasValidPath == false)
                {
                    throw new Exception(directory.Path + " is not in the MTF Allowed Paths list");
                }
            }
            return true;
        }

        /// <summary>
        /// Both paths are resolved with GetFullPath and stripped of trailing separators, so
        /// "C:\Data\" equals "C:\Data", ignoring case. Appending the separator before StartsWith
        /// keeps "C:\Database" from counting as inside "C:\Data". A null or empty base matches
        /// every candidate.
        /// </summary>
        private static bool isWithinPath(string candidate, string basePath)
        {
            if (string.IsNullOrEmpty(basePath))
                return true;

            char[] separators = { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar };
            string fullCandidate = Path.GetFullPath(candidate).TrimEnd(separators);
            string fullBase = Path.GetFullPath(basePath).TrimEnd(separators);

            return fullCandidate.Equals(fullBase, StringComparison.OrdinalIgnoreCase)
                || fullCandidate.StartsWith(fullBase + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase);
        }

        public class Request : IRequest
        {
            public MonitorPage Page { get; }

            public Request(MonitorPage page)
            {
                Page = page;
            }
        }

        public class Validator : AbstractValidator<Request>
        {
            public Validator()
            {
                RuleFor(request => request.Page).NotNull();
            }
        }

        public class Handler : IRequestHandler<Request>
        {
            private readonly WelroMex.Administration.SettingsManager _manager;
            /// <summary>
            /// Static, so the mapper configuration is built once and shared by every Handler
            /// instance.
            /// </summary>
            private static readonly IMapper Mapper = createMapper();

            private static IMapper createMapper()
            {
                var configuration = new MapperConfiguration(expression =>
                {
                    expression.AddProfile<AdministrationMonitorPageProfile>();
                });
                return configuration.CreateMapper();
            }

            public Handler(WelroMex.Administration.SettingsManager manager)
            {
                _manager = manager;
            }

            public async Task<Unit> Handle(Request request, CancellationToken cancellationToken)
            {
                // Runs before addPage, so a duplicate Id throws before any mapping, change or
                // save.
                guard(request);

                addPage(request);

                await _manager.Save();
                return Unit.Value;
            }

            private void addPage(Request request)
            {
                var mtfPage = new MTFPage();
                // Mapping happens before the path check, but mtfPage is only added to AppPages
                // once the check passes.
                Mapper.Map(request.Page, mtfPage);
                HasValidMonitorPaths(request.Page.Observee, _manager.Cached.MTFAllowedPaths);
                // The page is only added to the cached list in memory here; it is persisted when
                // Handle calls Save afterwards.
                _manager.Cached.AppPages.Add(mtfPage);
            }

            private void guard(Request request)
            {
                if (_manager.Cached.AppPages.Any(page => page.Id == request.Page.Id))
                    throw new ConflictingPageException(request.Page.Id);
            }
        }
    }
}
