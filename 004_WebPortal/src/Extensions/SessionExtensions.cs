/*
 * Writes an AuthenticatedUser into the ASP.NET Core session as one string entry per property, and
 * rebuilds it from those entries. Booleans are stored with bool.ToString ("True"/"False") and read
 * back through ParseBool, so the two methods round-trip as long as they use the same key names.
 * Adding a property to AuthenticatedUser means adding a matching key to both methods, or it will
 * not survive the round trip.
 */
using WebPortal.Common.Models;

namespace WebPortal.Extensions
{
    internal static class SessionExtensions
    {
        internal static void SetAuthenticatedUser(this ISession session, AuthenticatedUser user)
        {
            // Null text properties are written as empty strings here, so a later read returns ""
            // rather than null for them.
            session.SetString("AuthSource", user.AuthSource ?? string.Empty);
            session.SetString("Domain", user.Domain ?? string.Empty);
            session.SetString("Username", user.Username);
            session.SetString("Password", user.Password ?? string.Empty);
            // bool.ToString produces "True"/"False", which bool.TryParse accepts
            // case-insensitively when read back.
            session.SetString("RememberMe", user.RememberMe.ToString());
            session.SetString("TwoFaCode", user.TwoFaCode);
            session.SetString("IsWebCredentials", user.IsWebCredentials.ToString());
            session.SetString("IsWebCredentialsValidated", user.IsWebCredentialsValidated.ToString());
            session.SetString("IsWindowsCredentialsValidated", user.IsWindowsCredentialsValidated.ToString());
            session.SetString("IsAuthenticated", user.IsAuthenticated.ToString());
            session.SetString("IsAdmin", user.IsAdmin.ToString());
            session.SetString("DisplayName", user.DisplayName ?? string.Empty);
        }
        
        internal static AuthenticatedUser GetAuthenticatedUser(this ISession session)
        {
            // Keys never written, such as on a fresh session, come back null; TwoFaCode is the
            // only text value coalesced to empty on read.
            return new AuthenticatedUser
            {
                AuthSource = session.GetString("AuthSource"),
                Domain = session.GetString("Domain"),
                Username = session.GetString("Username"),
                Password = session.GetString("Password"),
                RememberMe = ParseBool(session.GetString("RememberMe")),
                TwoFaCode = session.GetString("TwoFaCode") ?? string.Empty,
                IsWebCredentials = ParseBool(session.GetString("IsWebCredentials")),
                IsWebCredentialsValidated = ParseBool(session.GetString("IsWebCredentialsValidated")),
                IsWindowsCredentialsValidated = ParseBool(session.GetString("IsWindowsCredentialsValidated")),
                IsAuthenticated = ParseBool(session.GetString("IsAuthenticated")),
                IsAdmin = ParseBool(session.GetString("IsAdmin")),
                DisplayName = session.GetString("DisplayName")
            };
        }

        /// <summary>
        /// A missing or unparsable value reads as false, e.g. null or "yes" both give false, and
        /// only "True"/"true" gives true.
        /// </summary>
        private static bool ParseBool(string value) => bool.TryParse(value, out var result) && result;

    }
}
