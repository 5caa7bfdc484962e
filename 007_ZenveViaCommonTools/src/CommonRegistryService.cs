/*
 * Reads a string value from a registry key in a chosen hive and view. GetString wraps GetValue in
 * Result.Try, so any thrown exception becomes a failed Result that is logged as an error. This
 * includes a missing key when allowMissing is false.
 */
using System;
using CSharpFunctionalExtensions;
using Microsoft.Win32;

namespace ZenveVia.Common.Tools
{
    public class CommonRegistryService : ICommonRegistryService
    {
        public Result<string> GetString(RegistryHive registryHive, RegistryView registryView, string keyPath, string valueName, bool allowMissing = false)
        {
            return Result.Try(() => GetValue(registryHive, registryView, keyPath, valueName, allowMissing), ResultExt.LogError("CommonRegistryService_GetString"));
        }

        private static string GetValue(RegistryHive registryHive, RegistryView registryView, string keyPath,
            string valueName, bool allowMissing)
        {
            using (var rootKey = RegistryKey.OpenBaseKey(registryHive, registryView))
            using (var subKey = rootKey.OpenSubKey(keyPath))
            {
                // When allowed, a missing key yields null. A present key whose value is missing or
                // is not a string also yields null, through the as cast.
                if (subKey == null & allowMissing)
                    return null;

                if (subKey == null && !allowMissing)
                    throw new Exception($"{keyPath} is null on hive: {registryHive.ToString()}, view: {registryView.ToString()}");

                return subKey.GetValue(valueName) as string;
            }
        }
    }
}
