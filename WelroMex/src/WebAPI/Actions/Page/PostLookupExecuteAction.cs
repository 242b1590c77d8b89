/*
 * Runs a lookup field's query for a page and returns the result as column names plus rows of
 * strings. ExecuteSearch resolves the page and field, runs the lookup into _dataTable and returns
 * a 400 response on any failure. MarshalResponse then converts that table, so it relies on
 * ExecuteSearch having filled it.
 */
using System;
using System.Data;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using WelroMex.Controllers;
using WelroMex.Models.Settings.Fields;
using WelroMex.WebAPI.Models.Page.Request;
using WelroMex.WebAPI.Models.Page.Response;
using Serilog;
using WelroMex.Interfaces.Services;
using RowValues = WelroMex.WebAPI.Models.Page.Response.RowValues;

// ReSharper disable once CheckNamespace
namespace WelroMex.WebAPI.Actions.Page
{
    public class PostLookupExecuteAction : LookupFieldAction<LookupField>
    {
        private IPageService _pageService;
        private DataTable _dataTable;
        private ILogger _logger;

        public PostLookupExecuteAction(string pageId, string fieldId, PostLookupExecuteRequestModel request,
            IPageService pageService, IAuthenticationService authenticationService, ILogger logger) :
            base(pageId, fieldId, pageService, authenticationService)
        {
            _pageService = pageService;
            _logger = logger;
            AddAction(ct => ExecuteSearch(ct, request, pageId, fieldId));
            AddAction(MarshalResponse);
        }

        private async Task<HttpResponseMessage> ExecuteSearch(CancellationToken ct, PostLookupExecuteRequestModel request, string pageId, string fieldId)
        {
            WelroMex.Models.Settings.AppPages.IAppPage page;
            // The page must exist and have fields; otherwise the request is rejected as bad.
            if (!_pageService.TryGetPage(pageId, out page) || !(page is WelroMex.Models.Settings.AppPages.IFieldedPage))
            {
                return Request.CreateErrorResponse(HttpStatusCode.BadRequest,
                    "AppPage is not valid");
            }
            var fieldedPage = (WelroMex.Models.Settings.AppPages.IFieldedPage) page;
            // The field is searched first among the page's fields after MapToFindFields, then
            // among the columns of every grid field. SingleOrDefault throws if more than one field
            // shares the name.
            var field =
                fieldedPage.Fields.MapToFindFields().SingleOrDefault(f => f.FieldName == fieldId)
                ?? fieldedPage.Fields.OfType<GridField>().SelectMany(grid => grid.Columns).SingleOrDefault(f => f.FieldName == fieldId);

            // Top-level fields and grid columns alike must be LookupFields to run a query.
            var lookupField = field as LookupField;
            if (lookupField == null)
            {
                return Request.CreateErrorResponse(HttpStatusCode.BadRequest,
                    "Field is not a LookupField");
            }

            try
            {
                // The lookup receives the request's search value and its existing field values.
                _dataTable = Helpers.RunLookupAndReturnValuesAsTable(lookupField, request.SearchValue, request.ExistingFieldValues);
            }
            catch (Exception e)
            {
                // Query failures are logged at debug level with the exception and answered with a
                // generic 400 message.
                _logger.Debug(e, "Failed to execute lookup query.");
                return Request.CreateErrorResponse(HttpStatusCode.BadRequest, "Failed to execute query.");
            }

            return null;
        }

        private Task<HttpResponseMessage> MarshalResponse(CancellationToken arg)
        {
            try
            {
                var response = new PostLookupExecuteResponseModel();
                // Column names are added in table order, and each row's values below follow the
                // same order, so values line up by position with Columns.
                foreach (DataColumn column in _dataTable.Columns)
                {
                    response.Columns.Add(column.ColumnName);
                }

                foreach (DataRow row in _dataTable.Rows)
                {
                    var rowValues = new RowValues();
                    foreach (DataColumn column in _dataTable.Columns)
                    {
                        var value = row[column];
                        // Every cell becomes a string; a database null gives an empty string.
                        rowValues.values.Add(value.ToString());
                    }
                    response.Rows.Add(rowValues);
                }
                return Task.FromResult(Ok(response));
            }
            catch (Exception)
            {
                throw;
            }
        }

        public delegate PostLookupExecuteAction Factory(string pageId, string fieldId, PostLookupExecuteRequestModel request);
    }
}
