/*
 * Builds the default search constraints a find field shows before the user searches. Handle
 * locates the IntegrationFindField and answers 404 when it is missing. getConstraints returns an
 * empty result when default constraints are absent or disabled. Otherwise it evaluates each
 * configured constraint's placeholder against a filter context made from the current user and the
 * posted form values. A populated result uses AND mode and carries the configured type.
 */
namespace WelroMex.API.Pages.Shared.Fields.Requests.Handlers
{
  using System;
  using System.Collections.Generic;
  using System.Collections.Specialized;
  using System.Linq;
  using System.Net;
  using System.Threading;
  using System.Threading.Tasks;
  using System.Web.Http;
  using PriraTor.WebApps.Administration.Fields.Integration;
  using PriraTor.WebApps.Metadata;
  using PriraTor.WebApps.Metadata.Values;
  using PriraTor.WebApps.Util.Filter;
  using PriraTor.WebApps.Util.Filter.Runtime;
  using WelroMex.MVC.Forms.Fields.Vue;
  using WelroMex.MVC.Shared.Fields;
  using MediatR;

  public class GenerateSearchConstraintsRequestHandler : IRequestHandler<GenerateSearchConstraintsRequest, VueDefaultConstraints>
  {
    private readonly IFieldLocatorStrategy _fieldLocator;
    private readonly IFormMetadataFactory _metadataFactory;

    public GenerateSearchConstraintsRequestHandler(IFieldLocatorStrategy fieldLocator, IFormMetadataFactory metadataFactory)
    {
      _fieldLocator = fieldLocator;
      _metadataFactory = metadataFactory;
    }

    public async Task<VueDefaultConstraints> Handle(GenerateSearchConstraintsRequest request, CancellationToken cancellationToken)
    {
      var field = _fieldLocator.GetField<IntegrationFindField>(request.PageId, request.FieldId);

      if (field == null)
        throw new HttpResponseException(HttpStatusCode.NotFound);

      return await getConstraints(field, request, cancellationToken);
    }

    private async Task<VueDefaultConstraints> getConstraints(IntegrationFindField field, GenerateSearchConstraintsRequest request, CancellationToken cancellationToken)
    {
      var constraints = field.Search.Display.DefaultConstraints;
      
      // Both a missing configuration and a disabled one give a default VueDefaultConstraints with
      // no conditions set.
      if (constraints == null || !constraints.Enabled)
        return new VueDefaultConstraints();

      // The payload may be null; the null-conditional treats that the same as posting no fields,
      // which yields empty metadata.
      var metaData = await getFields(request.PageId, request.Payload?.Fields, cancellationToken);
      var filter = createFilter(metaData);
      var filterHelper = new FilterHelper(filter);

      // Each placeholder is evaluated synchronously by blocking on Process, one per constraint, in
      // configured order, while the array is built.
      var vue = new VueDefaultConstraints
      {
        Type = constraints.Type,
        Mode = "AND",
        Conditions = constraints.Constraints.Select(c => new VueDefaultConstraint
        {
          Property = c.Property,
          Operator = c.Operator,
          Value = filterHelper.Process(c.Placeholder).ConfigureAwait(false).GetAwaiter().GetResult()
        }).ToArray()
      };

      return vue;
    }

    /// <summary>
    /// Unlike the integration handlers, this context adds no integration credentials, only the user
    /// and the form metadata.
    /// </summary>
    private IFilterContext createFilter(IMetadataCollection metadata)
    {
      return new FilterContextBuilderFactory().Default()
        .AddCurrentUser()
        .AddMetadata(metadata)
        .Build();
    }

    /// <summary>
    /// A null dictionary short-circuits to the empty collection; otherwise the posted values are
    /// typed against the page's field definitions, and factory errors propagate unchanged.
    /// </summary>
    private async Task<IMetadataCollection> getFields(string pageId, Dictionary<string, string> requestFields, CancellationToken ct)
    {
      if (requestFields == null)
      {
        return MetadataCollection.Empty;
      }

      var fields = _fieldLocator.GetFields(pageId);
      var values = new NameValueCollection();
      foreach (var f in requestFields)
      {
        values.Add(f.Key, f.Value);
      }

      try
      {
        return await _metadataFactory.From(values, fields, ct, true);
      }
      catch (Exception)
      {
        throw;
      }
    }
  }
}
