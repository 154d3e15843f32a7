using Microsoft.Extensions.Caching.Memory;

namespace WebPortal.Common.Cache
{
    /// <summary>A thread-safe cache whose entries live for the seconds given after their last use.</summary>
    public class Cache<TKey, TValue>
    {
        private readonly MemoryCache cache = new MemoryCache(new MemoryCacheOptions());

        public void Add(TKey key, TValue value, int expirySeconds)
        {
            cache.Set(key, value, new MemoryCacheEntryOptions { SlidingExpiration = TimeSpan.FromSeconds(expirySeconds) });
        }

        public bool TryGet(TKey key, out TValue value)
        {
            return cache.TryGetValue(key, out value);
        }
    }

    /// <summary>An authorisation code that has been used, kept for as long as it is valid.</summary>
    public class AuthorizationCodeCache
    {
        private static readonly MemoryCache usedCodes = new MemoryCache(new MemoryCacheOptions());
        private readonly string authCode;
        private readonly int validitySeconds;

        public AuthorizationCodeCache(string authCode, int validitySeconds)
        {
            this.authCode = authCode;
            this.validitySeconds = validitySeconds;
        }

        /// <summary>
        /// Records the code's use, once for the portal and once for the application servers'
        /// requests; false when it was already used by the same side.
        /// </summary>
        public static bool Add(AuthorizationCodeCache entry, bool isClientsRequest)
        {
            var key = (isClientsRequest ? "clients:" : "portal:") + entry.authCode;
            lock (usedCodes)
            {
                if (usedCodes.TryGetValue(key, out _))
                    return false;
                usedCodes.Set(key, true, TimeSpan.FromSeconds(Math.Max(1, entry.validitySeconds)));
                return true;
            }
        }
    }
}
