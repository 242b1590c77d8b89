/*
 * Converts admin field definitions between JSON-posted API field models and the platform's field
 * types, and turns posted form values into a permission model. The static constructor builds one
 * AutoMapper instance and one set of JSON settings, and every instance shares them. GenerateFields
 * deserializes a JSON array and maps each field; for image fields it writes the embedded bytes
 * into the image repository and stores the new id on the mapped field. GenerateFieldModels goes
 * the other way, reading those bytes back by id. GeneratePermissionModel is static and uses no
 * repository.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using AutoMapper;
using PriraTor.WebApps.Administration.Fields;
using PriraTor.WebApps.Administration.Infrastructure.Models.Pages;
using WelroMex.API.Administration.Shared.Fields.Converters;
using WelroMex.API.Administration.Shared.Fields.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using IImageField = WelroMex.API.Administration.Shared.Fields.Models.ImageField;
using Field = WelroMex.API.Administration.Shared.Fields.Models.Field;

namespace WelroMex.MVC.Administration.Helpers
{
    public class AdministrationHelper
    {
        /// <summary>
        /// Set once in the static constructor before any static member is touched, then shared by
        /// the static and instance methods alike.
        /// </summary>
        public static IMapper Mapper { get; private set; }

        static AdministrationHelper()
        {
            Mapper = createMapper();

            FieldSerializer = new JsonSerializerSettings
            {
                Converters =
                {
                    new StringEnumConverter(),
                    new FieldModelTypeFactory()
                }
            };
        }

        private static IMapper createMapper()
        {
            return new MapperConfiguration(cfg =>
            {
                cfg.AddProfile<FieldModelProfile>();
                // With this turned off, null source members map to empty destination values
                // instead of null.
                cfg.AllowNullDestinationValues = false;
            }).CreateMapper();
        }

        public AdministrationHelper(IImageFieldRepository imageFieldRepository)
        {
            _imageFieldRepository = imageFieldRepository;
        }

        public static PermissionModel GeneratePermissionModel(NameValueCollection form)
        {
            // A missing form key gives an empty array, so that side yields no entries. Names and
            // permissions pair by index, so each permission array needs at least as many entries
            // as its name array. Parsing runs before the blank filter, so every permission must
            // parse as a PermissionLevel, even on a blank row. Example: names [a, "", a] with
            // levels [L1, L2, L3] give one entry, a with L3.
            string[]
                userNames = form.GetValues("userName") ?? new string[]{},
                userPermissions = form.GetValues("userPermission") ?? new string[]{},
                groupNames = form.GetValues("groupName") ?? new string[]{},
                groupPermissions = form.GetValues("groupPermission") ?? new string[]{};

            // Blank user and group rows are dropped before grouping; for a repeated name the last
            // row wins.
            var users = userNames.Select((s, i) => new KeyValuePair<string, PermissionLevel>(s, (PermissionLevel) Enum.Parse(typeof(PermissionLevel), userPermissions[i])))
                .Where(e => !string.IsNullOrEmpty(e.Key))
                .GroupBy(kvp => kvp.Key)
                .ToDictionary(g => g.Key, g => g.Last().Value);
                
            // Group rows follow the same pairing, parsing and last-wins rules as user rows.
            var groups = groupNames.Select((s, i) => new KeyValuePair<string, PermissionLevel>(s, (PermissionLevel) Enum.Parse(typeof(PermissionLevel), groupPermissions[i])))
                .Where(e => !string.IsNullOrEmpty(e.Key))
                .GroupBy(kvp => kvp.Key)
                .ToDictionary(g => g.Key, g => g.Last().Value);
            
            return new PermissionModel
            {
                AllowedGroups = groups
                    .Select(p => new AllowedGroups
                    {
                        GroupName = p.Key,
                        Permission = p.Value
                    })
                    .ToList(),
                AllowedUsers = users
                .Select(p => new AllowedUsers
                {
                    Permission = p.Value,
                    UserName = p.Key
                })
                .ToList()
            };
        }

        /// <summary>
        /// Assigned in the static constructor. StringEnumConverter lets enums appear as names in
        /// the JSON, and FieldModelTypeFactory takes part in deserializing each Field.
        /// </summary>
        private static readonly JsonSerializerSettings FieldSerializer;

        public IEnumerable<PriraTor.WebApps.Administration.Fields.Field> GenerateFields(string stringValue)
        {
            var fields = JsonConvert.DeserializeObject<Field[]>(stringValue, FieldSerializer);

            var mapped = new List<PriraTor.WebApps.Administration.Fields.Field>();

            // A JSON literal null deserializes to a null array, and in that case the empty list is
            // returned.
            if (fields == null)
            {
                return mapped;
            }
            
            foreach (var field in fields)
            {
                var f = Mapper.Map<PriraTor.WebApps.Administration.Fields.Field>(field);

                // Image bytes are stored only when the incoming model is an API image field and
                // the mapper also produced the platform image field. Any other pairing is added
                // exactly as mapped.
                if (field is IImageField fm)
                {
                    if (f is PriraTor.WebApps.Administration.Fields.ImageField fr)
                    {
                        // Create gives an id for the content type, and the bytes are written
                        // through a stream opened for that id. The using block disposes the stream
                        // before the id is recorded on the field.
                        var id = _imageFieldRepository.Create(fm.Data.ContentType);

                        using (var stream = _imageFieldRepository.Open(id, true))
                        {
                            stream.Write(fm.Data.Bytes, 0, fm.Data.Bytes.Length);
                        }

                        // Stored as a hyphenated GUID string, which mapFieldModels parses back
                        // with Guid.TryParse.
                        fr.ImageId = id.ToString("D");
                    }
                }

                mapped.Add(f);
            }
            
            return mapped;
        }

        /// <summary>
        ///     Maps a collection of Fields to a collection of FieldModels
        /// </summary>
        /// <param name="fields">the collection of Fields to be converted to FieldModels</param>
        /// <returns>FieldModel collection</returns>
        public IEnumerable<Field> GenerateFieldModels(IEnumerable<PriraTor.WebApps.Administration.Fields.Field> fields)
        {
            // The fields first pass through FindFieldConverterDecorator. ToList forces the lazy
            // generateFields iterator here, so every repository read happens during this call and
            // not whenever the caller enumerates.
            return generateFields(new FindFieldConverterDecorator(fields)).ToList();
        }

        private readonly IImageFieldRepository _imageFieldRepository;
        /// <summary>
        /// Lazy iterator: each field is mapped, and filled from the repository if it is an image,
        /// only as it is enumerated.
        /// </summary>
        private IEnumerable<WelroMex.API.Administration.Shared.Fields.Models.Field> generateFields(IEnumerable<PriraTor.WebApps.Administration.Fields.Field> fields)
        {
            foreach (var field in fields)
            {
                var mapped = Mapper.Map<Field>(field);

                mapFieldModels(field, mapped);

                yield return mapped;
            }
        }

        /// <summary>
        /// Only platform image fields get extra work; every other field keeps what the mapper
        /// produced.
        /// </summary>
        private void mapFieldModels(PriraTor.WebApps.Administration.Fields.Field field, Field mapped)
        {
            switch (field)
            {
                case PriraTor.WebApps.Administration.Fields.ImageField fr:
                    // If the image id is null, empty or not a GUID, or the mapped model is not an
                    // API image field, Data stays as the mapper left it.
                    if (mapped is IImageField fm && Guid.TryParse(fr.ImageId, out var id))
                    {
                        var details = _imageFieldRepository.GetDetails(id);

                        // When GetDetails returns null, this image is skipped and nothing is read.
                        if (details != null)
                        {
                            using (var ms = new MemoryStream())
                            {
                                using (var stream = _imageFieldRepository.Open(id, false))
                                {
                                    // The whole stream is copied into memory so the bytes come out
                                    // as one array, paired with the MIME type from the details.
                                    stream.CopyTo(ms);

                                    fm.Data = new WelroMex.API.Util.UriData
                                    {
                                        Bytes = ms.ToArray(),
                                        ContentType = details.Mime
                                    };
                                }
                            }
                        }
                    }
                    break;
            }
        }
    }
}
