using Microsoft.Win32;

namespace WebPortal.Common.Helpers
{
    public static class RegistryHelper
    {
        /// <summary>
        /// A value under HKEY_LOCAL_MACHINE, or the default when the key or value is missing.
        /// </summary>
        public static object RegRead(string subKey, string valueName, object defaultValue)
        {
            return Registry.GetValue(@"HKEY_LOCAL_MACHINE\" + subKey, valueName, defaultValue) ?? defaultValue;
        }
    }
}
