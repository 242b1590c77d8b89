/*
 * Converts application page objects into admin editor view models and writes edited values back
 * onto pages. CreateEditorModelFromPage checks the page's runtime type, hands it to a per-type
 * builder, then copies the fields common to every page. CreateNewEditorModel builds a default page
 * of the requested type, runs it through the same path and marks the result new.
 * UpdateFromEditorModel copies a per-type set of fields, then the common fields, from the model
 * back onto an existing page. The scanner service supplies driver data for WSA pages, and the
 * integration service supplies upload integrations and templates for RIA submit settings; the
 * class keeps no other state.
 */
namespace WelroMex.New_Core.Types.Helpers
{
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using System;

    using WelroMex.Controllers;
    using WelroMex.Interfaces.Services;
    using WelroMex.Models.Administration;
    using WelroMex.Models.Shared.Fields;
    using WelroMex.New_Core.Interfaces.Services;
    using WelroMex.New_Core.Types.Internal;
    using WelroMex.Integrations;
    using System.Collections.Generic;
    using WelroMex.WebAPI.Controllers;
    using WelroMex.Models.Settings.AppPages;

    /// <summary>
    /// Holds only the two injected services, so one instance can serve any number of pages.
    /// </summary>
    public class AdminMvcControllerHelper : IAdminMvcControllerHelper
    {
        private readonly IScannerService _scannerService;

        private readonly IIntegrationService _integrationService;

        public AdminMvcControllerHelper(IScannerService scannerService, IIntegrationService integrationService)
        {
            _scannerService = scannerService;
            _integrationService = integrationService;
        }

        /// <summary>
        /// Each type check is a separate if rather than else-if, so a later matching check
        /// overwrites an earlier one. The builder's result is cast with as, so a TModel that does
        /// not match the page type gives null. For example, an RIAPage with TModel set to
        /// AdminBCGPageModel returns null.
        /// </summary>
        public async Task<TModel> CreateEditorModelFromPage<TPage, TModel>(TPage page, CancellationToken ct)
            where TModel : PageEditorModelBase<TPage>
            where TPage : class, IAppPage
        {
            TModel model = null;
            if (page is MTFPage mtfPage)
            {
                model = GetMtfPageModel(mtfPage) as TModel;
            }
            if (page is RIAPage riaPage)
            {
                model = await GetRiaPageModel(riaPage, ct) as TModel;
            }
            if (page is FAAPage faaPage)
            {
                model = await GetFaaPageModel(faaPage, ct) as TModel;
            }
            if (page is BCGPage bcgPage)
            {
                model = GetBcgPageModel(bcgPage) as TModel;
            }
            if (page is DFAPage dfaPage)
            {
                model = GetDfaPageModel(dfaPage) as TModel;
            }
            if (page is WSAPage wsaPage)
            {
                model = GetWsaPageModel(wsaPage) as TModel;
            }
            
            // Reached for page types with no builder or a failed cast; the common fields are then
            // skipped entirely.
            if (model == null)
            {
                return null;
            }

            // These assignments run after the per-type builder and overwrite any values it set. Id
            // and CurrentId both come from UrlName.
            model.IsNew = false;
            model.Id = page.UrlName;
            model.AuditLogFilePath = page.AuditLogFilePath;
            model.Description = page.Description;
            model.Permissions = page.Permissions;
            model.CurrentId = page.UrlName;
            model.Name = page.PageName;

            return model;
        }

        /// <summary>
        /// Lists every driver the scanner service reports, with each driver's option templates, and
        /// packs them with the page's saved instances into a JSON string for the editor.
        /// </summary>
        private AdminWSAPageModel GetWsaPageModel(WSAPage wsaPage)
        {
            var model = new AdminWSAPageModel
            {
                TempPath = wsaPage.TempPath
            };

            var initModel = new WSAInitModel
            {
                Drivers = _scannerService.GetAvailabeDrivers().Select(
                    d =>
                    {
                        // Options are fetched once per driver and then mapped. Toggle and dropdown
                        // options get their own template models, and any other option type yields
                        // a null element that stays in the array.
                        var options = d.GetAvailableOptions();
                        return new ScannerDriverModel
                        {
                            Name = d.Name,
                            Description = d.Description,
                            Id = d.Id,
                            Template = options.Options.Select<TemplateOption, ScannerDriverSettingTemplateModel>(t =>
                            {
                                switch (t)
                                {
                                    case ToggleOption to:
                                        return new ToggleOptionTemplateModel(to);
                                    case DropdownOption dd:
                                        return new DropDownOptionModel(dd);
                                    default:
                                        return null;
                                }
                            }).ToArray()
                        };
                    }).ToArray(),
                Instance = wsaPage.Instance == null ? (ScannerInstanceModel)null : InstanceToModel(wsaPage.Instance),
                Instances = wsaPage.Instances?.Select(InstanceToModel).ToArray()
            };

            model.InitJson = Newtonsoft.Json.JsonConvert.SerializeObject(initModel, new Newtonsoft.Json.JsonSerializerSettings()
            {
                StringEscapeHandling = Newtonsoft.Json.StringEscapeHandling.EscapeHtml
            });

            // TargetPageId is exposed to the editor under the name Destination.
            model.Destination = wsaPage.TargetPageId;
            model.OpenTarget = wsaPage.OpenTarget;

            return model;
        }

        /// <summary>
        /// Flattens a scanner instance's settings dictionary into id/value pairs. Each value starts
        /// as a string JValue and is replaced by a boolean JValue when it parses as a bool.
        /// </summary>
        private static ScannerInstanceModel InstanceToModel(ScannerInstance instance)
        {
            return new ScannerInstanceModel
            {
                Name = instance.Name,
                Description = instance.Description,
                Configuration = instance.Settings.Select(kvp =>
                {
                    var model = new ScannerInstanceSettingModel
                    {
                        Id = kvp.Key,
                        Value = new Newtonsoft.Json.Linq.JValue(kvp.Value)
                    };
                    // The value is lower-cased before parsing. "True" becomes the boolean true,
                    // while "yes" or "1" stay strings.
                    var isBool = bool.TryParse(kvp.Value.ToLowerInvariant(), out var b);

                    if (isBool)
                    {
                        model.Value = new Newtonsoft.Json.Linq.JValue(b);
                    }
                    return model;
                }).ToArray(),
                Id = instance.Id,
                Endpoint = instance.Address,
                Type = instance.TypeId,
            };
        }

        /// <summary>
        /// Fields uses a deferred Select, so GetModel runs again each time the sequence is
        /// enumerated. Output settings are serialised with camelCase property names.
        /// </summary>
        private AdminDFAPageModel GetDfaPageModel(DFAPage dfaPage)
        {
            return new AdminDFAPageModel
            {
                CreateNewAfterSubmission = dfaPage.CreateNewAfterSubmission,
                SessionDirectory = dfaPage.SessionDirectory,
                Fields = dfaPage.Fields.Select(f => f.GetModel()),
                AvailableFields = dfaPage.AvailableFields,
                OutputSettingsJson = Newtonsoft.Json.JsonConvert.SerializeObject(dfaPage.OutputSettings, new Newtonsoft.Json.JsonSerializerSettings()
                {
                    ContractResolver = new Newtonsoft.Json.Serialization.CamelCasePropertyNamesContractResolver()
                })
            };
        }

        /// <summary>
        /// The page's BarcodeType is exposed as BarcodeFormat. Fields is a deferred projection, as
        /// in the DFA builder.
        /// </summary>
        private AdminBCGPageModel GetBcgPageModel(BCGPage bcgPage)
        {
            return new AdminBCGPageModel
            {
                SearchDropDownFields = bcgPage.SearchDropDownFields,
                GeneratedByField = bcgPage.GeneratedByField,
                AvailableFields = bcgPage.AvailableFields,
                Fields = bcgPage.Fields.Select(f => f.GetModel()),
                OutputFormat = bcgPage.OutputFormat,
                BarcodeFormat = bcgPage.BarcodeType,
                BarcodeColumns = bcgPage.BarcodeColumns,
                BarcodeDpi = bcgPage.BarcodeDpi
            };
        }

        /// <summary>
        /// AutoRefreshPageSeconds is turned into a string here, and UpdateMtfPage parses it back.
        /// The common fields set here are set again with the same values by
        /// CreateEditorModelFromPage.
        /// </summary>
        private static AdminController.AdminMTFPageModel GetMtfPageModel(MTFPage mtfPage)
        {
            AdminController.AdminMTFPageModel model =
                new AdminController.AdminMTFPageModel
                {
                    AuditLogFilePath = mtfPage.AuditLogFilePath,
                    AutoRefreshPageSeconds = mtfPage.AutoRefreshPageSeconds.ToString(),
                    ExcludedFileTypes = mtfPage.ExcludedFileTypes,

                    CurrentId = mtfPage.UrlName,
                    Name = mtfPage.PageName,
                    Description = mtfPage.Description,

                    FoldersToMonitor = mtfPage.FoldersToMonitor.Select(
                        p => new AdminController.AdminMTFFolderModel
                        {
                            DisplayName = p.DisplayName,
                            FolderLocation = p.FolderLocation,
                            FolderName = p.FolderName
                        }).ToArray(),
                    Id = mtfPage.UrlName,
                    Permissions = mtfPage.Permissions,
                    AllowDownloadingFiles = mtfPage.AllowDownloadingFiles
                };

            return model;
        }

        /// <summary>
        /// Everything is built by the AdminFAAPageModel constructor. The method never awaits, so
        /// the task it returns is already complete.
        /// </summary>
        private async Task<AdminFAAPageModel> GetFaaPageModel(FAAPage faaPage, CancellationToken ct)
        {
            return new AdminFAAPageModel(faaPage);
        }

        /// <summary>
        /// Mostly a one-to-one copy of page settings into the editor model. The rejection-comments
        /// flag appears here as EnableExceptionComments.
        /// </summary>
        private async Task<AdminController.AdminRIAPageModel> GetRiaPageModel(RIAPage riaPage, CancellationToken ct)
        {
            return new AdminController.AdminRIAPageModel
            {
                AuditLogFilePath = riaPage.AuditLogFilePath,
                AutoOpenNextFile = riaPage.AutoOpenNextFile,
                AutoOpenNextFileType = riaPage.AutoOpenNextFileType,
                AvailableFields = riaPage.AvailableFields,
                CurrentId = riaPage.UrlName,
                DefaultRoutePage = riaPage.DefaultRoutePage,
                Description = riaPage.Description,
                AvailableDestinationPages = riaPage.GetAvailableDestinationPages().Select(
                    p => new RouteDestinationModel
                    {
                        Id = p.UrlName,
                        Name = p.PageName
                    }).ToList(),
                EnforceFolderSecurity = riaPage.EnforceFolderSecurity,
                ExceptionEnabled = riaPage.ExceptionEnabled,
                ExceptionButtonName = riaPage.ExceptionButtonName,
                RouteEnabled = riaPage.RouteEnabled,
                ShowSummaryByDefault = riaPage.ShowSummaryByDefault,
                ShowHistoryInDetail = riaPage.ShowHistoryInDetail,
                RouteButtonName = riaPage.RouteButtonName,
                Name = riaPage.PageName,
                Id = riaPage.UrlName,
                ExceptionDeleteFileDays = riaPage.ExceptionDeleteFileDays,
                ExceptionDestination = riaPage.ExceptionDestination,
                ExceptionDirectory = riaPage.ExceptionDirectory,
                ExceptionEmailAddress = riaPage.ExceptionEmailAddress,
                ExceptionEmailMaxFileSize = riaPage.ExceptionEmailMaxFileSize,
                ExistingFieldsBasePath = riaPage.ExistingFieldsBasePath,
                KeepFileNameOnOutput = riaPage.KeepFileNameOnOutput,
                ManagerNotificationAddress = riaPage.ManagerNotificationAddress,
                ManagerNotificationDays = riaPage.ManagerNotificationDays,
                PendingDirectory = riaPage.PendingDirectory,
                SubmitDirectory = riaPage.SubmitDirectory,
                Permissions = riaPage.Permissions,
                ReminderNotificationAddress = riaPage.ReminderNotificationAddress,
                ReminderNotificationDays = riaPage.ReminderNotificationDays,
                SubmitButtonName = riaPage.SubmitButtonName,
                SubmitEnabled = riaPage.SubmitEnabled,
                EnableExceptionComments = riaPage.EnableRejectionComments,
                UserSelectablePageRoute = riaPage.UserSelectablePageRoute,
                ExceptionSubFolders = riaPage.ExceptionSubFolders,
                SubmitConfiguraiton = await GetSubmitConfigurationForPage(riaPage, ct, new IntegrationPlaceholderInjector(new Dictionary<string, string>())),
                CustomActionEnabled = riaPage.CustomActionEnabled,
                CustomActionButtonName = riaPage.CustomActionButtonName,
                CustomActionDirectory = riaPage.CustomActionDirectory,
                CustomActionButtonStyle = riaPage.CustomActionButtonStyle,
                CustomActionButtonIcon = riaPage.CustomActionButtonIcon,
                CustomActionSubFolders = riaPage.CustomActionSubFolders
            };
        }

        /// <summary>
        /// Returns null when the page has no submit configuration or its type is neither directory
        /// nor upload. For a directory configuration, the only setting returned is the page's
        /// SubmitSubFolders.
        /// </summary>
        private async Task<SubmitConfigurationModel> GetSubmitConfigurationForPage(RIAPage riaPage, CancellationToken ct, IntegrationPlaceholderInjector injector)
        {
            var config = riaPage.SubmitConfiguration;
            if (config is null)
            {
                return null;
            }

            if (config is DirectoryConfiguration directoryConfig)
            {
                return new DirectorySubmitConfigurationModel()
                {
                    SubmitSubFolders = riaPage.SubmitSubFolders
                };
            }
            
            if (config is UploadConfiguration uploadConfig)
            {
                var clientAuthorisation = null as PriraTor.IntegrationServices.Client.ClientAuthorisation;
                // All integration instances are loaded once. The same array is used to find the
                // selected integration and to build the dropdown list below. SingleOrDefault
                // throws if two instances share the selected id.
                var integrations = (await _integrationService.GetIntegrationInstances(ct)).ToArray();
                var selectedIntegration = integrations.SingleOrDefault(integrationInstace => integrationInstace.Id == uploadConfig.Integration);

                var uploadTemplate = null as UploadSettingTemplate;
                var settingsTemplate = null as UploadDefaultPropertiesTemplate;
                // When the saved integration id matches no instance, uploadTemplate stays null, so
                // the editor gets the integration list but no settings.
                if (selectedIntegration != null)
                {
                    settingsTemplate = await _integrationService.GetUploadDefaultPropertiesTemplate(selectedIntegration, ct, injector, clientAuthorisation, null, null, false);
                    uploadTemplate = new UploadSettingTemplate();
                    // Each template setting takes its saved value by id, or else the template
                    // default. For example, a template setting "x" with default "d" shows "v" if
                    // "v" was saved for "x", and "d" otherwise. Required is always false here.
                    // Upload is null when no template was returned.
                    uploadTemplate.Upload = settingsTemplate?.UploadSettings.Select(s => new ControllerUploadSetting
                    {
                        Id = s.Id,
                        Name = s.DisplayName,
                        Required = false,
                        Value = uploadConfig.Settings.UploadSettings.FirstOrDefault(saved => saved.Id == s.Id)?.Value ?? s.DefaultValue
                    }).ToArray();
                    // The rename setting is taken from the saved configuration whether or not a
                    // template was obtained.
                    uploadTemplate.Global = new UploadGlobalSettingModel
                    {
                        UploadFileName = uploadConfig.Settings.GlobalSettings.Rename
                    };
                    if (settingsTemplate != null)
                    {
                        // For each built-in field, the saved value wins. Without one, the field's
                        // static default is used when DefaultToStaticValue is true, and the empty
                        // string otherwise. Required follows the field's Mandatory flag.
                        uploadTemplate.BuiltIn = settingsTemplate.BuiltInFields.Select(f => new ControllerUploadSetting
                        {
                            Id = f.FieldName,
                            Name = f.FieldName,
                            Required = f.Mandatory.Value,
                            Type = f.SelectedType,
                            Value = uploadConfig.Settings.BuiltInSettings.FirstOrDefault(s => s.Id == f.FieldName)?.Value ?? (f.DefaultToStaticValue.Value ? f.StaticValueDefault : string.Empty)
                        }).ToArray();
                        // Custom settings are passed through as saved, and only when a template
                        // was obtained.
                        uploadTemplate.Custom = uploadConfig.Settings.CustomSettings;
                    }
                }

                // The dropdown lists only integrations whose type is uploadable, though the saved
                // id is returned even if it is not among them. FieldTypes is null when no template
                // was obtained.
                return new UploadSubmitConfigurationModel()
                {
                    Integration = uploadConfig.Integration,
                    Integrations = integrations.Where(i => i.Type.Uploadable).Select(i => new UploadIntegration
                    {
                        Id = i.Id,
                        Name = i.Name,
                        Type = i.Type.DisplayName
                    }).ToArray(),
                    Settings = uploadTemplate,
                    FieldTypes = settingsTemplate?.FieldTypes
                };
            }
            
            return null;
        }

        /// <summary>
        /// Checks TPage against each known page type, builds a default page of that type, and
        /// passes it through CreateEditorModelFromPage with the matching concrete model type. New
        /// RIA and FAA pages therefore trigger the same service calls as existing ones.
        /// </summary>
        public async Task<TModel> CreateNewEditorModel<TPage, TModel>(CancellationToken ct) where TPage : class, IAppPage where TModel : PageEditorModelBase<TPage>
        {
            TModel model = null;
            if (ChildOfType<TPage, MTFPage>())
            {
                model = await CreateEditorModelFromPage<MTFPage, AdminController.AdminMTFPageModel>(new MTFPage(), ct) as TModel;
            }
            if (ChildOfType<TPage, RIAPage>())
            {
                model = await CreateEditorModelFromPage<RIAPage, AdminController.AdminRIAPageModel>(new RIAPage(), ct) as TModel;

                // Adds an empty id/name destination and sorts by name. An empty name sorts ahead
                // of any non-empty one, so the blank choice appears first.
                if (model is AdminController.AdminRIAPageModel riaModel)
                {
                    riaModel.AvailableDestinationPages.Add(new RouteDestinationModel
                    {
                        Id = string.Empty,
                        Name = string.Empty
                    });
                    riaModel.AvailableDestinationPages = riaModel.AvailableDestinationPages
                        .OrderBy(i => i.Name)
                        .ToList();
                }
            }
            if (ChildOfType<TPage, FAAPage>())
            {
                model = await CreateEditorModelFromPage<FAAPage, AdminFAAPageModel>(new FAAPage(), ct) as TModel;

                // Relies on the AdminFAAPageModel constructor leaving AvailableDestinationPages as
                // a non-null list; the blank entry and sort work as in the RIA case.
                if (model is AdminFAAPageModel faaModel)
                {
                    faaModel.AvailableDestinationPages.Add(new RouteDestinationModel
                    {
                        Id = string.Empty,
                        Name = string.Empty
                    });
                    faaModel.AvailableDestinationPages = faaModel.AvailableDestinationPages
                        .OrderBy(i => i.Name)
                        .ToList();
                }
            }
            if (ChildOfType<TPage, BCGPage>())
            {
                model = await CreateEditorModelFromPage<BCGPage, AdminBCGPageModel>(new BCGPage(), ct) as TModel;
            }
            if (ChildOfType<TPage, DFAPage>())
            {
                model = await CreateEditorModelFromPage<DFAPage, AdminDFAPageModel>(new DFAPage(), ct) as TModel;
            }
            if (ChildOfType<TPage, WSAPage>())
            {
                model = await CreateEditorModelFromPage<WSAPage, AdminWSAPageModel>(new WSAPage(), ct) as TModel;
            }

            if (model == null)
            {
                return null;
            }
            // Overrides the IsNew = false set inside CreateEditorModelFromPage.
            model.IsNew = true;
            
            return model;
        }

        /// <summary>
        /// True when TChild is TParent or derives from it. IsSubclassOf does not consider
        /// interfaces, so only class inheritance counts.
        /// </summary>
        private bool ChildOfType<TChild, TParent>() => typeof(TChild) == typeof(TParent) || typeof(TChild).IsSubclassOf(typeof(TParent));

        /// <summary>
        /// The model must be the admin model type matching the page, because it is cast with as
        /// before the per-type update. Page types without a branch here return null and leave the
        /// page unchanged.
        /// </summary>
        public TPage UpdateFromEditorModel<TPage>(PageEditorModelBase<TPage> model, TPage page) where TPage : class, IAppPage
        {
            TPage returnPage = null;

            if (page is MTFPage mtfPage)
            {
                UpdateMtfPage(model as AdminController.AdminMTFPageModel, mtfPage);
                returnPage = mtfPage as TPage;
            }

            if (page is RIAPage riaPage)
            {
                UpdateRiaPage(model as AdminController.AdminRIAPageModel, riaPage);
                returnPage = riaPage as TPage;
            }

            if (page is BCGPage bcgPage)
            {
                UpdateBcgPage(model as AdminBCGPageModel, bcgPage);
                returnPage = bcgPage as TPage;
            }

            if (page is DFAPage dfaPage)
            {
                UpdateDfaPage(model as AdminDFAPageModel, dfaPage);
                returnPage = dfaPage as TPage;
            }

            if (page is WSAPage wsaPage)
            {
                UpdateWsaPage(model as AdminWSAPageModel, wsaPage);
                returnPage = wsaPage as TPage;
            }


            // TPage is constrained to a class, so default(TPage) is null.
            if (returnPage == null)
            {
                return default(TPage);
            }

            
            // The page's UrlName takes the model's Id, so editing the id in the editor renames the
            // page's URL.
            returnPage.UrlName = model.Id;
            returnPage.AuditLogFilePath = model.AuditLogFilePath;
            returnPage.Description = model.Description;
            returnPage.PageName = model.Name;
            returnPage.Permissions = model.Permissions;

            return returnPage;
        }

        /// <summary>
        /// Only these two settings are written back; the page's fields and output settings stay as
        /// they were.
        /// </summary>
        private void UpdateDfaPage(AdminDFAPageModel model, DFAPage page)
        {
            page.CreateNewAfterSubmission = model.CreateNewAfterSubmission;
            page.SessionDirectory = model.SessionDirectory;
        }

        /// <summary>
        /// Only the generated-by field and the search dropdown fields are copied back.
        /// </summary>
        private void UpdateBcgPage(AdminBCGPageModel model, BCGPage page)
        {
            page.GeneratedByField = model.GeneratedByField;
            page.SearchDropDownFields = model.SearchDropDownFields;
        }

        /// <summary>
        /// Only the temp path is copied back to a WSA page.
        /// </summary>
        private void UpdateWsaPage(AdminWSAPageModel model, WSAPage page)
        {
            page.TempPath = model.TempPath;
        }

        private void UpdateRiaPage(AdminController.AdminRIAPageModel model, RIAPage page)
        {
            page.ReminderNotificationAddress = model.ReminderNotificationAddress;
            page.ReminderNotificationDays = model.ReminderNotificationDays;
            page.SubmitButtonName = model.SubmitButtonName;
            page.SubmitEnabled = model.SubmitEnabled;
            page.UserSelectablePageRoute = model.UserSelectablePageRoute;
            page.AutoOpenNextFile = model.AutoOpenNextFile;
            page.AutoOpenNextFileType = model.AutoOpenNextFileType;
            // An empty or null default route falls back to the page's own id. For example, with Id
            // "intake" and DefaultRoutePage "", the page routes to "intake".
            page.DefaultRoutePage = string.IsNullOrEmpty(model.DefaultRoutePage) ? model.Id : model.DefaultRoutePage;

            page.EnforceFolderSecurity = model.EnforceFolderSecurity;
            page.ExceptionDeleteFileDays = model.ExceptionDeleteFileDays;
            page.ExceptionDestination = model.ExceptionDestination;
            page.ExceptionDirectory = model.ExceptionDirectory;
            page.ExceptionEmailAddress = model.ExceptionEmailAddress;
            page.ExceptionEmailMaxFileSize = model.ExceptionEmailMaxFileSize;
            page.ExistingFieldsBasePath = model.ExistingFieldsBasePath;
            page.KeepFileNameOnOutput = model.KeepFileNameOnOutput;
            page.ManagerNotificationAddress = model.ManagerNotificationAddress;
            page.ManagerNotificationDays = model.ManagerNotificationDays;
            page.PendingDirectory = model.PendingDirectory;
            page.ExceptionButtonName = model.ExceptionButtonName;
            page.ShowSummaryByDefault = model.ShowSummaryByDefault;
            page.ShowHistoryInDetail = model.ShowHistoryInDetail;
            page.ExceptionEnabled = model.ExceptionEnabled;
            // Mirrors the name switch in GetRiaPageModel, so the flag makes a round trip
            // unchanged.
            page.EnableRejectionComments = model.EnableExceptionComments;
            page.RouteButtonName = model.RouteButtonName;
            page.RouteEnabled = model.RouteEnabled;
            page.ExceptionSubFolders = model.ExceptionSubFolders;


            page.CustomActionEnabled = model.CustomActionEnabled;
            page.CustomActionButtonName = model.CustomActionButtonName;
            page.CustomActionDirectory = model.CustomActionDirectory;
            page.CustomActionButtonStyle = model.CustomActionButtonStyle;
            page.CustomActionButtonIcon = model.CustomActionButtonIcon;
            page.CustomActionSubFolders = model.CustomActionSubFolders;
        }

        private void UpdateMtfPage(AdminController.AdminMTFPageModel model, MTFPage page)
        {
            // A value that does not parse, such as "" or "abc", leaves the page's current refresh
            // interval in place; "30" sets it to 30.
            if (int.TryParse(model.AutoRefreshPageSeconds, out var seconds))
            {
                page.AutoRefreshPageSeconds = seconds;
            }

            page.ExcludedFileTypes = model.ExcludedFileTypes;

            // The lambda below captures this counter, so folders get DisplayOrder 0, 1, 2, … in
            // model order. ToList enumerates the sequence exactly once, so the numbers stay
            // consecutive.
            var ind = 0;

            // A null folder list keeps the page's existing folders, while an empty list clears
            // them.
            if (model.FoldersToMonitor != null)
            {
                page.FoldersToMonitor = model.FoldersToMonitor.Select(
                    f => new MonitorFolder
                    {
                        DisplayName = f.DisplayName,
                        DisplayOrder = ind++,
                        FolderLocation = f.FolderLocation,
                        FolderName = f.FolderName
                    }).ToList();
            }
            // The common fields are set here and again by UpdateFromEditorModel with the same
            // values.
            page.UrlName = model.Id;
            page.AuditLogFilePath = model.AuditLogFilePath;
            page.Description = model.Description;
            page.PageName = model.Name;
            page.Permissions = model.Permissions;
            page.AllowDownloadingFiles = model.AllowDownloadingFiles;
        }
    }
}
