using SessionPrelaunch.Common;
using WebPortal.Common.Models;

namespace WebPortal.Common.Helpers
{
    public static class SessionPrelaunchHelper
    {
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(nameof(SessionPrelaunchHelper));

        /// <summary>
        /// Keeps the user's Windows password in the credential store under DOMAIN\user, where the
        /// session prelaunch reads it to open the session ahead of time. Errors are logged only.
        /// </summary>
        public static void SaveCredentialsForSessionPrelaunch(AuthenticatedUser user)
        {
            try
            {
                var target = SessionPrelaunchMember.GetFormattedDomainName(user.Domain, user.Username);
                if (!WindowsCredential.Add(target, target, user.Password))
                    log.Error($"The credentials of {target} were not saved for the session prelaunch");
            }
            catch (Exception ex)
            {
                log.Error($"An error occurred while saving the credentials of {user.DomainLogin} for the session prelaunch", ex);
            }
        }
    }
}
