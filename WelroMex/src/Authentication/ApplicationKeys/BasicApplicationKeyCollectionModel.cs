/*
 * Holds the application keys that are read from and written to one XML file through a single
 * shared XmlSerializer. Load yields null when the file is absent, and callers then start an empty
 * collection. TryGet looks keys up by id, Add keeps at most one key per user, and Save overwrites
 * the whole file with the current list.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;

namespace WelroMex.Authentication.ApplicationKeys
{
       public class BasicApplicationKeyCollectionModel
        {
                public List<BasicApplicationKeyInstanceModel> Keys { get; set; } = new List<BasicApplicationKeyInstanceModel>();

                private static readonly XmlSerializer _ser = new XmlSerializer(typeof(BasicApplicationKeyCollectionModel));

                public static BasicApplicationKeyCollectionModel Load(string path)
                {
                        if (!File.Exists(path))
                                return null;

                        using (var file = new FileStream(path, FileMode.Open))
                        {
                                var result = _ser.Deserialize(file) as BasicApplicationKeyCollectionModel;
                                return result;
                        }
                }

                public bool TryGet(string keyId, out BasicApplicationKeyInstanceModel key)
                {
                        // Returns the first key whose Id matches, so if ids repeat, later entries
                        // are never found. The out key is null on a miss.
                        return (key = Keys.FirstOrDefault(k => k.Id == keyId)) != null;
                }

                public void Add(BasicApplicationKeyInstanceModel key)
                {
                        // Any key of the same user is dropped first, so adding a key replaces that
                        // user's earlier one.
                        Keys.RemoveAll(model=>model.User == key.User);
                        Keys.Add(key);
                }

                public void Save(string path)
                {
                        using (var file = new FileStream(path, FileMode.Create))
                        {
                                _ser.Serialize(file, this);
                        }
                }
        }
}
