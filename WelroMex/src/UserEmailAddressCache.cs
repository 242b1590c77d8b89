/*
 * Caches a user's email address for 60 minutes in a plain list. Lookup takes the first entry for
 * the user name and returns its address while it is under 60 minutes old. Otherwise it removes
 * that entry and returns null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;

namespace WelroMex
{
    public class UserEmailAddressCache
    {
        public List<EmailCacheItem> CacheItems { get; set; }

        public UserEmailAddressCache()
        {
            CacheItems = new List<EmailCacheItem>();
        }

        public void AddEmailToCache(string username, string email)
        {
            // Adding never replaces an older entry, so one user can have several entries. Lookup
            // sees the earliest first and reaches the next one only after the earlier one has
            // expired and been removed.
            var cacheItem = new EmailCacheItem(username, email);
            CacheItems.Add(cacheItem);
        }

        public string GetEmailAddressForUser(string username)
        {
            var cacheItem = CacheItems.FirstOrDefault(e => e.UserName == username);
            if (cacheItem != null)
            {
                if ((DateTime.Now - cacheItem.TimeAdded).TotalMinutes < 60)
                {
                    return cacheItem.EmailAddress;
                }
                else
                {
                    CacheItems.Remove(cacheItem);
                }
            }
            return null;
        }
    }


    public class EmailCacheItem
    {
        public string UserName { get; set; }
        public string EmailAddress { get; set; }
        public DateTime TimeAdded { get; set; }

        public EmailCacheItem(string username, string email)
        {
            UserName = username;
            EmailAddress = email;
            TimeAdded = DateTime.Now;
        }
    }
}
