/*
 * Builds browse field editor models from the integrations repository. Both overloads offer each
 * integration instance that loaded without error as a select item. The overload taking an existing
 * model also marks the instance matching its source as selected. When that instance still
 * resolves, it loads the browse actions for the instance's type, with the model's current action
 * selected.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Mvc;
using WelroMex.Integrations;

namespace WelroMex.Models.Administration
{
    public class EditorModelFactory
    {
        private readonly IntegrationsRepository _integrationsRepository;

        public EditorModelFactory(IntegrationsRepository integrationsRepository)
        {
            _integrationsRepository = integrationsRepository;
        }

        public async Task<BrowseFieldEditorModel> BrowseField(BrowseFieldModel model, CancellationToken ct)
        {
            // Where and Select are deferred, so selectItems reruns and creates fresh
            // SelectListItem objects each time it is enumerated, here by FirstOrDefault and again
            // by whoever reads DataSources.
            var connectors = (await _integrationsRepository.GetExistingIntegrationInstances(ct))
                .Where(result => !result.HasError)
                .Select(result => result.Instance);

            var selectItems = connectors.Select(integrationInstance =>
            {
                return new SelectListItem
                {
                    Text = integrationInstance.Name,
                    Value = integrationInstance.Id,
                    Selected = model.ConnectorSource == integrationInstance.Id
                };
            });

            var render = new BrowseFieldEditorModel();

            var selectedDataSource = selectItems.FirstOrDefault(s => s.Selected);

            // If no instance id matches model.ConnectorSource, or the repository returns null for
            // it, ConnectorActions is not assigned here.
            if (selectedDataSource != null)
            {
                var source = await _integrationsRepository.GetExistingIntegrationInstance(selectedDataSource.Value, ct);

                if (source != null)
                {
                    // Actions are looked up by integration type, not by instance, so two instances
                    // of one type get the same list.
                    var actions = await _integrationsRepository.GetBrowseActions(source.Type, ct);

                    render.ConnectorActions = actions.Select(r => new SelectListItem
                    {
                        Selected = r.Id == model.ConnectorAction,
                        Value = r.Id,
                        Text = r.Name
                    });
                }
            }

            render.BrowseField = model;
            render.DataSources = selectItems;
            return render;
        }

        public async Task<BrowseFieldEditorModel> BrowseField(CancellationToken ct)
        {
            var connectors = (await _integrationsRepository.GetExistingIntegrationInstances(ct))
                .Where(result => !result.HasError)
                .Select(result => result.Instance);

            var selectItems = connectors.Select(integrationInstance => new SelectListItem
            {
                Text = integrationInstance.Name,
                Value = integrationInstance.Id
            });

            var model = new BrowseFieldEditorModel();

            model.DataSources = selectItems;
            // No source is selected in this overload, so the action list is set empty rather than
            // left unassigned.
            model.ConnectorActions = Enumerable.Empty<SelectListItem>();
           
            return model;
        }
    }
}
