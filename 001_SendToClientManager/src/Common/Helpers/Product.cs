/*
 * Exposes the product's HKLM registry key, its JWTS subkey, and the install path read from that
 * key, which is empty when unset.
 */
namespace Common.Helpers
{
    internal static class Product
    {
        internal static SimpleRegistryKey RalleToRegistryKey =new SimpleRegistryKey(@"HKEY_LOCAL_MACHINE\SOFTWARE\RalleTo");
        internal static SimpleRegistryKey JwtsRegistryKey=RalleToRegistryKey.SubKey("JWTS");
        internal static string InstallPath => RalleToRegistryKey.ReadValue("installpath", string.Empty);
    }
}
