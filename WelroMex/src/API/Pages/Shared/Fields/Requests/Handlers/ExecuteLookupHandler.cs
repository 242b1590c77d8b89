/*
 * Runs a SQL lookup configured on a page field and returns its rows as strings. executeLookup
 * finds the LookupField by name among the page's fields, falls back to lookup columns inside grid
 * fields, and runs the query on a thread-pool task. The query's {{...}} placeholders are replaced
 * with provider-style parameter markers. Each parameter's value is produced by evaluating its
 * placeholder text against a filter context that holds the current user, the posted field values
 * and the search value. createModel flattens the resulting DataTable into column names and per-row
 * string values.
 */
namespace WelroMex.API.Pages.Shared.Fields.Requests.Handlers
{
  using System;
  using System.Data;
  using System.Linq;
  using System.Text.RegularExpressions;
  using System.Threading;
  using System.Threading.Tasks;
  using System.Web.UI;
  using System.Web.UI.WebControls;
  using PriraTor.WebApps.Administration.Fields;
  using PriraTor.WebApps.Util.Filter;
  using PriraTor.WebApps.Util.Filter.Data;
  using PriraTor.WebApps.Util.Filter.Runtime;
  using WelroMex.API.Pages.Shared.Fields.Models;
  using MediatR;
  using Serilog;

  public class ExecuteLookupHandler : ApiRequestHandler<ExecuteLookup, LookupResults>
  {
    private readonly ILogger _logger;
    private readonly IFieldLocatorStrategy _fieldLocator;

    public ExecuteLookupHandler(ILogger logger, IFieldLocatorStrategy fieldLocator)
    {
      _logger = logger;
      _fieldLocator = fieldLocator;
    }

    public override async Task<LookupResults> Handle(ExecuteLookup request, CancellationToken cancellationToken)
    {
      var result = await executeLookup(request);

      return await createModel(result);
    }

    /// <summary>
    /// Row values are added in the DataTable's column order, so each position lines up with
    /// Columns. Each cell is converted with ToString, so a database null becomes an empty string.
    /// </summary>
    private Task<LookupResults> createModel(DataTable results)
    {
      try
      {
        var model = new LookupResults();
        foreach (DataColumn col in results.Columns)
        {
          model.Columns.Add(col.ColumnName);
        }

        foreach (DataRow row in results.Rows)
        {
          var values = new RowValues();

          foreach (DataColumn col in results.Columns)
          {
            var value = row[col];
            values.values.Add(value.ToString());
          }
          model.Rows.Add(values);
        }

        return Task.FromResult(model);
      }
      catch (Exception exception)
      {
        _logger.Error(exception, "Failed to map results to model");

        throw;
      }
    }

    private Task<DataTable> executeLookup(ExecuteLookup request)
    {
      try
      {
        // A null field list from the locator becomes an InvalidOperationException instead of a
        // null reference further on.
        var fields = _fieldLocator.GetFields(request.PageId)?.ToArray() ?? throw new InvalidOperationException("Could not find fields for page");
        
        // A top-level lookup field wins. Grid columns are searched only when none matches, grid by
        // grid, and SingleOrDefault throws if one grid has two lookup columns with that name.
        var lookupField = fields.OfType<LookupField>().FirstOrDefault(f => f.FieldName == request.FieldId);

        if (lookupField == null)
        {
          foreach (var gridField in fields.OfType<GridField>())
          {
            var column = gridField.Columns.OfType<LookupField>().SingleOrDefault(f => f.FieldName == request.FieldId);
            if (column != null)
            {
              lookupField = column;
              break;
            }
          }
        }

        if (lookupField == null)
        {
          throw new InvalidOperationException("Field is not a valid lookup field");
        }

        // The query runs synchronously inside this task, so the method returns before the database
        // is queried.
        return Task.Run(() => 
          runLookupAndReturnValuesAsTable(lookupField, request.Payload.SearchValue, request.Payload.Fields));
      }
      catch (Exception ex)
      {
        // The exception is logged at debug level and rethrown, so callers still see the original
        // exception.
        _logger.Debug(ex, "Failed to execute lookup query.");
        throw;
      }
    }

    /// <summary>
    /// Builds a SqlDataSource from the field's provider and connection string, rewrites the query
    /// into parameter form, and adds the parameters in the order the rewrite produced them, which
    /// ODBC's positional markers depend on. If Select returns a null view, the empty table created
    /// at the start is returned.
    /// </summary>
    internal static DataTable runLookupAndReturnValuesAsTable(LookupField lookupField, string searchValue, System.Collections.Generic.Dictionary<string, string> exisitingValues)
    {
      DataTable itemsTable = new DataTable();
      SqlDataSource dataSource = new SqlDataSource();
      dataSource.ProviderName = lookupField.ProviderName;
      dataSource.ConnectionString = lookupField.ConnectionString;

      Log.Debug("Query to run: {0}", lookupField.Query);

      var parameterTask = ReplacePlaceholdersWithParameters(lookupField.Query, searchValue, exisitingValues, new FilterContextBuilderFactory(), lookupField);

      // Blocks on the rewrite via Result; the query text and the parameter list both come from the
      // one completed result.
      dataSource.SelectCommand = parameterTask.Result.Query;

      Log.Debug("Attempting to execute search query: {0}", dataSource.SelectCommand);
      Log.Debug("Number of parameters: {0}", parameterTask.Result.Parameters.Count);
      foreach (var parameter in parameterTask.Result.Parameters)
      {
        Log.Debug("Adding parameter: {0}:{1}", parameter.Name, parameter.Value);
        dataSource.SelectParameters.Add(parameter.Name, parameter.Value);
      }

      dataSource.DataBind();
      DataView dataView = (DataView)dataSource.Select(DataSourceSelectArguments.Empty);

      if (dataView != null)
      {
        itemsTable = dataView.ToTable();
      }

      return itemsTable;
    }

    /// <summary>
    /// Example with SqlClient: "SELECT Name FROM T WHERE Id = {{searchValue}}" becomes "SELECT Name
    /// FROM T WHERE Id = @&lt;guid&gt;". It has one parameter named &lt;guid&gt;, whose value
    /// starts as "{{searchValue}}" and is then evaluated to the search value. With no placeholders,
    /// or with both searchValue and relatedFields null, the query comes back unchanged and no
    /// parameters are added.
    /// </summary>
    internal static async Task<LookupReplaceResult> ReplacePlaceholdersWithParameters(string query, string searchValue, System.Collections.Generic.Dictionary<string, string> relatedFields, FilterContextBuilderFactory contextBuilder, LookupField lookupField)
    {
      var results = new LookupReplaceResult();
      // The match is lazy, so "{{a}} and {{b}}" yields two matches instead of one match spanning
      // both.
      string pattern = @"{{.+?}}";

      if (query != null && Regex.IsMatch(query, pattern))
      {
        if (searchValue != null || relatedFields != null)
        {
          contextBuilder.Empty();
          var builder = contextBuilder.Default().AddMember(new UserInfoMember("user", System.Threading.Thread.CurrentPrincipal));
          
          var fieldData = new FilterObjectData("fields");
          foreach (System.Text.RegularExpressions.Match match in Regex.Matches(query, pattern))
          {
            // N format gives 32 hex digits with no dashes, a unique name that remains a valid
            // identifier after the @ prefix.
            var guid = System.Guid.NewGuid().ToString("N");
            results.Parameters.Add(new LookupReplaceResult.LookupParameter { Name = guid ?? "", Value = match.ToString() });
            query = query.Replace(match.ToString(), getProviderSpecificFilterValue(lookupField, guid));
          }

          if (relatedFields != null)
          {
            foreach (var field in relatedFields)
            {
              fieldData.Add(new FilterPrimitive<string>(field.Key, field.Value));
            }
          }
          // The search value defaults to an empty string, so placeholders that refer to it still
          // resolve when none was sent.
          builder.AddMember(fieldData);
          builder.AddMember(new FilterPrimitive<string>("searchValue", searchValue ?? string.Empty));
          var parameterFilter = new FilterHelper(builder.Build());
          // Parameter values are evaluated only after every member has been added to the builder,
          // so the placeholders can refer to the user, the fields or the search value.
          foreach (var param in results.Parameters)
          {
            param.Value = await parameterFilter.Process(param.Value);
          }
            
        }
      }

      results.Query = query;
      return results;
    }

    /// <summary>
    /// ODBC uses positional ? markers, so the parameter name does not matter there and only order
    /// does; SqlClient binds by the @-prefixed name.
    /// </summary>
    private static string getProviderSpecificFilterValue(LookupField lookupField, string guid)
    {
      var providerName = lookupField.ProviderName;

      switch (providerName)
      {
        case "System.Data.Odbc":
          return "?";
        case "System.Data.SqlClient":
          return "@" + guid;
        default:
          return null;
      }
    }
  }
}
