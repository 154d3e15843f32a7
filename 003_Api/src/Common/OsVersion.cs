using System;
using Microsoft.Win32;

namespace Common.Types
{
    /// <summary>
    /// The version of Windows this runs on. Environment.OSVersion is not used: without a manifest
    /// it reports Windows 8 on later versions.
    /// </summary>
    public static class OsVersion
    {
        const string CurrentVersionKey = @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion";

        public static Version Current
        {
            get
            {
                var major = Registry.GetValue(CurrentVersionKey, "CurrentMajorVersionNumber", null);
                var minor = Registry.GetValue(CurrentVersionKey, "CurrentMinorVersionNumber", null);
                if (major is int && minor is int)
                    return new Version((int)major, (int)minor);
                // Before Windows 10 the version is kept as text, e.g. "6.3".
                Version version;
                if (Version.TryParse(Registry.GetValue(CurrentVersionKey, "CurrentVersion", null) as string, out version))
                    return version;
                return Environment.OSVersion.Version;
            }
        }
    }
}
