/*
 * Manages application keys stored in App_Data/ApplicationKeys.xml under the web root. The
 * constructor loads the collection once, or starts an empty one when the file is missing. From
 * then on the instance works on that in-memory list. Create and Delete change the list and then
 * rewrite the whole file straight away.
 */
using System;
using System.Linq;
using PriraTor.WebApps.Authentication;
using System.Web.Hosting;
using System.Security.Principal;
using System.Xml.Serialization;

namespace WelroMex.Authentication.ApplicationKeys
{
       internal class BasicApplicationKeyManagerService : IApplicationKeyManagerService
        {
                private static readonly string XmlPath = HostingEnvironment.MapPath("~/App_Data/ApplicationKeys.xml");
                private readonly BasicApplicationKeyCollectionModel _keys;

                public BasicApplicationKeyManagerService()
                {
                        _keys = BasicApplicationKeyCollectionModel.Load(XmlPath) ?? new BasicApplicationKeyCollectionModel();
                }

                public IQueryable<IApplicationKey> GetKeys()
                {
                        // Projects the in-memory list into new key objects at call time. The
                        // queryable therefore runs in memory, not against a database.
                        return _keys.Keys.Select(MapKey).AsQueryable();
                }

                private BasicApplicationKey MapKey(BasicApplicationKeyInstanceModel model)
                {
                        // Every key gets the same fixed display name, and the creation time is not
                        // carried over.
                        return new BasicApplicationKey
                        {
                                User = model.User,
                                Enabled = model.Enabled,
                                Id = model.Id,
                                Name = "Global Application",
                        };
                }

                public IApplicationKey Create(IPrincipal user)
                {
                        // Format "N" gives the new GUID as 32 hexadecimal digits with no hyphens
                        // or braces.
                        var instance = new BasicApplicationKeyInstanceModel
                        {
                                User = user.Identity.Name,
                                Id = Guid.NewGuid().ToString("N"),
                                Enabled = true,
                                Created = DateTime.UtcNow,
                        };

                        // The user's existing keys are removed before Add, so each user holds at
                        // most one key and creating a key invalidates the previous one.
                        _keys.Keys.RemoveAll(k => k.User == user.Identity.Name);

                        _keys.Add(instance);
                        _keys.Save(XmlPath);

                        return MapKey(instance);
                }

                public void Delete(string key)
                {
                        // An id that matches no key leaves the list unchanged, but the file is
                        // still rewritten.
                        _keys.Keys.RemoveAll(k => k.Id == key);
                        _keys.Save(XmlPath);
                }

                private class BasicApplicationKey : IApplicationKey
                {
                        public string User { get; set; }

                        public string Name { get; set; }

                        public string Id { get; set; }

                        public bool Enabled { get; set; }
                }
        }
}
