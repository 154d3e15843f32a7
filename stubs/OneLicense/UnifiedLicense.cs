// Stand-in for the maker's licence library OneLicense (not to be had): there is never a valid
// licence, so every check it answers refuses.
namespace OneLicense
{
    public class UnifiedLicense
    {
        public static UnifiedLicense Current { get; } = new UnifiedLicense();

        public bool GetLicenseIsCurrentlyValid() => false;

        public bool HasEdition(string edition) => false;
    }
}
