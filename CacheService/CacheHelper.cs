/*
 * Wraps the ASP.NET application cache behind ICache. All instances share one static cache
 * reference, taken once in the static constructor. Items added through it use a 30-minute sliding
 * expiry.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Caching;

namespace CacheService
{
    public class CacheHelper : ICache
    {
        private static Cache _Cache;
        private static object _lockobj;

        static CacheHelper()
        {
            _lockobj = new object();

            if (_Cache == null)
            {
                lock (_lockobj)
                {
                    if (_Cache == null)
                    {
                        _Cache = HttpRuntime.Cache;
                    }
                }
            }
        }

        public void Add(string key, object value)
        {
            // DateTime.MaxValue means there is no absolute expiry, so only the 30-minute sliding
            // window evicts the item, and each read resets that window. Cache.Add keeps any
            // existing entry under the same key rather than replacing it.
            _Cache.Add(key, value, null, DateTime.MaxValue, TimeSpan.FromMinutes(30), System.Web.Caching.CacheItemPriority.High, new CacheItemRemovedCallback(onRemove));
        }

        public void Delete(string key)
        {
            _Cache.Remove(key);
        }

        public object Get(string key)
        {
            // Returns null when the key is absent or its entry was evicted.
            return _Cache.Get(key);
        }

        /// <summary>
        /// The cache calls this as each added entry leaves it, passing the removal reason.
        /// </summary>
        public static void onRemove(string key, object value, CacheItemRemovedReason reason)
        {
            switch (reason)
            {
                case CacheItemRemovedReason.DependencyChanged:
                    break;
                case CacheItemRemovedReason.Expired:
                    break;
                case CacheItemRemovedReason.Removed:
                    break;
                case CacheItemRemovedReason.Underused:
                    break;
                default:
                    break;
            }
        }
    }
}
