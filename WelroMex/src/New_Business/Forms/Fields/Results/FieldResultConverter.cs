/*
 * Turns submitted field results into a metadata collection by delegating to MediatR.
 * ParseFieldResults maps the page's fields through MapToFindFields and sends a
 * GenerateMetadataQuery holding both the results and those mapped fields. It then returns only the
 * Metadata of the response.
 */
using PriraTor.WebApps.Core.Metadata;
using static WelroMex.Helpers;
using WelroMex.Models.Settings.AppPages;
using WelroMex.New_Business.Commands.Form;
using WelroMex.New_Business.Forms.Fields.Results;
using WelroMex.New_Business.Metadata.Values;
using WelroMex.New_Business.Types.Form;
using MediatR;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using WelroMex.Controllers;
using WelroMex.Models.Settings.Fields;

namespace WelroMex.New_Business.Forms.Fields.Results
{
    internal class FieldResultConverter : IFieldResultConverter
    {
        private readonly IMediator _mediator;

        public FieldResultConverter(IMediator mediator)
        {
            _mediator = mediator;
        }

        public async Task<IMetadataCollection> ParseFieldResults(IEnumerable<IFieldResult> results, IFieldedPage page,
            CancellationToken ct)
        {
            // The cancellation token is handed to Send, so cancelling it can stop metadata
            // generation partway.
            var generateMetadataResponse = await _mediator.Send(new GenerateMetadataQuery(results,page.Fields.MapToFindFields()), ct);
            return generateMetadataResponse.Metadata;
        }
    }
}
