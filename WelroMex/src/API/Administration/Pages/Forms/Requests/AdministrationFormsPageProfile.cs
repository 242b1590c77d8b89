/*
 * Converts in both directions between the admin API's sectioned forms-page model (FormsPage with
 * Permissions, Display, Sharing, Sessions, Output, Payments and Review) and the flat DFAPage
 * model, using AutoMapper. Going to DFAPage, member rules fill Permissions and OutputSettings, and
 * AfterMap steps then map each remaining section onto the same page object through ctx.Mapper.
 * Going back, most sections are built from the whole DFAPage, and each section map picks the flat
 * members it needs. The private helpers called from the constructor register those section,
 * permission, field and output maps. Custom CSS and email HTML are stored Base64-encoded on the
 * DFAPage side and decoded on the way out, falling back to the raw text when decoding fails.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AutoMapper;
using PriraTor.WebApps.Administration.Infrastructure.Models.Pages;
using PriraTor.WebApps.Administration.Infrastructure.Models.Pages.Forms;
using PriraTor.WebApps.Administration.Infrastructure.Models.Shared;
using PriraTor.WebApps.Util.Encoding;
using WelroMex.API.Administration.Pages.Forms.Models;
using WelroMex.API.Administration.Permissions.Models;
using WelroMex.API.Administration.Shared.Fields.Converters;
using WelroMex.API.Administration.Shared.Fields.Models;
using WelroMex.API.Administration.Shared.Permissions.Models;
using Serilog;
using Destination = WelroMex.API.Administration.Pages.Forms.Models.Destination;
using DFAField = PriraTor.WebApps.Administration.Fields.Field;
using Field = WelroMex.API.Administration.Shared.Fields.Models.Field;

namespace WelroMex.API.Administration.Pages.Forms.Requests
{
    /// <summary>
    /// AutoMapper profile; its maps are used through a mapper built from it, and the lambdas below
    /// capture this instance for its logger and encoder.
    /// </summary>
    internal class AdministrationFormsPageProfile : Profile
    {
        /// <summary>
        /// Receives the Base64 fallback warnings and the verbose trace of links dropped in
        /// mergeLinks.
        /// </summary>
        private readonly ILogger _logger = Log.ForContext<AdministrationFormsPageProfile>();
        /// <summary>
        /// One helper per profile instance, shared by every encode and decode transform registered
        /// below.
        /// </summary>
        private readonly EncodingHelper _encodingHelper = new EncodingHelper();

        /// <summary>
        /// Built once per process from FieldModelProfile; the field maps in mapFields hand the
        /// whole conversion to it, so field rules are not configured in this profile.
        /// </summary>
        private static readonly IMapper FieldMapper = new MapperConfiguration(expression =>
            expression.AddProfile<FieldModelProfile>()).CreateMapper();
        

        public AdministrationFormsPageProfile()
        {
            // MemberList.Source makes configuration validation check FormsPage members rather than
            // DFAPage members. After member mapping, the AfterMap steps run in order: they copy
            // RequiresAuthentication from the permissions section onto the page, then map Sharing,
            // Display, Sessions and Review onto the same page and Payments into the page's
            // existing Payments object.
            CreateMap<FormsPage, DFAPage>(MemberList.Source)
                .ForMember(page => page.Permissions, cfg =>
                {
                    // Uses the ConvertUsing map in mapPermissions, which builds a new
                    // PermissionModel; RequiresAuthentication is not part of that conversion,
                    // which is why an AfterMap copies it.
                    cfg.MapFrom(page => page.Permissions);
                })
                .ForMember(page => page.OutputSettings, cfg =>
                {
                    // Uses the Output to OutputSettings map from mapOutput, which renames
                    // Destinations to Outputs.
                    cfg.MapFrom(page => page.Output);
                })
                .AfterMap((page, dfaPage) => { dfaPage.RequiresAuthentication = page.Permissions.RequiresAuthentication; })
                .AfterMap((page, dfaPage, ctx) => { ctx.Mapper.Map(page.Sharing, dfaPage); })
                .AfterMap((page, dfaPage, ctx) => { ctx.Mapper.Map(page.Display, dfaPage); })
                .AfterMap((page, dfaPage, ctx) => { ctx.Mapper.Map(page.Sessions, dfaPage); })
                .AfterMap((page, dfaPage, ctx) => { ctx.Mapper.Map(page.Payments, dfaPage.Payments); })
                .AfterMap((page, dfaPage, ctx) => { ctx.Mapper.Map(page.Review, dfaPage); });
            
            // Reverse direction, validated against FormsPage members. The closing AfterMap runs
            // after the Permissions converter has built a fresh Permissions object, and writes the
            // page-level RequiresAuthentication flag back into it.
            CreateMap<DFAPage, FormsPage>(MemberList.Destination)
                .ForMember(model => model.Fields, cfg =>
                {
                    // Fields are wrapped in the library's FindFieldConverterDecorator before being
                    // mapped to the Fields member.
                    cfg.MapFrom(page => new global::PriraTor.WebApps.Administration.Fields.FindFieldConverterDecorator(page.Fields));
                })
                .ForMember(model => model.Permissions, cfg =>
                {
                    cfg.MapFrom(page => page.Permissions);
                })
                .ForMember(model => model.Display, cfg =>
                {
                    // Passing the whole page lets the DFAPage to Display map read Generate and
                    // Styling values from the flat members. Output, Sharing, Sessions and Review
                    // use the same pattern.
                    cfg.MapFrom(page => page);
                })
                .ForMember(model => model.Output, cfg =>
                {
                    cfg.MapFrom(page => page);
                })
                .ForMember(model => model.Sharing, cfg =>
                {
                    cfg.MapFrom(page => page);
                })
                .ForMember(model => model.Sessions, cfg =>
                {
                    cfg.MapFrom(page => page);
                })
                .ForMember(model => model.Payments, cfg =>
                {
                    cfg.MapFrom(page => page.Payments);
                })
                .ForMember(page => page.Review, cfg =>
                {
                    cfg.MapFrom(page => page);
                })
                .AfterMap((dfaPage, page) => { page.Permissions.RequiresAuthentication = dfaPage.RequiresAuthentication; });

            // Registers the section, permission and field maps that the two top-level maps reach
            // through MapFrom and ctx.Mapper.
            mapPermissions();
            mapDisplay();
            mapSharing();
            mapSessions();
            mapOutput();
            mapFields();
            mapPayments();
            mapReview();
        }

        private void mapReview()
        {
            // Review.Enabled goes to ReviewEnabled. The page's own Enabled is ignored so that
            // mapping a Review onto an existing page does not also overwrite Enabled by name
            // matching.
            CreateMap<Review, DFAPage>()
                .ForMember(page => page.ReviewEnabled, expression =>
                {
                    expression.MapFrom(review => review.Enabled);
                })
                .ForMember(page => page.Enabled, expression =>
                {
                    expression.Ignore();
                });

            // Reverse of the rename above, so Review.Enabled reflects ReviewEnabled rather than
            // the page's Enabled flag.
            CreateMap<DFAPage, Review>()
                .ForMember(review => review.Enabled, expression =>
                {
                    expression.MapFrom(page => page.ReviewEnabled);
                });
        }

        private void mapPayments()
        {
            // The forward AfterMap maps into dfaPage.Payments in place, so this pair maps members
            // by matching names, with no renames.
            CreateMap<PaymentsSettings, Models.Payments>(MemberList.Destination);
            CreateMap<Models.Payments, PaymentsSettings>(MemberList.Source);
            
            // A provider setting's Values become the API value's Value. The explicit ForMember
            // after ReverseMap is needed because the names differ and would not match on their
            // own.
            CreateMap<global::PriraTor.WebApps.Administration.Payments.ProviderSetting, WelroMex.API.Administration.Payments.Models.SettingValue>()
                .ForMember(value => value.Value, expression =>
                {
                    expression.MapFrom(setting => setting.Values);
                })
                .ReverseMap()
                .ForMember(setting => setting.Values, expression =>
                {
                    expression.MapFrom(value => value.Value);
                });
        }

        private void mapOutput()
        {
            // Builds the API Output section from the page's nested OutputSettings, renaming
            // Outputs to Destinations.
            CreateMap<DFAPage, Output>(MemberList.Destination)
                .ForMember(output => output.Artefacts, cfg =>
                {
                    cfg.MapFrom(page => page.OutputSettings.Artefacts);
                })
                .ForMember(output => output.Destinations, cfg =>
                {
                    cfg.MapFrom(page => page.OutputSettings.Outputs);
                });

            // Places the whole Output into OutputSettings, converted by the map registered next.
            CreateMap<Output, DFAPage>(MemberList.Source)
                .ForMember(page => page.OutputSettings, cfg =>
                {
                    cfg.MapFrom(output => output);
                });

            CreateMap<Output, global::PriraTor.WebApps.Administration.Infrastructure.Models.Pages.Forms.OutputSettings>(MemberList.Source)
                .ForMember(page => page.Artefacts, cfg =>
                {
                    cfg.MapFrom(output => output.Artefacts);
                })
                .ForMember(page => page.Outputs, cfg =>
                {
                    cfg.MapFrom(output => output.Destinations);
                })
                ;
        
            // The derived artefact, destination and output-item maps below use IncludeBase to
            // inherit the member rules of these base pairs.
            CreateMap<ArtefactConfiguration, Generated>()
                .ReverseMap();
            // PDF options are renamed here: AttachmentAppendix becomes AppendAttachments and
            // IncludeUnmatchedMetadata becomes AppendUnmatchedMetadata. The next map reverses
            // both.
            CreateMap<PdfArtefactConfiguration, PdfGeneratorModel>()
                .IncludeBase<ArtefactConfiguration, Generated>()
                .ForMember(model => model.AppendAttachments, expression =>
                {
                    expression.MapFrom(configuration => configuration.AttachmentAppendix);
                })
                .ForMember(model => model.AppendUnmatchedMetadata, expression =>
                {
                    expression.MapFrom(configuration => configuration.IncludeUnmatchedMetadata);
                });

            CreateMap<PdfGeneratorModel, PdfArtefactConfiguration>()
                .IncludeBase<Generated, ArtefactConfiguration>()
                .ForMember(model => model.AttachmentAppendix, expression =>
                {
                    expression.MapFrom(configuration => configuration.AppendAttachments);
                })
                .ForMember(configuration => configuration.IncludeUnmatchedMetadata, expression =>
                {
                    expression.MapFrom(model => model.AppendUnmatchedMetadata);
                });

            CreateMap<OutputConfiguration, Destination>()
                .ReverseMap();
            
            CreateMap<FilesystemOutputConfiguration, FilesystemDestination>()
                .IncludeBase<OutputConfiguration, Destination>();
            CreateMap<FilesystemDestination, FilesystemOutputConfiguration> ()
                .IncludeBase<Destination, OutputConfiguration>();

            CreateMap<DispatchOutputConfiguration, DispatchDesination>()
                .IncludeBase<OutputConfiguration, Destination>();
            CreateMap<DispatchDesination, DispatchOutputConfiguration>()
                .IncludeBase<Destination, OutputConfiguration>();
            
            // Email destinations carry HtmlContent, which the transform decodes from Base64 on its
            // way to the API model.
            CreateMap<EmailOutputConfiguration, EmailDesination>()
                .IncludeBase<OutputConfiguration, Destination>()
                .ForMember(model => model.HtmlContent, expression =>
                {
                    // Uses TryReadFromBase64, so a stored value that is not valid Base64 is passed
                    // through unchanged.
                    expression.AddTransform(val => TryReadFromBase64(val));
                });
            CreateMap<EmailDesination, EmailOutputConfiguration>()
                .IncludeBase<Destination, OutputConfiguration>()
                .ForMember(model => model.HtmlContent, expression =>
                {
                    // Encodes the HTML to Base64 before it is stored, matching the decode
                    // transform above.
                    expression.AddTransform(val => _encodingHelper.ToBase64(val));
                });

            CreateMap<OutputFileItem, OutputItem>().ReverseMap();
            // On the artefact item model, AttachmentMetadata is wrapped in a BoolAsString; a value
            // of true becomes a BoolAsString whose Value is true.
            CreateMap<ArtefactOutputFileItem, ArtefactOutputItem>()
                .IncludeBase<OutputFileItem, OutputItem>()
                .ForMember(model => model.AttachmentMetadata, cfg =>
                {
                    cfg.MapFrom(config => new BoolAsString {Value = config.AttachmentMetadata});
                });
            CreateMap<ArtefactOutputItem, ArtefactOutputFileItem>()
                .IncludeBase<OutputItem, OutputFileItem>()
                .ForMember(model => model.AttachmentMetadata, cfg =>
                {
                    // Unwraps the BoolAsString back to its Value.
                    cfg.MapFrom(config => config.AttachmentMetadata.Value);
                });
            
            CreateMap<BundleOutputFileItem, BundleOutputItem>()
                .IncludeBase<OutputFileItem, OutputItem>();
            CreateMap<BundleOutputItem, BundleOutputFileItem>()
                .IncludeBase<OutputItem, OutputFileItem>();
            
            CreateMap<MetadataOutputFileItem, MetadataOutputItem>()
                .IncludeBase<OutputFileItem, OutputItem>();
            CreateMap<MetadataOutputItem, MetadataOutputFileItem>()
                .IncludeBase<OutputItem, OutputFileItem>();

        }

        private void mapDisplay()
        {
            // Kept in a variable so the Styling rule can be added to this same map further down.
            var displayMap = CreateMap<DFAPage, Display>(MemberList.Destination)
                .ForMember(display => display.Generate, expression =>
                {
                    expression.MapFrom(page => page);
                });

            // Generate is mapped onto the same page in an AfterMap. The Styling AfterMap added
            // below runs after it, because AfterMap steps run in the order they were added.
            var displayReverseMap = CreateMap<Display, DFAPage>(MemberList.Source)
                .AfterMap((display, page, ctx) => { ctx.Mapper.Map(display.Generate, page); });

            // NewFormOnSubmit on Generate corresponds to CreateNewAfterSubmission on the page. The
            // next map reverses this.
            CreateMap<Generate, DFAPage>(MemberList.Source)
                .ForMember(page => page.CreateNewAfterSubmission, expression =>
                {
                    expression.MapFrom(generate => generate.NewFormOnSubmit);
                });

            CreateMap<DFAPage, Generate>(MemberList.Destination)
                .ForMember(generate => generate.NewFormOnSubmit, expression =>
                {
                    expression.MapFrom(page => page.CreateNewAfterSubmission);
                });


            // The Styling rules are added to the same Display/DFAPage maps that hold the
            // Generate rules above. Both the Generate and Styling members need a rule in the maps that
            // actually take effect, so a change to one pair must be checked against the other.
            displayMap
                .ForMember(display => display.Styling, expression =>
                {
                    expression.MapFrom(page => page);
                });

            displayReverseMap
                .AfterMap((display, page, ctx) => { ctx.Mapper.Map(display.Styling, page); });
            
            // CSS is Base64-encoded when stored on the page.
            CreateMap<Styling, DFAPage>(MemberList.Source)
                .ForMember(page => page.CustomCss, expression =>
                {
                    expression.AddTransform(val => _encodingHelper.ToBase64(val));
                });
            // Decoding goes through TryReadFromBase64, so stored CSS that cannot be decoded is
            // returned as it is instead of failing the mapping.
            CreateMap<DFAPage, Styling>(MemberList.Destination)
                .ForMember(styling => styling.CustomCss, expression =>
                {
                    expression.AddTransform(val => TryReadFromBase64(val));
                });
        }

        private void mapFields()
        {
            // ConvertUsing gives the whole conversion to the static FieldMapper, so this profile's
            // resolution context and maps take no part in it.
            CreateMap<DFAField, Field>().ConvertUsing(field => FieldMapper.Map<Field>(field));
            CreateMap<Field, DFAField>().ConvertUsing(field => FieldMapper.Map<DFAField>(field));
        }

        private void mapPermissions()
        {
            // Principals of type "role" go to AllowedGroups and those of type "user" go to
            // AllowedUsers; any other type is dropped. Granted Users become FormEdit, granted
            // Managers become Template, and any entry with Grant false becomes Quarantine. Users
            // come before Managers. For example, a Managers entry for role "r1" with Grant false
            // gives an AllowedGroups entry r1 with the Quarantine level.
            CreateMap<Models.Permissions, PermissionModel>().ConvertUsing((permissions, model, ctx) =>
            {
                return new PermissionModel()
                {
                    AllowedGroups = permissions.Users.Where(permission => permission.Principal.Type == "role")
                        .Select(permission => new AllowedGroups
                        {
                            GroupName = permission.Principal.Id,
                            Permission = permission.Grant ? PermissionLevel.FormEdit : PermissionLevel.Quarantine,
                        }).Concat(permissions.Managers.Where(permission => permission.Principal.Type == "role").Select(permission =>
                            new AllowedGroups()
                            {
                                GroupName = permission.Principal.Id,
                                Permission = permission.Grant ? PermissionLevel.Template : PermissionLevel.Quarantine,
                            })).ToList(),
                    AllowedUsers = permissions.Users.Where(permission => permission.Principal.Type == "user")
                        .Select(permission => new AllowedUsers
                        {
                            UserName = permission.Principal.Id,
                            Permission = permission.Grant ? PermissionLevel.FormEdit : PermissionLevel.Quarantine,
                        }).Concat(permissions.Managers.Where(permission => permission.Principal.Type == "user").Select(permission =>
                            new AllowedUsers()
                            {
                                UserName = permission.Principal.Id,
                                Permission = permission.Grant ? PermissionLevel.Template : PermissionLevel.Quarantine,
                            })).ToList()
                };
            });
            
            // Copies Allow into Grant, and Type, Agent and Name into the principal, with Agent
            // becoming Id. An existing destination is filled in place when the caller provides
            // one.
            CreateMap<global::PriraTor.WebApps.Administration.Infrastructure.Models.Shared.Permission, WelroMex.API.Administration.Shared.Permissions.Models.Permission>().ConvertUsing((permission, model, ctx) =>
            {
                model = model ?? new WelroMex.API.Administration.Shared.Permissions.Models.Permission();
                model.Grant = permission.Allow;
                model.Principal = new AuthorizationEntryModel()
                {
                    Type = permission.Type,
                    Id = permission.Agent,
                    Name = permission.Name
                };
                return model;
            });

            CreateMap<WelroMex.API.Administration.Shared.Permissions.Models.Permission, global::PriraTor.WebApps.Administration.Infrastructure.Models.Shared.Permission>()
                .ConvertUsing((model, permission, ctx) =>
            {
                // Mirror of the converter above, taking Agent from Principal.Id; it reuses the
                // destination object when one is supplied.
                permission = permission ?? new global::PriraTor.WebApps.Administration.Infrastructure.Models.Shared.Permission();
                permission.Allow = model.Grant;
                permission.Type = model.Principal.Type;
                permission.Agent = model.Principal.Id;
                permission.Name = model.Principal.Name;
                return permission;
            });
            
            // Template entries become Managers with Grant true. FormEdit and Quarantine entries
            // become Users, with Grant true only for FormEdit. Other levels are dropped. The
            // principal's Name is set to its Id. Tracing the earlier example, r1 at Quarantine
            // comes back as a Users entry with Grant false.
            CreateMap<PermissionModel, Models.Permissions>().ConvertUsing((model, permissions, ctx) =>
            {
                return new Models.Permissions()
                {
                    Managers = model.AllowedGroups.Where(p => p.Permission == PermissionLevel.Template).Select(g =>
                        new WelroMex.API.Administration.Shared.Permissions.Models.Permission()
                            {Grant = true, Principal = new AuthorizationEntryModel() {Id = g.GroupName, Name = g.GroupName, Type = "role"}}).Concat(
                        model.AllowedUsers.Where(p => p.Permission == PermissionLevel.Template).Select(u =>
                            new WelroMex.API.Administration.Shared.Permissions.Models.Permission()
                                {Grant = true, Principal = new AuthorizationEntryModel() {Id = u.UserName, Name = u.UserName, Type = "user"}})).ToArray(),
                    Users = model.AllowedGroups.Where(p => p.Permission == PermissionLevel.FormEdit || p.Permission == PermissionLevel.Quarantine).Select(g =>
                        new WelroMex.API.Administration.Shared.Permissions.Models.Permission()
                            {Grant = g.Permission == PermissionLevel.FormEdit, Principal = new AuthorizationEntryModel() {Id = g.GroupName, Name = g.GroupName, Type = "role"}}).Concat(
                        model.AllowedUsers.Where(p => p.Permission == PermissionLevel.FormEdit || p.Permission == PermissionLevel.Quarantine).Select(u =>
                            new WelroMex.API.Administration.Shared.Permissions.Models.Permission()
                                {Grant = u.Permission == PermissionLevel.FormEdit, Principal = new AuthorizationEntryModel() {Id = u.UserName, Name = u.UserName, Type = "user"}})).ToArray(),
                };
            });
        }

        private void mapSharing()
        {
            // Page links become API links through the SharingLink to Link map, which decodes their
            // CSS.
            CreateMap<DFAPage, Sharing>(MemberList.Destination)
                .ForMember(sharing => sharing.Links, expression =>
                {
                    expression.MapFrom(page => page.Links);
                });

            CreateMap<Sharing, DFAPage>(MemberList.Source)
                .ForMember(page => page.Links, expression =>
                {
                    // Incoming links are merged with the page's current links in mergeLinks, not
                    // assigned directly.
                    expression.MapFrom((sharing, page, list, ctx) => mergeLinks(ctx, sharing, page));
                });
            
            // The API link's CSS is Base64-encoded when converted to a stored SharingLink.
            CreateMap<Link, SharingLink>(MemberList.Source)
                .ForMember(l => l.CustomCss, expression =>
                {
                    expression.AddTransform(val => _encodingHelper.ToBase64(val));
                });
            
            CreateMap<SharingLink, Link>(MemberList.Destination)
                .ForMember(l => l.CustomCss, expression =>
                {
                    expression.AddTransform(val => TryReadFromBase64(val));
                });


        }

        /// <summary>
        /// Decodes a Base64 string. On any exception it logs a warning and returns the input
        /// unchanged. The warning includes neither the value nor the exception.
        /// </summary>
        private string TryReadFromBase64(string value)
        {
            try
            {
                return _encodingHelper.FromBase64(value);
            }
            catch (Exception e)
            {
                _logger.Warning("Failed to read input value value as Base64, falling back to original value.");
                return value;
            }
        }

        private void mapSessions()
        {
            CreateMap<DFAPage, Sessions>(MemberList.Destination)
                .ForMember(sessions => sessions.EnableSaving, cfg =>
                {
                    cfg.MapFrom(page => page.EnableSaving);
                })
                .ForMember(sessions => sessions.Retention, cfg =>
                {
                    cfg.MapFrom(page => page.SessionRetention);
                })
                .ForMember(sessions => sessions.Contact, cfg => { cfg.MapFrom(page => page); });

            // A null Retention is stored as 0. Contact is then mapped onto the same page in an
            // AfterMap, which sets EmailAddress from UpdateEmailFrom.
            CreateMap<Sessions, DFAPage>(MemberList.Source)
                .ForMember(page => page.EnableSaving, cfg =>
                {
                    cfg.MapFrom(sessions => sessions.EnableSaving);
                })
                .ForMember(page => page.SessionRetention, cfg =>
                {
                    cfg.MapFrom(sessions => sessions.Retention ?? 0);
                })
                .AfterMap((sessions, page, ctx) => { ctx.Mapper.Map(sessions.Contact, page); });
            
            // The page's EmailAddress is exposed as UpdateEmailFrom on the contact section.
            CreateMap<DFAPage, Contact>(MemberList.Destination)
                .ForMember(contact => contact.UpdateEmailFrom, cfg =>
                {
                    cfg.MapFrom(page => page.EmailAddress);
                });
            CreateMap<Contact, DFAPage>(MemberList.Source)
                .ForMember(page => page.EmailAddress, cfg =>
                {
                    cfg.MapFrom(contact => contact.UpdateEmailFrom);
                });
        }

        /// <summary>
        /// Builds the page's new link list. The first loop keeps the page's existing order: it
        /// replaces each existing link with the incoming link that has the same Id and drops any
        /// existing link with no match. The second loop appends the incoming links not yet added.
        /// Example: existing [A, B] and incoming [B, N] with N's Id empty gives [B, N], with A
        /// dropped and logged and N given a new Guid.
        /// </summary>
        private IEnumerable<SharingLink> mergeLinks(ResolutionContext ctx, Sharing sharing, DFAPage page)
        {
            // This mapping uses the Link to SharingLink map, so the merged links already have
            // Base64-encoded CSS.
            var links = ctx.Mapper.Map<SharingLink[]>(sharing.Links);
            var newList = new List<SharingLink>();
            foreach (var existingLink in page.Links)
            {
                // When several incoming links share an existing Id, only the first is used here;
                // the others are appended by the second loop.
                var link = links.FirstOrDefault(i => i.Id == existingLink.Id);
                if (link == null)
                {
                    _logger.Verbose("Link {id} removed from list", existingLink.Id);
                    continue;
                }

                newList.Add(link);
            }

            foreach (var link in links)
            {
                // The links added in the first loop are the same instances as those in the
                // incoming array, so Contains finds them and they are not added twice.
                if (!newList.Contains(link))
                {
                    if (link.Id == Guid.Empty)
                    {
                        // A new link arriving without an Id gets one here, so later merges can
                        // match it by Id.
                        link.Id = Guid.NewGuid();
                    }

                    newList.Add(link);
                }
            }

            return newList;
        }
    }
}
