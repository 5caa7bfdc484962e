using System;

namespace Autodesk.Revit.Config.Client
{
    /// <summary>
    /// Interface of revit setting accessor.
    /// </summary>
    public interface IRvtConfigSettingsAccessor : IDisposable
    {
        /// <summary>
        /// Get logger.
        /// </summary>
        /// <returns>Logger.</returns>
        ILogger GetLogger();

        /// <summary>
        /// Get raw config setting data.
        /// </summary>
        /// <returns>Config setting data.</returns>
        string GetConfigSettingsData();

        /// <summary>
        /// Convert jason output to RevitConfiguration.
        /// </summary>
        /// <param name="jsonData">The configuration in json format.</param>
        /// <returns>Revit configuration.</returns>
        RevitConfiguration ParseData(string jsonData);
    }
}
