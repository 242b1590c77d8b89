/*
 * Stores application keys in one XML file under App_Data and serves them as IApplicationKey
 * values. The service loads the whole collection once when constructed, answers reads from memory,
 * and after each create or delete rewrites the file in full. BasicApplicationKeyCollectionModel
 * handles the XML serialization, BasicApplicationKeyInstanceModel is the stored record, and MapKey
 * turns records into the private BasicApplicationKey returned to callers.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Principal;
using System.Web.Hosting;

namespace WelroMex.New_Business.Services
{
    internal class BasicApplicationKeyManagerService : IApplicationKeyManagerService
    {
        /// <summary>
        /// Resolved once per process; all instances share this file.
        /// </summary>
        private static readonly string XmlPath = HostingEnvironment.MapPath("~/App_Data/ApplicationKeys.xml");

        private class BasicApplicationKey : IApplicationKey
        {
            public string User { get; set; }

            public string Name { get; set; }

            public string Id { get; set; }

            public bool Enabled { get; set; }
        }

        private readonly BasicApplicationKeyCollectionModel _keys;
        
        public BasicApplicationKeyManagerService()
        {
            // Load gives null when no file exists, so a first run starts from an empty collection.
            _keys = BasicApplicationKeyCollectionModel.Load(XmlPath) ?? new BasicApplicationKeyCollectionModel();
        }

        public IQueryable<IApplicationKey> GetKeys()
        {
            return _keys.Keys.Select(MapKey).AsQueryable();
        }

        /// <summary>
        /// The stored record has no name, so every key gets the same fixed label.
        /// </summary>
        private BasicApplicationKey MapKey(BasicApplicationKeyInstanceModel model)
        {
            return new BasicApplicationKey
            {
                User = model.User,
                Enabled = model.Enabled,
                Id = model.Id,
                Name = "Global Application"
            };
        }

        public IApplicationKey Create(IPrincipal user)
        {
            // The id is a GUID in "N" format: 32 hex digits with no hyphens.
            var key = new BasicApplicationKeyInstanceModel()
            {
                User = user.Identity.Name,
                Id = Guid.NewGuid().ToString("N"),
                Enabled = true,
                Created = DateTime.UtcNow
            };

            // Dropping the user's earlier key first means each user holds at most one key, and
            // creating again replaces it.
            _keys.Keys.RemoveAll(k => k.User == user.Identity.Name);
            _keys.Add(key);
            _keys.Save(XmlPath);
            return MapKey(key);
        }

        public void Delete(string key)
        {
            // An unknown id removes nothing, yet the file is still rewritten.
            _keys.Keys.RemoveAll(k => k.Id == key);
            _keys.Save(XmlPath);
        }
    }

    public class BasicApplicationKeyCollectionModel
    {
        private static readonly global::System.Xml.Serialization.XmlSerializer _ser = new global::System.Xml.Serialization.XmlSerializer(typeof(BasicApplicationKeyCollectionModel));

        public static BasicApplicationKeyCollectionModel Load(string path)
        {
            if (!File.Exists(path))
            {
                return null;
            }

            using (var stream = new FileStream(path, FileMode.Open))
            {
                return (BasicApplicationKeyCollectionModel)_ser.Deserialize(stream);
            }
        }

        public bool TryGet(string keyId, out BasicApplicationKeyInstanceModel key)
        {
            // On no match, key is null and the result is false.
            return (key = Keys.FirstOrDefault(k => k.Id == keyId)) != null;
        }

        public void Add(BasicApplicationKeyInstanceModel key)
        {
            Keys.RemoveAll(model => model.User == key.User);
            Keys.Add(key);
        }

        public void Save(string path)
        {
            // FileMode.Create truncates any existing file, so each save replaces the whole
            // document.
            using (var stream = new FileStream(path, FileMode.Create))
            {
                _ser.Serialize(stream, this);
            }
        }

        public global::System.Collections.Generic.List<BasicApplicationKeyInstanceModel> Keys { get; set; } = new global::System.Collections.Generic.List<BasicApplicationKeyInstanceModel>();
    }

    public class BasicApplicationKeyInstanceModel
    {
        public string Id { get; set; }

        public string User { get; set; }

        public bool Enabled { get; set; }

        public DateTime Created { get; set; }
    }
}
