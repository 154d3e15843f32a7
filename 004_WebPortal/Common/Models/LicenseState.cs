namespace WebPortal.Common.Models
{
    /// <summary>What the licence allows: the portal, and its two-factor authentication.</summary>
    public interface ILicenseState
    {
        bool IsValid { get; }
        bool IsTwoFaValid { get; }
    }

    public class LicenseState : ILicenseState
    {
        public bool IsValid { get; set; }
        public bool IsTwoFaValid { get; set; }
        /// <summary>Why the licence is not valid, as the licence check tells it.</summary>
        public string Reason { get; set; }

        public LicenseState(bool isValid, bool isTwoFaValid, string reason)
        {
            IsValid = isValid;
            IsTwoFaValid = isTwoFaValid;
            Reason = reason;
        }
    }
}
