using System.Security.Claims;
using Newtonsoft.Json;
using WebPortal.Common.Cache;
using WebPortal.Common.Helpers;
using WebPortal.Common.Models;
using WebPortal.Common.Settings;
using WebPortal.Extensions;

namespace WebPortal.Helpers
{
    internal class UserContext
    {
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger($"{nameof(UserContext)}");
        /// <summary>
        /// Static, so entries are shared by every request in the process; each value is the user
        /// serialized to JSON.
        /// </summary>
        private static readonly Cache<string, string> CachedAuthenticatedUsers = new Cache<string, string>();

        /// <summary>
        /// Save user in session and cache
        /// </summary>
        /// <param name="httpContext"></param>
        /// <param name="user"></param>
        internal static void Save(HttpContext httpContext, AuthenticatedUser user)
        {
            // The comparison is ordinal and case-sensitive, so only an AuthSource of exactly
            // "saml2" forces caching. For that source the user is stored in both session and
            // cache.
            if (!TrySaveInSession(httpContext, user) || "saml2".Equals(user.AuthSource))
            {
                TrySaveInCache(user);
            }
        }
        
        /// <summary>
        /// Try get authenticated user from session or cache
        /// </summary>
        /// <param name="httpContext"></param>
        /// <param name="isSignedIn"></param>
        /// <param name="authenticatedUser"></param>
        /// <returns></returns>
        internal static bool TryGetAuthenticatedUser(HttpContext httpContext, bool isSignedIn, out AuthenticatedUser authenticatedUser)
        {
            // For a signed-in user, the cache fallback can only hit if the identity name equals
            // the DomainLogin the user was cached under.
            if (isSignedIn)
            {
                return TryGetAuthorizedUser(httpContext, out authenticatedUser);
            }
            return TryGetUserFromSession(httpContext, out authenticatedUser);
        }

        /// <summary>
        /// Handle two factor authentication logic for a user
        /// </summary>
        /// <param name="authenticatedUser"></param>
        /// <param name="isDevelopment"></param>
        /// <param name="isTwoFaLicenseValid"></param>
        /// <param name="isBypassTwoFaForLocalNetwork"></param>
        /// <param name="action"></param>
        /// <param name="errorMessageKey"></param>
        /// <returns>true if two factor handling applies to the user or failed (errorMessageKey then set), false otherwise</returns>
        internal static bool HandleTwoFactorAuthentication(AuthenticatedUser authenticatedUser, bool isDevelopment, 
            bool isTwoFaLicenseValid, bool isBypassTwoFaForLocalNetwork,
            out string action, out string errorMessageKey)
        {
            // The out values start empty, so every false return leaves both as "".
            action = string.Empty;
            errorMessageKey = string.Empty;

            try
            {
                log.Debug($"Checking 2FA configuration for user {authenticatedUser.DomainLogin}");

                var twoFactorSettings = new TwoFactorSettings();
                
                // The checks run in a fixed order: global switch, then license, then local-network
                // bypass. Any of them can end 2FA handling before the per-user status is looked
                // up.
                if (!twoFactorSettings.IsEnabled())
                {
                    log.Debug("2FA is disabled globally");
                    return false;
                }

                // In development the license check is skipped, so an invalid license does not
                // disable 2FA there.
                if (!isDevelopment && !isTwoFaLicenseValid)
                {
                    log.Debug("2FA license is invalid");
                    return false;
                }

                if (isBypassTwoFaForLocalNetwork)
                {
                    log.Debug("2FA is bypassed because user is in local network");
                    return false;               
                }
                
                var enabledStatus = twoFactorSettings.GetEnabledStatus(authenticatedUser.DomainLogin);
                log.Debug($"2FA enabled status for user {authenticatedUser.DomainLogin}: {enabledStatus}");

                // Status values not listed in this switch fall to false, meaning 2FA is not
                // enforced for them.
                return enabledStatus switch
                {
                    EnabledStatus.Disabled => HandleDisabledStatus(twoFactorSettings, out errorMessageKey),
                    EnabledStatus.MaxGroupsReached => HandleTooManyGroupsStatus(authenticatedUser),
                    EnabledStatus.Enabled => HandleEnabledStatus(authenticatedUser, out action),
                    _ => false
                };
            }
            catch (Exception ex)
            {
                // Any failure, including one inside the per-status handlers, is reported as true
                // with a generic error key, so the caller treats it as a blocking 2FA outcome
                // rather than skipping 2FA.
                log.Error($"An error occurred during 2FA handling for user {authenticatedUser.DomainLogin}", ex);
                errorMessageKey = "WebPortalUnexpectedError";
                return true;
            }
        }

        /// <summary>
        /// Check if current authentication type is Windows Authentication
        /// </summary>
        /// <param name="authenticationType"></param>
        internal static bool IsWindowsAuthentication(string authenticationType)
        {
            // Exact, case-sensitive match against the three scheme names; any other value,
            // including null, returns false.
            return authenticationType == "Negotiate" || authenticationType == "NTLM" || authenticationType == "Kerberos";
        }

        /// <summary>
        /// Extracts domain and username from a full username using backslash separator
        /// </summary>
        /// <param name="fullUsername">Full username in format DOMAIN\\Username</param>
        /// <returns>Tuple containing Domain and Username</returns>
        internal static (string Domain, string Username) ParseDomainUsername(string fullUsername)
        {
            if (string.IsNullOrWhiteSpace(fullUsername))
            {
                return (string.Empty, string.Empty);
            }

            // With a count of 2, only the first backslash splits. For example, "CORP\alice" gives
            // ("CORP", "alice") and "A\B\C" gives ("A", "B\C").
            var DomainUsernameArray = fullUsername.Split('\\', 2, StringSplitOptions.RemoveEmptyEntries);
            
            // Input without a separator is returned whole as the username with an empty domain;
            // for example, "alice" gives ("", "alice").
            if (DomainUsernameArray.Length != 2)
            {
                return (string.Empty, fullUsername);
            }

            return (DomainUsernameArray[0], DomainUsernameArray[1]);
        }

        /// <summary>
        /// Extracts only the domain from a full username
        /// </summary>
        /// <param name="fullUsername">Full username in format DOMAIN\\Username</param>
        /// <returns>The domain part</returns>
        internal static string GetDomainName(string fullUsername)
        {
            return ParseDomainUsername(fullUsername).Domain;
        }

        /// <summary>
        /// Extracts only the username from a full username
        /// </summary>
        /// <param name="fullUsername">Full username in format DOMAIN\\Username</param>
        /// <returns>The username part</returns>
        internal static string GetUserName(string fullUsername)
        {
            return ParseDomainUsername(fullUsername).Username;
        }

        private static bool HandleDisabledStatus(TwoFactorSettings mfaSettings, out string errorMessageKey)
        {
            errorMessageKey = string.Empty;
            
            // A user with 2FA disabled is blocked only when the settings disallow users who have
            // not configured it; otherwise login continues without 2FA.
            if (!mfaSettings.GetAllowNotConfiguredUsers())
            {
                errorMessageKey = "NotConfiguredUsersAreNotAllowed";
                return true;
            }
            
            return false;
        }

        /// <summary>
        /// Users whose group lookup hit the group limit skip 2FA instead of being blocked.
        /// </summary>
        private static bool HandleTooManyGroupsStatus(AuthenticatedUser authenticatedUser)
        {
            log.Debug($"2FA is disabled for user because a timeout occurred when looking for groups: {authenticatedUser.DomainLogin}");
            return false;
        }

        private static bool HandleEnabledStatus(AuthenticatedUser authenticatedUser, out string action)
        {
            var twoFactorSecrets = new TwoFactorSecrets();
            // "Validate" is used when the user already has an activated secret, and "Choose" sends
            // them to set one up; both return true so the caller redirects.
            action = twoFactorSecrets.IsActivated(authenticatedUser.DomainLogin) ? "Validate" : "Choose";
            return true; // Two factor is enabled and user is allowed to proceed
        }
        
        private static bool TrySaveInSession(HttpContext httpContext, AuthenticatedUser user)
        {
            try
            {
                // Returning false here makes Save fall back to the cache.
                if (!IsSessionAvailable(httpContext))
                {
                    log.Debug("Session is not available, cannot save user data");
                    return false;
                }

                log.Debug($"Saving login information for user {user.DomainLogin} in session");
                httpContext.Session.SetAuthenticatedUser(user);
                return true;
            }
            catch (Exception ex)
            {
                // Any exception is turned into false, so Save falls back to the cache instead of
                // failing the login.
                log.Error($"An error occurred while saving user in session data: {ex.Message}");
                return false;
            }
        }
        
        private static bool TrySaveInCache(AuthenticatedUser user)
        {
            try
            {
                var chachedValue = JsonConvert.SerializeObject(user);
                // The window is passed to the cache as 6 × 3600 = 21600 seconds.
                var slidingExpiration = TimeSpan.FromHours(6);
                // The key is DomainLogin, and lookups use the identity name, so the two must be
                // formatted the same for a hit.
                CachedAuthenticatedUsers.Add(user.DomainLogin, chachedValue, (int)slidingExpiration.TotalSeconds);
                log.Debug($"Cached login information for user {user.DomainLogin}");
                return true;
            }
            catch (Exception ex)
            {
                // Cache failures are logged and swallowed; Save does not look at the result.
                log.Error($"An error occurred while saving user in cache: {ex.Message}");
                return false;
            }
        }
        
        private static bool TryGetAuthorizedUser(HttpContext httpContext, out AuthenticatedUser authenticatedUser)
        {
            authenticatedUser = null;

            var identityName = httpContext.User.Identity?.Name;
            // Without an identity name there is no cache key, so even the session is not consulted
            // for a signed-in request.
            if (string.IsNullOrWhiteSpace(identityName))
            {
                log.Error("User identity name is null or empty");
                return false;
            }
            
            if (httpContext.User.Identity != null && IsWindowsAuthentication(httpContext.User.Identity.AuthenticationType))
            {
                log.Debug($"User {identityName} is authenticated with Windows Authentication");
            }
            
            // The cache is queried only when no user is found in the session.
            return TryGetUserFromSession(httpContext, out authenticatedUser) || TryGetUserFromCache(identityName, out authenticatedUser);
        }

        private static bool TryGetUserFromCache(string identityName, out AuthenticatedUser authenticatedUser)
        {
            authenticatedUser = null;

            if (!CachedAuthenticatedUsers.TryGet(identityName, out var cachedValue))
            {
                log.Debug($"No cached login information found for user {identityName}");
                return false;
            }
            
            try
            {
                authenticatedUser = JsonConvert.DeserializeObject<AuthenticatedUser>(cachedValue);
                // Deserializing a JSON literal such as "null" yields null without an exception, so
                // it is checked separately from JsonException.
                if (authenticatedUser == null)
                {
                    log.Warn($"Deserialized user object is null for {identityName}");
                    return false;
                }
                
                log.Debug($"Deserialized cached login information for user {identityName}");
                return true;
            }
            catch (JsonException ex)
            {
                log.Error($"Failed to deserialize cached user data for {identityName}: {ex.Message}");
                return false;
            }
        }

        private static bool TryGetUserFromSession(HttpContext httpContext, out AuthenticatedUser authenticatedUser)
        {
            authenticatedUser = null;
            
            if (!IsSessionAvailable(httpContext))
            {
                return false;
            }

            // Username acts as the marker that a user was saved; without it, the other session
            // keys are ignored.
            var username = httpContext.Session.GetString("Username");
            if (string.IsNullOrWhiteSpace(username))
            {
                log.Debug("Username not found in session");
                return false;
            }

            // Boolean keys that are missing here read as false, and text keys read as null, except
            // TwoFaCode.
            authenticatedUser = httpContext.Session.GetAuthenticatedUser();
            log.Debug($"Fetched login information for user {authenticatedUser.DomainLogin} from session");
            return true;
        }
        
        private static bool IsSessionAvailable(HttpContext httpContext)
        {
            try
            {
                // Reading HttpContext.Session throws InvalidOperationException when session
                // middleware is not configured, which is mapped to "not available".
                return httpContext.Session != null && httpContext.Session.IsAvailable;
            }
            catch (InvalidOperationException ex)
            {
                log.Warn($"Session is not available: {ex.Message}");
                return false;
            }
        }
    }
}
