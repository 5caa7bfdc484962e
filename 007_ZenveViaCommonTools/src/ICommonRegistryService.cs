using CSharpFunctionalExtensions;
using Microsoft.Win32;

namespace ZenveVia.Common.Tools
{
    /// <summary>
    /// Common registry service.
    /// </summary>
    public interface ICommonRegistryService
    {
        /// <summary>
        /// Gets the string value from the specified registry location.
        /// </summary>
        /// <param name="registryHive">The registry hive.</param>
        /// <param name="registryView">The registry view.</param>
        /// <param name="keyPath">The key path.</param>
        /// <param name="valueName">Name of the value.</param>
        /// <param name="allowMissing">if set to <c>true</c> the missing value returns successful result with null value.</param>
        Result<string> GetString(RegistryHive registryHive, RegistryView registryView, string keyPath, string valueName, bool allowMissing = false);
    }
}
