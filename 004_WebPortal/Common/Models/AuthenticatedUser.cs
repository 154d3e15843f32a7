namespace WebPortal.Common.Models
{
    /// <summary>A user signing in to the portal, kept in the session and the sign-in cache.</summary>
    public class AuthenticatedUser
    {
        public string AuthSource { get; set; }
        public string Domain { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public bool RememberMe { get; set; }
        public string TwoFaCode { get; set; } = string.Empty;
        public bool IsWebCredentials { get; set; }
        public bool IsWebCredentialsValidated { get; set; }
        public bool IsWindowsCredentialsValidated { get; set; }
        public bool IsAuthenticated { get; set; }
        public bool IsAdmin { get; set; }
        public bool IsPasswordExpired { get; set; }
        public string DisplayName { get; set; }

        /// <summary>DOMAIN\user, the name the user is signed in under; the user alone without a domain.</summary>
        public string DomainLogin => string.IsNullOrEmpty(Domain) ? Username : Domain + "\\" + Username;

        public AuthenticatedUser() { }

        public AuthenticatedUser(bool isWebCredentials, string domain, string username, string password, bool rememberMe = false)
        {
            IsWebCredentials = isWebCredentials;
            Domain = domain;
            Username = username;
            Password = password;
            RememberMe = rememberMe;
        }
    }
}
