/*
 * Validates the stage and builds a filter context from the file's metadata. It fetches the
 * action's upload template and overlays the stage's values on it. It then creates the task with
 * the file names, streams each file into it, begins it and waits for its outcome. The filter
 * context is used both to fill the template and in the task's options.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using PriraTor.IntegrationServices.Client;
using PriraTor.WebApps.Administration.Pages.Indexing.Processing;
using PriraTor.WebApps.Common.Domain;
using PriraTor.WebApps.Common.Infrastructure.EventStore;
using PriraTor.WebApps.FileManagement;
using PriraTor.WebApps.Indexing.Domain.Processor;
using PriraTor.WebApps.Integrations.EIS;
using PriraTor.WebApps.Util.Filter;
using Serilog;

namespace PriraTor.WebApps.Indexing.Processing.Processing
{
    /// <summary>
    /// Uploads the item's files through an integration action: the upload task takes the action's
    /// built-in fields and settings with the stage's values (placeholders filled from the item's
    /// metadata), the stage's own fields, and the files the stage's selection names (the subject
    /// when there is no selection), and is begun once the files are in. The stage ends as the
    /// integration service ends the task: it succeeds when the task completes, and fails with the
    /// service's message when the task fails.
    /// </summary>
    public class UploadProcessorStageExecutor : IProcessorStageExecutor<UploadProcessorStage>
    {
        private readonly IRepository<IDomainEvent> _repository;
        private readonly IFileStorageRepository _files;
        private readonly IIntegrationService _integrations;
        private readonly ILogger _logger = Log.ForContext<UploadProcessorStageExecutor>();

        public UploadProcessorStageExecutor(IRepository<IDomainEvent> repository, IFileStorageRepository files, IIntegrationService integrations)
        {
            _repository = repository;
            _files = files;
            _integrations = integrations;
        }

        public async Task<ProcessorStageResult> Execute(ProcessorStageContext context, CancellationToken ct)
        {
            var stage = context.Stage as UploadProcessorStage ?? throw new InvalidOperationException("Stage configuration is not an upload stage");
            if (string.IsNullOrWhiteSpace(stage.IntegrationId))
                throw new InvalidOperationException("Upload stage has no integration");

            var item = _repository.Get<Domain.Item.Item>(context.ItemId) ?? throw new InvalidOperationException($"Item {context.ItemId} could not be found");
            var file = _files.Get(item.FileId) ?? throw new InvalidOperationException($"File {item.FileId} could not be found");

            // Metadata placeholders in the template are resolved against this filter.
            var filter = new FilterContextBuilderFactory().Default().AddMetadata(file.Metadata).Build();
            var template = await _integrations.GetUploadDefaultPropertiesTemplate(stage.IntegrationId, filter, null, stage.ActionId, ct);
            // A null list becomes empty. Fields are changed in place, and a field without an Id or
            // stage value keeps the template's value.
            template.BuiltIn = (template.BuiltIn ?? Enumerable.Empty<UploadField>()).Select(field => withValue(field, stage.BuiltIn)).ToList();
            template.UploadSettings = (template.UploadSettings ?? Enumerable.Empty<Setting>())
                .Select(setting =>
                {
                    // A setting without an Id, or one the stage has no entry for, keeps the
                    // template's value.
                    if (setting.Id != null && stage.Upload.TryGetValue(setting.Id, out var value))
                        setting.Value = value;
                    return setting;
                })
                .ToList();
            // Custom settings come only from the stage, and whatever the template held is
            // replaced.
            template.CustomSettings = stage.Custom.Select(custom => new UploadField { Id = custom.Key, FieldName = custom.Key, Value = custom.Value }).ToList();

            // ToList runs the lazy iterator once, because the contents are read by Any, Select,
            // the loop and First.
            var contents = contentsOf(file, stage.Selected?.Selection).ToList();
            // This happens, for example, when the subject does not exist and neither attachments
            // nor artefacts are selected.
            if (!contents.Any())
                throw new InvalidOperationException($"File {file.Id} has nothing selected to upload");

            // The names declared here must match the names passed to AddFileToUploadTask below.
            var task = await _integrations.CreateUploadTask(stage.IntegrationId, template, ct,
                contents.Select(content => new UploadFile { FileName = content.Name }).ToList(),
                new IntegrationOptions(filter, null, null), stage.ActionId);

            // Each file is opened, added and disposed before the next one is opened.
            foreach (var content in contents)
            {
                using (var stream = content.Open())
                {
                    await _integrations.AddFileToUploadTask(task, content.Name, stream, ct);
                }
            }

            // The outcome is requested before the task is begun and awaited only afterwards. The
            // first content's name is passed, which is the subject's name whenever the subject is
            // included.
            var outcome = _integrations.WatchUploadTask(task, context.PageId, context.Payload?.User, contents.First().Name);
            await _integrations.BeginUploadTask(task, ct);
            _logger.Debug("Upload task {taskId} of item {itemId} begun with {count} file(s)", task.Id, item.Id, contents.Count);
            await outcome;
            // This is reached only when the awaited outcome completes without throwing.
            return new ProcessorStageResult { Id = stage.Id, State = StageStatus.Succeeded };
        }

        public bool Rollback(ProcessorStageContext context) => true;

        /// <summary>
        /// Mutates and returns the same field, which keeps its template value when no stage value
        /// matches its Id.
        /// </summary>
        private static UploadField withValue(UploadField field, IDictionary<string, string> values)
        {
            if (field.Id != null && values.TryGetValue(field.Id, out var value))
                field.Value = value;
            return field;
        }

        /// <summary>
        /// Yields the subject, then attachments, then artefacts, each as a name and an opener, so
        /// nothing is opened until the upload loop.
        /// </summary>
        private static IEnumerable<(string Name, Func<Stream> Open)> contentsOf(IFile file, Administration.Pages.Indexing.Collections.SelectionConfiguration selection)
        {
            // A null selection means the subject only. For example, Subject false with Attachments
            // true yields only the attachments.
            if ((selection == null || selection.Subject) && file.Subject != null && file.Subject.Exists)
                yield return (file.Subject.Name, file.Subject.Open);
            if (selection?.Attachments == true)
                foreach (var attachment in file.Attachments)
                    yield return (attachment.Info.Name, attachment.Open);
            if (selection?.Artefacts == true)
                foreach (var artefact in file.Artefacts)
                    yield return (artefact.Info.Name, artefact.Open);
        }
    }
}
