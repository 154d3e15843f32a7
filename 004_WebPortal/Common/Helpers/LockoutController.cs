using System;
using System.Collections.Concurrent;

namespace WebPortal.Common.Helpers
{
    /// <summary>
    /// Locks an account out of the portal after the number of failed sign-ins in a row that the
    /// lockout settings allow ([Lockout] maxfailedattempts of lockoutsettings.ini; 0 never locks).
    /// A locked account stays locked until the portal restarts.
    /// </summary>
    public class LockoutController
    {
        private static readonly ConcurrentDictionary<string, int> failures = new ConcurrentDictionary<string, int>(StringComparer.OrdinalIgnoreCase);
        private readonly string domainLogin;

        public LockoutController(string username, string domainLogin)
        {
            this.domainLogin = string.IsNullOrEmpty(domainLogin) ? username : domainLogin;
        }

        /// <summary>
        /// Counts the attempt and tells whether the account is locked: a failed one adds to the
        /// failures, a valid one clears them unless the account is already locked.
        /// </summary>
        public bool IsAccountLocked(bool wasAttemptValid)
        {
            int.TryParse(Api.LockoutSettings.Load().Values["Lockout"]?["maxfailedattempts"], out var maxFailedAttempts);
            if (maxFailedAttempts <= 0)
                return false;
            var count = failures.GetOrAdd(domainLogin, 0);
            if (count >= maxFailedAttempts)
                return true;
            if (wasAttemptValid)
            {
                failures.TryRemove(domainLogin, out _);
                return false;
            }
            return failures.AddOrUpdate(domainLogin, 1, (_, n) => n + 1) >= maxFailedAttempts;
        }
    }

    public static class FailureAudit
    {
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(nameof(FailureAudit));

        /// <summary>Records a failed sign-in of the account in the portal's log.</summary>
        public static void Write(string domainLogin)
        {
            log.Warn($"Logon failure: {domainLogin}");
        }
    }
}
