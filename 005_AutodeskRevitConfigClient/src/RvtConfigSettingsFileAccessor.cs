using System;
using System.Configuration;
using System.IO;

namespace Autodesk.Revit.Config.Client
{
    /// <summary>
    /// A concrete class for reading revit config json file from localhost for debug purpose
    /// The revit config json file from localhost will process the same logic of revit config json from service
    /// </summary>
    internal class RvtConfigSettingsFileAccessor : IRvtConfigSettingsAccessor
    {
        #region Public Methods
        /// <summary>
        /// public ctor
        /// </summary>
        /// <param name="logger">Logger</param>
        public RvtConfigSettingsFileAccessor(ILogger logger)
        {
            mLog = logger;
        }

        /// <summary>
        ///  Gets Logger
        /// </summary>
        /// <returns>ILogger</returns>
        public ILogger GetLogger()
        {
            return mLog;
        }

        /// <summary>
        /// Gets revit config json file content from localhost
        /// </summary>
        /// <returns>The revit config json file content.</returns>
        public string GetConfigSettingsData()
        {
            try
            {
                // Note: When this config location is app.config, with a valid file name e.g. "config.json", readers who fail
                // to set this config (app.config's value is empty by default) will still use the "ServiceConfigLocation" key
                // but with default assumed location which is empty, getting default config to hit the service.
                string configLocation = ConfigurationManager.AppSettings[ServiceConfigLocationKey];
                // A missing or empty appSettings value falls back to "config.json".
                string serviceConfigLocation = String.IsNullOrEmpty(configLocation) ? DefaultServiceConfigLocation : configLocation;

                // Set config file path to the same directory as Autodesk.Revit.Config.Client.dll
                if (!serviceConfigLocation.Contains("\\"))
                {
                    serviceConfigLocation = Path.Combine(Path.GetDirectoryName(typeof(RevitCloudClientSettingsWrapper).Assembly.Location), serviceConfigLocation);
                }

                mLog?.LogMessage($"Start to read Revit config from file {serviceConfigLocation}.");

                // A missing or unreadable file throws here and ends in the catch below, which
                // returns null.
                var rvtConfig = File.ReadAllText(serviceConfigLocation);

                mLog?.LogMessage("Finish read Revit config from file.");

                return rvtConfig;
            }
            catch (Exception e)
            {
                // Every failure is reported as null rather than thrown, so callers treat null as
                // "no configuration available".
                string msg = Utils.GetExceptionMessage(e);
                mLog?.LogMessage($"Fail to read Revit config from file: Exception {msg}.");
                return null;
            }
        }

        /// <summary>
        /// Parse Json output to RevitConfiguration.
        /// </summary>
        /// <param name="jsonData">The configuration in json format.</param>
        /// <returns>Revit configuration.</returns>
        public RevitConfiguration ParseData(string jsonData)
        {
            // Note: To accomodate the copy of data flown from Service to Revit through Service Client nuget package in the future,
            // here we have to follow the approach from Service to set the parameters for serializing/deserializing with camel case
            // like <code> new JsonSerializerSettings { ContractResolver = new CamelCasePropertyNamesContractResolver() } </code>
            //
            // Currently, the approach is to leverage the config module, which has settled the format as needed, and do the conversion.
            return Utils.ParseJsonDataAsConfigSettings(jsonData);
        }

        #endregion

        #region Private Data Member

        private readonly ILogger mLog;
        #endregion

        #region Disposable Pattern
        // To detect redundant calls
        private bool disposedValue = false;
        private static readonly string ServiceConfigLocationKey = "ServiceConfigLocation";

        private static readonly string DefaultServiceConfigLocation = "config.json";
        // This code added to correctly implement the disposable pattern.
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue && disposing)
            {
                // There are no resources to release; the flag only keeps the pattern consistent
                // with the other accessors.
                disposedValue = true;
            }
        }

        // This code added to correctly implement the disposable pattern.
        public void Dispose()
        {
           // Do not change this code. Put clean-up code in Dispose(bool disposing) above.
           Dispose(true);
           GC.SuppressFinalize(this);
        }
        #endregion Disposable Pattern
    }
}
