namespace OneLicense
{
    /// <summary>
    /// Stand-in for the maker's licence library, which is not to be had: the product's licence as
    /// the callers ask about it (006 ClientGenerator's Security page). No licence can be read or
    /// entered here, so it always answers that there is no valid licence and no edition.
    /// </summary>
    public sealed class UnifiedLicense
    {
        public static UnifiedLicense Current { get; } = new UnifiedLicense();

        UnifiedLicense()
        {
        }

        public bool GetLicenseIsCurrentlyValid()
        {
            return false;
        }

        public bool HasEdition(string edition)
        {
            return false;
        }
    }
}
