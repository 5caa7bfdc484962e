/*
 * Extension methods on RegistryKey for deleting all values, comparing values, copying values, and
 * deleting a subkey tree given by a backslash path. A copy failure or a parent that cannot be
 * located is logged through Serilog instead of thrown.
 */
using System.Linq;
using Serilog;

namespace Microsoft.Win32
{
    public static class RegistryUtils
    {
        public static void DeleteAllValues(this RegistryKey key)
        {
            foreach (var valueName in key.GetValueNames())
            {
                key.DeleteValue(valueName);
            }
        }

        public static bool CheckValue(this RegistryKey key, string name, object value)
        {
            // A missing value never matches. The comparison uses the boxed value's Equals, so the
            // types must match too: a stored DWORD 1 equals int 1 but not long 1 or "1".
            var val = key.GetValue(name);
            return val != null && val.Equals(value);
        }

        public static bool ContainsOnly(this RegistryKey key, params (string name, object value)[] values)
        {
            // Also requires the key's value count to equal the number of pairs, so an empty pair
            // list matches only a key with no values.
            return key.ValueCount == values.Length && values.All(pair => key.CheckValue(pair.name, pair.value));
        }

        public static bool Contains(this RegistryKey key, params (string name, object value)[] values)
        {
            // Ignores any extra values on the key, and an empty pair list always returns true.
            return values.All(pair => key.CheckValue(pair.name, pair.value));
        }

        /// <summary>
        /// Copies each value together with its registry kind, so kinds such as ExpandString or
        /// Binary are kept. A value that fails is logged and the rest are still copied. Subkeys are
        /// not copied.
        /// </summary>
        public static void CopyValuesTo(this RegistryKey key, RegistryKey storedKey)
        {
            foreach (var valueName in key.GetValueNames())
            {
                try
                {
                    var value = key.GetValue(valueName);
                    var kind = key.GetValueKind(valueName);
                    storedKey.SetValue(valueName, value, kind);
                }
                catch (System.Exception ex)
                {
                    Log.Error(ex, "Error copying {name} from {key} to {storedKey}", valueName, key.Name, storedKey.Name);
                }
            }
        }

        /// <summary>
        /// Splits the path at its last backslash, opens the parent as writable, and deletes the
        /// last segment with everything under it. For Software\Vendor\App, Software\Vendor is
        /// opened and App is removed. A single-segment path or a missing parent is only logged.
        /// </summary>
        public static void DeleteLastSubKeyTree(this RegistryKey root, string subKey)
        {
            var (parentSubKey, lastSubKey) = SplitLastSubKey(subKey);
            if (string.IsNullOrEmpty(parentSubKey))
            {
                Log.Error("Not found the last subkey in {key}", subKey);
                return;
            }

            using (var parentKey = root.OpenSubKey(parentSubKey, true))
            {
                if (parentKey == null)
                {
                    Log.Error("Not found the parent subkey {parentSubKey} of {key}", parentSubKey, subKey);
                    return;
                }

                parentKey.DeleteSubKeyTree(lastSubKey);
            }

        }

        private static (string parentSubKey, string lastSubKey) SplitLastSubKey(string key)
        {
            // Trailing backslashes are ignored when finding the split point, but the substrings
            // come from the untrimmed key, so A\B\ gives the parent A and the segment B\. A lone
            // leading backslash returns no parent.
            var index = key.TrimEnd('\\').LastIndexOf('\\');
            if (index == -1 || index == 0)
                return (null, key);
            else
                return (key.Substring(0, index), key.Substring(index + 1, key.Length - index - 1));
        }
    }
}
