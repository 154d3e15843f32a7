/*
 * Wraps a full registry key path string and reads or writes named values through the static
 * Registry.GetValue and SetValue calls, so no key handle stays open. A subkey is a new instance
 * with a longer path, and each typed WriteValue overload fixes the kind of value stored.
 */
using Microsoft.Win32;

namespace Common.Helpers
{
    internal class SimpleRegistryKey
    {
        private string name;

        public SimpleRegistryKey(string name)
        {
            this.name = name;
        }

        /// <summary>
        /// Example: "HKEY_LOCAL_MACHINE\SOFTWARE\RalleTo" plus "JWTS" gives
        /// "HKEY_LOCAL_MACHINE\SOFTWARE\RalleTo\JWTS".
        /// </summary>
        public SimpleRegistryKey SubKey(string subname)
        {
            return new SimpleRegistryKey(name + "\\" + subname);
        }

        /// <summary>
        /// Registry.GetValue returns null when the key is missing and the default when only the
        /// value is missing, so both cases end as defaultValue. Stored data must be of type T, or
        /// the cast throws InvalidCastException.
        /// </summary>
        public T ReadValue<T>(string valueName, T defaultValue)
        {
            var value = (T)Registry.GetValue(name, valueName, defaultValue);
            if (value == null)
            {
                value = defaultValue;
            }
            return value;
        }

        public void WriteValue(string valueName, object value, RegistryValueKind kind)
        {
            // Registry.SetValue creates the key if it does not exist yet.
            Registry.SetValue(name, valueName, value, kind);
        }

        public void WriteValue<T>(string valueName, T value)
        {
            // Calls with string, string[], int, long or byte[] bind to the non-generic overloads
            // below. This one takes any other type, and Unknown lets SetValue pick the kind from
            // the value's runtime type.
            WriteValue(valueName, value, RegistryValueKind.Unknown);
        }

        public void WriteValue(string valueName, string value)
        {
            WriteValue(valueName, value, RegistryValueKind.String);
        }
        public void WriteValue(string valueName, string[] value)
        {
            WriteValue(valueName, value, RegistryValueKind.MultiString);
        }
        public void WriteValue(string valueName, int value)
        {
            WriteValue(valueName, value, RegistryValueKind.DWord);
        }
        public void WriteValue(string valueName, long value)
        {
            WriteValue(valueName, value, RegistryValueKind.QWord);
        }
        public void WriteValue(string valueName, byte[] value)
        {
            WriteValue(valueName, value, RegistryValueKind.Binary);
        }
    }
}
