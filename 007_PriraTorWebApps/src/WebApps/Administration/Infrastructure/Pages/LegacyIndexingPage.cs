using System.Collections.Generic;
using System.Linq;
using PriraTor.WebApps.Administration.Fields;
using PriraTor.WebApps.Administration.Infrastructure.Models.Pages;
using PriraTor.WebApps.Administration.Pages.Indexing;
using PriraTor.WebApps.Administration.Pages.Indexing.Processing;

namespace PriraTor.WebApps.Administration.Infrastructure.Pages
{
    /// <summary>
    /// An indexing page seen through its stored RIAPage. Actions are the enabled ones, each with
    /// the output stage its stored configuration describes.
    /// </summary>
    public class LegacyIndexingPage : LegacyPage, IIndexingPage
    {
        public LegacyIndexingPage(RIAPage page) : base(page)
        {
        }

        private RIAPage Ria => (RIAPage)Page;

        public IEnumerable<Field> Fields => Ria.Fields ?? Enumerable.Empty<Field>();

        public IEnumerable<IQueueType> QueueTypes => Ria.Queues ?? Enumerable.Empty<IQueueType>();

        public IEnumerable<IActionConfiguration> Actions
        {
            get
            {
                var page = Ria;
                if (page.SubmitEnabled)
                    yield return new ActionConfiguration("approve", page.SubmitButtonName, page.SubmitConfiguration);
                if (page.RouteEnabled)
                    yield return new ActionConfiguration("route", page.RouteButtonName, null,
                        new QueueSelectionDialog
                        {
                            UserSelectablePage = page.UserSelectablePageRoute,
                            RestrictRouteToGroup = page.RestrictRouteToGroup,
                            DefaultPage = page.DefaultRoutePage
                        });
                if (page.ExceptionEnabled)
                    yield return new ActionConfiguration("exception", page.ExceptionButtonName, page.ExceptionConfiguration,
                        new CommentsDialog { Mandatory = page.ExceptionCommentsMandatory });
                if (page.DeleteEnabled)
                    yield return new ActionConfiguration("delete", page.DeleteButtonName, null);
                if (page.SaveEnabled)
                    yield return new ActionConfiguration("save", page.SaveButtonName, null);
                if (page.DownloadEnabled)
                    yield return new ActionConfiguration("download", page.DownloadButtonName, null);
                if (page.SplitEnabled)
                    yield return new ActionConfiguration("split", "Split", null);
            }
        }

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

        public IndexingPageDisplay Display => new IndexingPageDisplay
        {
            General = { Badges = { Enabled = Ria.ShowPageBadges } }
        };

        private class ActionConfiguration : IActionConfiguration
        {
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

            public ActionDisplay Display { get; } = new ActionDisplay();

            public IEnumerable<IFrontEnd> Frontends { get; }

            public IEnumerable<IProcessorStage> Stages { get; }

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
                            ActionId = upload.Settings?.ActionId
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
        }
    }
}
