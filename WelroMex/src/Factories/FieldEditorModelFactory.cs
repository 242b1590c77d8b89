/*
 * Builds the editor models behind the connector search and lookup field forms. Each parameterless
 * overload lists the integration instances that loaded without error, keeps those whose type is
 * searchable or lookupable, and turns them into select items with the instance name as text and
 * its id as value, with no field attached. Each overload that takes a saved field model starts
 * from that empty model, marks the saved source as selected, and attaches the field. The search
 * overload also reads the chosen instance from the repository and lists its type's search actions,
 * marking the saved action.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Mvc;
using WelroMex.Integrations;
using WelroMex.Models.Administration;

namespace WelroMex.Factories
{
    public class FieldEditorModelFactory
    {
        private readonly IntegrationsRepository _integrationsRepository;

        public FieldEditorModelFactory(IntegrationsRepository integrationsRepository)
        {
            _integrationsRepository = integrationsRepository;
        }
        public async Task<ConnectorSearchFieldEditorModel> CreateSearchField(CancellationToken ct)
        {
            // Results that report an error are dropped before the searchable check, so a connector
            // that failed to load is never offered as a source.
            var instances = (await _integrationsRepository.GetExistingIntegrationInstances(ct)).Where(result => !result.HasError).Select(result => result.Instance);

            return new ConnectorSearchFieldEditorModel
            {
                ConnectorSources = instances.Where(integrationInstance => integrationInstance.Type.Searchable).Select(integrationInstance => new SelectListItem
                {
                    Text = integrationInstance.Name,
                    Value = integrationInstance.Id
                }),
                ConnectorActions = Enumerable.Empty<SelectListItem>(),
                Field = null
            };
        }

        public async Task<ConnectorSearchFieldEditorModel> CreateSearchField(ConnectorSearchFieldModel model, CancellationToken ct)
        {
            var baseField = await CreateSearchField(ct);
            // ConnectorSources is a deferred query, so this Select builds fresh items and sets
            // Selected again on every enumeration. That is why the FirstOrDefault below sees the
            // selection even though no list is ever materialised.
            baseField.ConnectorSources = baseField.ConnectorSources?.Select(listItem =>
            {
                listItem.Selected = listItem.Value == model.ConnectorSource;
                return listItem;
            });
            // Only the first item whose Value equals the saved source is used. With no match, or
            // no saved source, ConnectorActions stays empty.
            var source = baseField.ConnectorSources.FirstOrDefault(s => s.Selected);
            if(source != null)
            {
                var connectorInstance = await _integrationsRepository.GetExistingIntegrationInstance(source.Value, ct);
                // An id that no longer resolves to an instance leaves the action list empty rather
                // than failing.
                if (connectorInstance != null)
                {
                    var actions = await _integrationsRepository.GetSearchActions(connectorInstance.Type, ct);
                    // Actions are read per instance type, so every instance of the same type
                    // offers the same list. The saved ConnectorAction is marked selected by id.
                    baseField.ConnectorActions = actions.Select(r => new SelectListItem
                    {
                        Selected = r.Id == model.ConnectorAction,
                        Value = r.Id,
                        Text = r.Name
                    });
                }
            }
            baseField.Field = model;
            return baseField;
        }

        public async Task<ConnectorLookupFieldEditorModel> CreateLookupField(
            ConnectorLookupFieldModel model,
            CancellationToken ct)
        {
            // The source list is reused from the parameterless overload, so both overloads filter
            // sources the same way.
            var baseField = await CreateLookupField(ct);
            baseField.ConnectorSources = baseField.ConnectorSources?.Select(listItem =>
            {
                listItem.Selected = listItem.Value == model.ConnectorSource;
                return listItem;
            });
            baseField.Field = model;
            return baseField;
        }
        /// <summary>
        /// Uses the same error filtering as the search overload, but keeps only Lookupable types.
        /// Lookup fields have no action list.
        /// </summary>
        public async Task<ConnectorLookupFieldEditorModel> CreateLookupField(CancellationToken ct)
        {
            var instances = await _integrationsRepository.GetExistingIntegrationInstances(ct);
            return new ConnectorLookupFieldEditorModel
            {
                ConnectorSources = instances.Where(result => !result.HasError).Select(result => result.Instance).Where(integrationInstance => integrationInstance.Type.Lookupable).Select(integrationInstance => new SelectListItem
                {
                    Text = integrationInstance.Name,
                    Value = integrationInstance.Id
                }),
                Field = null
            };
        }
    }
}
