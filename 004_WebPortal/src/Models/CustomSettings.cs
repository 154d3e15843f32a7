/*
 * Holds portal options with their defaults: Windows authentication and password encryption start
 * enabled, the other flags start disabled, and the strings start empty. The Dev-prefixed strings
 * hold a domain, credentials, target server URL and hostname, RSA key parts and an MFA code value.
 */
namespace WebPortal.Models
{
    public class CustomSettings
    {
        public bool UseApplicationFullPath { get; set; } = false;
        public bool EnableWindowsAuthentication { get; set; } = true;
        public bool EnablePasswordEncryption { get; set; } = true;
        public string UseSamlPasswordClaim { get; set; } = "";
        public bool AllowOnlyExternalAuthentication { get; set; } = false;
        public bool TwoFaBypassForLocalNetwork { get; set; } = false;
        public string DevDomain { get; set; } = "";
        public string DevUsername { get; set; } = "";
        public string DevPassword { get; set; } = "";
        public string DevTargetServerUrl { get; set; } = "";
        public string DevTargetServerHostname { get; set; } = "";
        public string DevRsaModulus { get; set; } = "";
        public string DevRsaExponent { get; set; } = "";
        public string DevMfaCheatCode { get; set; } = "";
    }
}
