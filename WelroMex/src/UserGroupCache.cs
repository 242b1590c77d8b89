/*
 * Caches each user's group names for 60 minutes in a plain list. Lookup takes the first exact
 * user-name match and returns its groups while fresh. Once expired, the entry is removed and null
 * is returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;

namespace WelroMex
{
    public class UserGroupCache
    {
        public List<GroupCacheItem> CacheItems { get; set; }

        public UserGroupCache()
        {
            CacheItems = new List<GroupCacheItem>();
        }

        public void AddUserGroupInfoToCache(string username, IEnumerable<string> groups)
        {
            // The sequence is stored by reference, so a lazy sequence is enumerated afresh on each
            // read.
            var cacheItem = new GroupCacheItem(username, groups);
            CacheItems.Add(cacheItem);
        }

        public IEnumerable<string> GetGroupsForUser(string username)
        {
            var cacheItem = CacheItems.FirstOrDefault(e => e.UserName == username);
            if (cacheItem != null)
            {
                // Example: added at 09:00 and read at 09:59 returns the groups. Read at 10:00, it
                // is 60 minutes old, so the entry is removed and null comes back, the same as for
                // a user never cached.
                if ((DateTime.Now - cacheItem.TimeAdded).TotalMinutes < 60)
                {
                    return cacheItem.Groups;
                }
                else
                {
                    CacheItems.Remove(cacheItem);
                }
            }
            return null;
        }
    }


    public class GroupCacheItem
    {
        public string UserName { get; set; }
        public IEnumerable<string> Groups { get; set; }
        public DateTime TimeAdded { get; set; }

        public GroupCacheItem(string username, IEnumerable<string> groups)
        {
            UserName = username;
            Groups = groups;
            TimeAdded = DateTime.Now;
        }
    }
}
