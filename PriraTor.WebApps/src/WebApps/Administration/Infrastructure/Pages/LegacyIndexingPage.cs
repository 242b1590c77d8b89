/*
 * Adapts a stored RIAPage to the IIndexingPage view used by the indexing code. Most properties
 * build new objects on each read, and null stored lists for fields, queues, stages, capture fields
 * and scan profiles become empty sequences. Actions turns each enabled feature flag into an
 * ActionConfiguration, whose constructor converts the stored SubmitConfiguration into at most one
 * processor stage. Queue types, pre-processing stages and the auto-open order are mapped by the
 * private helpers and nested classes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PriraTor.WebApps.Administration.Fields;
using PriraTor.WebApps.Administration.Infrastructure.Models.Pages;
using PriraTor.WebApps.Administration.Infrastructure.Models.Pages.Indexing;
using PriraTor.WebApps.Administration.Pages.Indexing;
using PriraTor.WebApps.Administration.Pages.Indexing.Processing;
using PriraTor.WebApps.Indexing.Domain.PreProcessor;
using PriraTor.WebApps.Indexing.Processing.PreProcessing;

namespace PriraTor.WebApps.Administration.Infrastructure.Pages
{
    /// <summary>
    /// An indexing page seen through its stored RIAPage. Actions are the enabled ones, each with
    /// the output stage its stored configuration describes; queue types, display and pipeline are
    /// read from the stored settings of the same names.
    /// </summary>
    public class LegacyIndexingPage : LegacyPage, IIndexingPage
    {
        public LegacyIndexingPage(RIAPage page) : base(page)
        {
        }

        /// <summary>
        /// The constructor accepts only an RIAPage, and this cast relies on that.
        /// </summary>
        private RIAPage Ria => (RIAPage)Page;

        /// <summary>
        /// Returns the stored list itself, not a copy, when one is present.
        /// </summary>
        public IEnumerable<Field> Fields => Ria.Fields ?? Enumerable.Empty<Field>();

        /// <summary>
        /// Each entry goes through toQueueType; entries it maps to null, including null entries,
        /// are dropped. Example: [PersonalQueue A, SharedQueue B (Deleted)] gives
        /// [PersonalQueueType A, SharedQueueType B with Deleted true].
        /// </summary>
        public IEnumerable<IQueueType> QueueTypes => (Ria.Queues ?? new List<QueueBase>()).Select(toQueueType).Where(t => t != null).ToList();

        public IndexingDisplay Display
        {
            get
            {
                var page = Ria;
                var display = new IndexingDisplay();
                // Copied as stored; a new RIAPage holds "detail".
                display.List.DefaultView = page.DefaultListView;
                // A null HiddenFields becomes an empty array. The thumbnail size is cast by
                // underlying value, so the two enums pair up by number, not by name.
                display.List.Content = new ListContentDisplay
                {
                    Enabled = page.ListContentEnabled,
                    EnableMetadata = page.EnableSummary,
                    ShowMetadata = page.ShowSummaryByDefault,
                    ListShowHistory = page.ListShowHistory,
                    CustomMetaDataSelection = page.CustomMetaDataSelection,
                    HiddenFields = page.HiddenFields ?? new string[0],
                    ThumbnailSize = (ThumbnailSize)page.ListContentThumbnailSize
                };
                // Columns falls back to an empty list, but BulkActions stays null when either the
                // stored bulk actions or their Actions list is null.
                display.List.Detail = new ListDetailDisplay
                {
                    Enabled = page.ListDetailEnabled,
                    ShowThumbnails = page.ListDetailShowThumbnailsEnabled,
                    Columns = page.ListDetailCustomColumnsEnabled && page.ListDetailCustomColumns != null
                        ? page.ListDetailCustomColumns.ToList<ICustomColumn>()
                        : new List<ICustomColumn>(),
                    BulkActions = page.BulkActions?.Actions?.ToList<IBulkAction>()
                };
                // A missing AutoRefresh block gives the same values as a new
                // AutoRefreshConfiguration: disabled, 60 seconds.
                display.List.AutoRefresh = new AutoRefreshDisplay
                {
                    Enabled = page.AutoRefresh?.Enabled ?? false,
                    Timeout = page.AutoRefresh?.Timeout ?? 60
                };
                // SplitEnabled is read here and again in Actions, where it adds the split action.
                display.General = new GeneralDisplay
                {
                    AllowUploads = page.AllowUploads,
                    PdfViewerZoom = page.PdfViewerZoom,
                    PdfSidebar = page.PdfSidebar,
                    SplitEnabled = page.SplitEnabled,
                    Badges = new BadgesDisplay { Enabled = page.ShowPageBadges }
                };
                // toProcess decides the auto-open order from the flag and the stored type string.
                display.Process = toProcess(page.AutoOpenNextFile, page.AutoOpenNextFileType);
                return display;
            }
        }

        /// <summary>
        /// Stages without a processor are skipped and the rest keep their stored order. Each
        /// wrapper holds the stored stage itself, and a stage whose processor type is not listed is
        /// kept with a null Worker.
        /// </summary>
        public IEnumerable<IPreProcessorStage> PreProcessors =>
            (Ria.PreProcessing?.Stages ?? new List<PreProcessingStage>())
            .Where(s => s.Processor != null)
            .Select(s => new PreProcessorStage(s))
            .ToList();

        /// <summary>
        /// Each stored id becomes one CaptureField, in order; a null array gives no fields.
        /// </summary>
        public CaptureOptions Capture => new CaptureOptions
        {
            Fields = (Ria.CaptureFields ?? new string[0]).Select(id => new CaptureField(id)).ToList()
        };

        /// <summary>
        /// The stored list itself, or an empty list when it is null.
        /// </summary>
        public IEnumerable<Guid> ScanProfiles => Ria.ScanProfiles ?? new List<Guid>();

        /// <summary>
        /// An iterator: nothing is built until it is enumerated, and each enumeration reads the
        /// stored flags again. The order is submit, route, exception, delete, save, download,
        /// split, merge. Only submit and exception pass an output configuration; the others pass
        /// null and so have no stages.
        /// </summary>
        public IEnumerable<IActionConfiguration> Actions
        {
            get
            {
                var page = Ria;
                if (page.SubmitEnabled)
                    yield return new ActionConfiguration("submit", page.SubmitButtonName, page.SubmitConfiguration);
                // Route has no output stage here; its dialog carries the page-choice settings and
                // whether comments are mandatory.
                if (page.RouteEnabled)
                    yield return new ActionConfiguration("route", page.RouteButtonName, null,
                        new QueueSelectionDialog
                        {
                            UserSelectablePage = page.UserSelectablePageRoute,
                            RestrictRouteToGroup = page.RestrictRouteToGroup,
                            DefaultPage = page.DefaultRoutePage,
                            RouteCommentsMandatory = page.RouteCommentsMandatory
                        });
                // The exception action has both an output stage, from ExceptionConfiguration, and
                // a comments dialog.
                if (page.ExceptionEnabled)
                    yield return new ActionConfiguration("exception", page.ExceptionButtonName, page.ExceptionConfiguration,
                        new CommentsDialog { Mandatory = page.ExceptionCommentsMandatory });
                if (page.DeleteEnabled)
                    yield return new ActionConfiguration("delete", page.DeleteButtonName, null);
                if (page.SaveEnabled)
                    yield return new ActionConfiguration("save", page.SaveButtonName, null);
                if (page.DownloadEnabled)
                    yield return new ActionConfiguration("download", page.DownloadButtonName, null);
                // Split uses the fixed caption "Split"; no stored caption is read for it.
                if (page.SplitEnabled)
                    yield return new ActionConfiguration("split", "Split", null);
                // Merging is a bulk action only: it is there when the list offers it.
                if (page.BulkActions?.Actions?.Any(a => a.Id == "merge" && a.Enabled) == true)
                    yield return new ActionConfiguration("merge", "Merge", null, new MergeDialog());
            }
        }

        /// <summary>
        /// Null when the page belongs to no group; otherwise the group's page identifiers are
        /// listed in order, with null Pages giving an empty list.
        /// </summary>
        public IndexingPageGroup Group
        {
            get
            {
                var group = Page.Group;
                if (group == null)
                {
                    return null;
                }

                return new IndexingPageGroup
                {
                    Enabled = group.EnableMoveItems,
                    ControlName = group.MoveItemsName,
                    Pages = (group.Pages ?? new List<Group.Page>()).Select(p => p.Identifier).ToList()
                };
            }
        }

        /// <summary>
        /// Copies Id, Name, Deleted and Default into the matching queue type. Any other QueueBase
        /// subclass, or a null entry, falls to default and returns null, and QueueTypes filters
        /// that out.
        /// </summary>
        private static IQueueType toQueueType(QueueBase queue)
        {
            switch (queue)
            {
                case PersonalQueue personal:
                    return new PersonalQueueType { Id = personal.Id, Name = personal.Name, Deleted = personal.Deleted, Default = personal.Default };
                case SharedQueue shared:
                    return new SharedQueueType { Id = shared.Id, Name = shared.Name, Deleted = shared.Deleted, Default = shared.Default };
                default:
                    return null;
            }
        }

        /// <summary>
        /// The stored next-file type: "oldest"/"newest" (by time added), "smallest"/"largest" (by
        /// file size) or "az"/"za" (by file name); any other value opens the oldest.
        /// </summary>
        private static ProcessDisplay toProcess(bool enabled, string type)
        {
            // When auto-open is off, the type string is ignored. Example: enabled with "largest"
            // gives FileSize and Highest; enabled with null or "oldest" reaches default, giving
            // DateTimeAdded and Lowest.
            if (!enabled)
                return new ProcessDisplay { AutoOpenType = AutoOpenType.None };
            switch (type)
            {
                case "newest":
                    return new ProcessDisplay { AutoOpenType = AutoOpenType.DateTimeAdded, AutoOpenOrder = AutoOpenOrder.Highest };
                case "smallest":
                    return new ProcessDisplay { AutoOpenType = AutoOpenType.FileSize, AutoOpenOrder = AutoOpenOrder.Lowest };
                case "largest":
                    return new ProcessDisplay { AutoOpenType = AutoOpenType.FileSize, AutoOpenOrder = AutoOpenOrder.Highest };
                case "az":
                    return new ProcessDisplay { AutoOpenType = AutoOpenType.Filename, AutoOpenOrder = AutoOpenOrder.Lowest };
                case "za":
                    return new ProcessDisplay { AutoOpenType = AutoOpenType.Filename, AutoOpenOrder = AutoOpenOrder.Highest };
                default:
                    return new ProcessDisplay { AutoOpenType = AutoOpenType.DateTimeAdded, AutoOpenOrder = AutoOpenOrder.Lowest };
            }
        }

        /// <summary>
        /// Holds one capture field id exactly as given, null included.
        /// </summary>
        private class CaptureField : ICaptureField
        {
            public CaptureField(string id)
            {
                Id = id;
            }

            public string Id { get; }
        }

        /// <summary>
        /// A stored pipeline stage as the pipeline runs it; its processor's kind names the worker,
        /// and the processor itself is the worker's arguments.
        /// </summary>
        private class PreProcessorStage : IPreProcessorStage
        {
            /// <summary>
            /// The stored stage, held by reference; every property reads through it.
            /// </summary>
            private readonly PreProcessingStage _stage;

            public PreProcessorStage(PreProcessingStage stage)
            {
                _stage = stage;
            }

            public Guid Id => _stage.Id;

            /// <summary>
            /// Chosen by the processor's concrete type; a processor of any other type gives null.
            /// </summary>
            public string Worker
            {
                get
                {
                    switch (_stage.Processor)
                    {
                        case PriraTorServerPreProcessingStage _:
                            return "PriraTor.WebApps.PriraTorServer";
                        case ConverterPreProcessingStage _:
                            return "PriraTor.WebApps.FileConversion";
                        case OCRPreProcessingStage _:
                            return "PriraTor.WebApps.OCR";
                        default:
                            return null;
                    }
                }
            }

            /// <summary>
            /// The stored processor object itself, typed dynamic, so its members, such as Languages
            /// on an OCR stage, are bound at run time by whoever reads them.
            /// </summary>
            public dynamic Args => _stage.Processor;

            /// <summary>
            /// Null unless the processor is a server stage, so for converter and OCR stages the
            /// path properties below are null and TargetId is Guid.Empty.
            /// </summary>
            private PriraTorServerPreProcessingStage Server => _stage.Processor as PriraTorServerPreProcessingStage;

            public Guid TargetId => Server?.InstanceId ?? Guid.Empty;

            public string AdditionalPath => Server?.AdditionalPath;

            public string NotFoundPath => Server?.NotFoundPath;

            public string CompletedPath => Server?.CompletedPath;

            public string PredefinedPath => Server?.PredefinedPath;
        }

        private class ActionConfiguration : IActionConfiguration
        {
            /// <summary>
            /// With params, passing no front ends gives an empty array. An output that maps to no
            /// stage, null included, gives an empty stage array, so Stages never holds a null
            /// entry.
            /// </summary>
            public ActionConfiguration(string id, string name, SubmitConfiguration output, params IFrontEnd[] frontends)
            {
                Id = id;
                Name = name;
                Frontends = frontends;
                var stage = toStage(output);
                Stages = stage == null ? new IProcessorStage[0] : new[] { stage };
            }

            public string Id { get; }

            public string Name { get; }

            /// <summary>
            /// Every action gets a new default ActionDisplay; no stored display settings are read.
            /// </summary>
            public ActionDisplay Display { get; } = new ActionDisplay();

            public IEnumerable<IFrontEnd> Frontends { get; }

            public IEnumerable<IProcessorStage> Stages { get; }

            /// <summary>
            /// Each stage kind gets the configuration's Id and Selected, with Guid.Empty as the Id
            /// when none was assigned. For uploads, a null Settings gives null integration and
            /// action ids and empty value dictionaries.
            /// </summary>
            private static IProcessorStage toStage(SubmitConfiguration output)
            {
                switch (output)
                {
                    case PriraTorConfiguration server:
                        return new PriraTorServerStage
                        {
                            Id = server.Id,
                            Selected = server.Selected,
                            TargetId = server.InstanceId,
                            RouteId = server.RouteId,
                            RouteName = server.RouteName
                        };
                    case DirectoryConfiguration directory:
                        return new ExportFileProcessorStage
                        {
                            Id = directory.Id,
                            Selected = directory.Selected,
                            Directory = directory.Directory,
                            Filename = directory.Filename,
                            UniqueFilename = directory.UniqueFilename,
                            IncludeMetadata = directory.IncludeMetadata
                        };
                    case UploadConfiguration upload:
                        return new UploadProcessorStage
                        {
                            Id = upload.Id,
                            Selected = upload.Selected,
                            IntegrationId = upload.Settings?.IntegrationId,
                            ActionId = upload.Settings?.ActionId,
                            BuiltIn = values(upload.Settings?.BuiltIn),
                            Upload = values(upload.Settings?.Upload),
                            Custom = values(upload.Settings?.Custom)
                        };
                    case IndexingConfiguration indexing:
                        return new IndexingProcessorStage
                        {
                            Id = indexing.Id,
                            Selected = indexing.Selected,
                            PageId = indexing.PageId,
                            QueueTypeId = indexing.QueueTypeId,
                            QueueId = indexing.QueueId,
                            QueueName = indexing.QueueName
                        };
                    default:
                        return null;
                }
            }

            /// <summary>
            /// Settings with a null Id are removed first, since ToDictionary rejects a null key;
            /// for a repeated Id the last value wins. Example: [{a,"1"}, {null,"2"}, {a,"3"}] gives
            /// {a: "3"}.
            /// </summary>
            private static IDictionary<string, string> values(IntegrationSetting[] settings) =>
                (settings ?? new IntegrationSetting[0])
                .Where(setting => setting.Id != null)
                .GroupBy(setting => setting.Id)
                .ToDictionary(group => group.Key, group => group.Last().Value);
        }
    }
}
