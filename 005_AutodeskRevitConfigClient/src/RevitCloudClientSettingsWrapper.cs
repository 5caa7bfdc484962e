using Autodesk.Dorvanex.Configuration;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Autodesk.Revit.Config.Client
{
    /// <summary>
    /// Provides service endpoints and storage settings read from the Revit configuration.
    /// </summary>
    public class RevitCloudClientSettingsWrapper : IDisposable
    {
        #region Public Constants

        /// <summary>
        /// Default region name, "GLOBAL".
        /// </summary>
        public static readonly string DefaultRegion = "GLOBAL";

        /// <summary>
        /// The service name of the endpoint /mgmt/.
        /// </summary>
        public static readonly string ManagementServiceName = "mgmt";

        /// <summary>
        /// The service name of the endpoint /model/
        /// </summary>
        public static readonly string ModelServiceName = "model";

        /// <summary>
        /// The service name of the endpoint /modelPermissions/
        /// </summary>
        public static readonly string ModelPermissionsServiceName = "modelPermissions";

        /// <summary>
        /// The service name of the endpoint /versioning/
        /// </summary>
        public static readonly string VersioningServiceName = "versioning";

        /// <summary>
        /// The service name of the endpoint/gateway/
        /// </summary>
        public static readonly string GatewayServiceName = "gateway";

        /// <summary>
        /// The S3 Bucket Region key is "Region".
        /// </summary>
        public static readonly string S3BucketRegionKey = "Region";
        #endregion

        #region Private Data Member

        private const string c4rLocalStackIPSegmentString = "192.8";
        private const string s3StorageProviderName = "S3";
        private const string fileSystemStorageProviderName = "fileSystem";
        /// <summary>
        /// The cache remembers the last logged URI per "geo:service" key, so repeated lookups log
        /// only on first use or when the URI changes. The Dictionary is not synchronized.
        /// </summary>
        private readonly Dictionary<string, string> mEndpointsUriCacheForLogging = new Dictionary<string, string>();
        private readonly IRvtConfigSettingsAccessor mCsa;
        /// <summary>
        /// The parsed configuration is cached after the first successful parse and never refreshed.
        /// A failed load leaves it null, so the next call tries again.
        /// </summary>
        private RevitConfiguration mRvtConfig;

        // To detect redundant calls
        private bool disposedValue = false;
        #endregion

        #region Public Methods

        /// <summary>
        /// Client constructor
        /// </summary>
        /// <param name="rvtCsa">IRvtConfigSettingsAccessor</param>
        public RevitCloudClientSettingsWrapper(IRvtConfigSettingsAccessor rvtCsa)
        {
            // The exception's parameter-name argument here holds a message sentence.
            mCsa = rvtCsa ?? throw new ArgumentNullException("IRvtConfigSettingsAccessor cannot be null.");
        }

        /// <summary>
        /// Create revit config settings file accessor.
        /// </summary>
        /// <param name="log">Logger.</param>
        /// <returns>Revit config settings file accessor.</returns>
        public static IRvtConfigSettingsAccessor CreateRevitConfigSettingsFileAccessor(ILogger log)
        {
            // Read Revit config from local file
            return new RvtConfigSettingsFileAccessor(log);
        }

        /// <summary>
        /// Create revit config settings service accessor.
        /// </summary>
        /// <param name="log">Logger.</param>
        /// <param name="uri">Service uri.</param>
        /// <returns>Revit config settings service accessor.</returns>
        public static IRvtConfigSettingsAccessor CreateRevitConfigSettingsServiceAccessor(ILogger log, Uri uri)
        {
            // Read Revit config from service
            return new RvtConfigSettingsServiceAccessor(log, uri, RvtConfigSettingsServiceAccessor.CreateHttpClientWrapper());
        }

        /// <summary>
        /// Gets an endpoint for a service in a specified region.
        /// </summary>
        /// <param name="geoRegionName">A vaild Geo and Region name.</param>
        /// <param name="servicename">Service name such as model, modelPermissions, mgmt, versioning or gateway</param>
        /// <returns>An AWS endpoint data.</returns>
        public EndpointElement GetServiceEndpoint(string geoRegionName, string servicename)
        {
            // Stays null for an unknown geo or an unrecognized service name, which takes the
            // "Cannot find" branch.
            EndpointElement endpoint = null;
            var region = GetRegionFromRevitConfiguration(geoRegionName);
            // Every call goes through GetRevitConfiguration, so the first lookup may block on a
            // download with retries.
            if (region != null)
            {
                // Below usage of ==, != for string is expected since we are expecting the fixed constants as value only
                // i.e. all service name for each service is fixed, version number is fixed, and region/geo name is also fixed.
                if (servicename == ModelServiceName)
                {
                    endpoint = ConvertToEndpointElement(region.Endpoints.Model);
                }
                else if (servicename == ModelPermissionsServiceName)
                {
                    endpoint = ConvertToEndpointElement(region.Endpoints.ModelPermissions);
                }
                else if (servicename == ManagementServiceName)
                {
                    endpoint = ConvertToEndpointElement(region.Endpoints.Mgmt);
                }
                else if (servicename == VersioningServiceName)
                {
                    endpoint = ConvertToEndpointElement(region.Endpoints.Versioning);
                }
                else if (servicename == GatewayServiceName)
                {
                    endpoint = ConvertToEndpointElement(region.Endpoints.Gateway);
                }
            }

            if (endpoint == null)
            {
                var log = mCsa.GetLogger();
                // Every miss is logged; unlike hits, misses are not deduplicated.
                log?.LogMessage(string.Format(CultureInfo.InvariantCulture, "Cannot find " + servicename + " endpoint of region " + geoRegionName));
            }
            else
            {
                var log = mCsa.GetLogger();
                if (log != null)
                {
                    // UriBuilder treats port -1 as the scheme's default, so a missing port is left
                    // out of the logged URI. It throws if Scheme or Host is invalid.
                    var endpointUri = new UriBuilder(endpoint.Scheme, endpoint.Host, endpoint.Port, endpoint.Path).Uri;

                    // Log endpoints for debugging purpose (in a new line) when
                    // If any endpoint hasn't been accessed before
                    // If any accessed endpoint has a changed Uri, 
                    // where there will be no huge amount of log file generated.
                    // The logic of the output can still be correctly separated to different logs with correlationIDs. 
                    // Debugger should be aware of the output messed up when multi-threads are entitled for the same task.
                    var endpointKey = geoRegionName + ":" + servicename;
                    bool triggerLog = false;
                    // The second clause already implies the key is present, so this logs on first
                    // sight of a key or when its URI differs from the one last logged. The lock
                    // keeps concurrent lookups from writing the dictionary at once.
                    lock (mEndpointsUriCacheForLogging)
                    if (!mEndpointsUriCacheForLogging.Keys.Contains(endpointKey) ||
                        (mEndpointsUriCacheForLogging.Keys.Contains(endpointKey) && mEndpointsUriCacheForLogging[endpointKey] != endpointUri.ToString()))
                    {
                        mEndpointsUriCacheForLogging[endpointKey] = endpointUri.ToString();
                        triggerLog = true;
                    }

                    if (triggerLog)
                    {
                        log.LogMessage("Find " + servicename + " endpoint of region " + geoRegionName + " : " + endpointUri.ToString());
                    }
                }
            }

            return endpoint;
        }

        /// <summary>
        /// Get Revit config
        /// </summary>
        /// <returns>Revit config</returns>
        public RevitConfiguration GetRevitConfiguration()
        {
            // Once loaded, the configuration is served from the cache, so the accessor is hit at
            // most until one parse succeeds.
            if (mRvtConfig != null)
            {
                return mRvtConfig;
            }

            var rvtSriData = mCsa.GetConfigSettingsData();
            // A null from the accessor means the read or download failed. It is not cached, so the
            // next lookup tries again.
            if (rvtSriData == null)
            {
                return null;
            }

            try
            {
                // The result is cached only if parsing does not throw.
                mRvtConfig = mCsa.ParseData(rvtSriData);
                return mRvtConfig;
            }
            catch (Exception e)
            {
                string msg = Utils.GetExceptionMessage(e);
                // This message says "from service" even when the file accessor is used.
                mCsa.GetLogger()?.LogMessage($"Fail to parse revit config from service: Exception {msg}");
                return null;
            }
        }

        /// <summary>
        /// Get S3 Billet Name by a given region name.
        /// </summary>
        /// <param name="geoRegionName">Region Name.</param>
        /// <returns>Billet Name.</returns>
        public string GetS3BucketName(string geoRegionName)
        {
            Region region = GetRegionFromRevitConfiguration(geoRegionName);

            if (region != null)
            {
                // S3 is required by the model, so a found region always carries S3 data.
                return region.S3.BucketName;
            }

            mCsa.GetLogger()?.LogMessage($"Fail to get s3 bucket name.");
            // An empty string, not null, signals a failed lookup, so callers must test for empty.
            return string.Empty;
        }

        /// <summary>
        /// Get S3 Bucket Region by a given region name.
        /// </summary>
        /// <param name="geoRegionName">Region Name.</param>
        /// <returns>Bucket Region.</returns>
        public string GetS3BucketRegion(string geoRegionName)
        {
            Region region = GetRegionFromRevitConfiguration(geoRegionName);

            if (region != null)
            {
                return region.S3.Region;
            }

            mCsa.GetLogger()?.LogMessage($"Fail to get s3 bucket region.");
            return string.Empty;
        }

        /// <summary>
        /// Get S3StreamTemplate.
        /// </summary>
        /// <param name="geoRegionName">Region Name.</param>
        /// <returns>S3StreamTemplate.</returns>
        public string GetS3StreamTemplate(string geoRegionName)
        {
            Region region = GetRegionFromRevitConfiguration(geoRegionName);

            if (region != null)
            {
                return region.S3.StreamTemplate;
            }

            mCsa.GetLogger()?.LogMessage($"Fail to get s3 bucket template.");
            return string.Empty;
        }

        /// <summary>
        /// Get DataStorageProvider Name.
        /// </summary>
        /// <param name="geoRegionName">Region Name.</param>
        /// <returns>DataStorageProvider Name.</returns>
        public string GetDataStorageProviderName(string geoRegionName)
        {
            // Storage switches to the file system only when the region's Mgmt host points at the
            // local stack. An unknown geo falls through to S3.
            if (IsUsingLocalStackByJsonConfig(geoRegionName))
            {
                return fileSystemStorageProviderName;
            }

            return s3StorageProviderName;
        }

        /// <summary>
        /// Get the origin url of PubNub for this service environment.
        /// </summary>
        /// <returns>PubNub origin in string format.</returns>
        public string GetPubNubOrigin()
        {
            // Returns null when the configuration cannot be loaded, and may trigger that load.
            return GetRevitConfiguration()?.PubNub?.Origin?.Host;
        }

        /// <summary>
        /// Returns true if the settings have been acquired; false otherwise.
        /// </summary>
        /// <returns>boolean</returns>
        public bool AcquiredRevitConfiguration()
        {
            // This checks the cache only and never starts a load.
            return mRvtConfig != null;
        }
        #endregion

        #region Private Methods
        private bool IsUsingLocalStackByJsonConfig(string geoRegionName)
        {
            var region = GetRegionFromRevitConfiguration(geoRegionName);

            if (region == null)
            {
                return false;
            }

            // StartsWith without a StringComparison uses the current culture.
            return region.Endpoints.Mgmt.Host.StartsWith(c4rLocalStackIPSegmentString);
        }

        /// <summary>
        /// Get a region from revit config.
        /// </summary>
        /// <param name="geoname">Geo name for this region.</param>
        /// <returns>A region.</returns>
        private Region GetRegionFromRevitConfiguration(string geoname)
        {
            RevitConfiguration rvtconfig = GetRevitConfiguration();

            if (rvtconfig != null)
            {
                // The geo name is matched with ordinal, case-sensitive equality; the first
                // matching entry wins.
                string regionName = rvtconfig.Rcm.Geomap.Where(x => x.Name == geoname).Select(x => x.Region).FirstOrDefault();

                if (regionName == null)
                {
                    mCsa.GetLogger()?.LogMessage("Cannot find the " + geoname + " in Revit Cloud settings, probably due to a new region added.");
                    mCsa.GetLogger()?.LogMessage("Failed to execute GetRegionFromRevitConfiguration, return null.");
                    return null;
                }

                // A geomap entry pointing at a region name not in Regions is a configuration
                // inconsistency, logged and returned as null.
                Region region = rvtconfig.Rcm.Regions.Where(r => r.Name == regionName).FirstOrDefault();
                if (region == null)
                {
                    mCsa.GetLogger()?.LogMessage(regionName + " in region part doesn't match the one " + geoname + " in Geo map part in Revit Cloud Settings, which should not happen!");
                    mCsa.GetLogger()?.LogMessage("Failed to execute GetRegionFromRevitConfiguration, return null.");
                    return null;
                }

                return region;
            }

            mCsa.GetLogger()?.LogMessage("Revit Configuration is null.");
            mCsa.GetLogger()?.LogMessage("Failed to execute GetRegionFromRevitConfiguration, return null.");
            return null;
        }

        private static EndpointElement ConvertToEndpointElement(Endpoint ep)
        {
            return new EndpointElement
            {
                Host = ep.Host,
                Scheme = ep.Scheme,
                Port = ep.Port ?? -1,
                Path = ep.Path
            };
        }

        #endregion

        #region Disposable Pattern

        // This code added to correctly implement the disposable pattern.
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue && disposing)
            {
                // The flag is set before disposing the accessor, so a re-entrant call does
                // nothing.
                disposedValue = true;
                mCsa?.Dispose();
            }
        }

        // This code added to correctly implement the disposable pattern.
        public void Dispose()
        {
            // Do not change this code. Put clean-up code in Dispose(bool disposing) above.
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
