using Autodesk.Dorvanex.Configuration;
using Autodesk.Revit.Config.Client;
using System;

namespace Autodesk.C4R.PAC.Core
{
    /// <summary>
    /// An entry point to PAC services.
    /// </summary>
    public class PacConfigClient : IPacConfigClient, IDisposable
    {
        /// <summary>
        /// Logger used by this class.
        /// </summary>
        private static readonly LocalLogger logger = new LocalLogger();

        /// <summary>
        /// The PAC configuration client.
        /// </summary>
        private static volatile IPacConfigClient instance;

        /// <summary>
        /// Gets the instance of PacConfigClient.
        /// </summary>
        public static IPacConfigClient Instance
        {
            get
            {
                // Every read takes the lock, so only one PacConfigClient is ever created; Init is
                // not called here and is left to the caller.
                lock (syncRoot)
                {
                    if (instance == null)
                    {
                        instance = new PacConfigClient();
                    }
                }
                return instance;
            }
        }

        private static object syncRoot = new Object();

        ////PAC Configuration endpoint.
        private Uri mPacConfigClientSettingsUri;

        ////PAC Configuration
        private volatile RevitCloudClientSettingsWrapper rvtCloudSettingsWrapper;

        /// <summary>
        /// Initialize the PacConfigClient.
        /// </summary>
        /// <param name="clientSettingsUri">ClientSettingService endpoint.</param>
        public void Init(Uri clientSettingsUri)
        {
            mPacConfigClientSettingsUri = clientSettingsUri;
            // A null Uri selects the local settings file; otherwise settings come from the
            // settings service at that Uri.
            rvtCloudSettingsWrapper = (null == mPacConfigClientSettingsUri) ?
                new RevitCloudClientSettingsWrapper(RevitCloudClientSettingsWrapper.CreateRevitConfigSettingsFileAccessor(logger))
                : new RevitCloudClientSettingsWrapper(RevitCloudClientSettingsWrapper.CreateRevitConfigSettingsServiceAccessor(logger, mPacConfigClientSettingsUri));
            // Loads the configuration eagerly; unlike Refresh, the outcome is not checked, so this
            // wrapper is kept even if loading failed.
            rvtCloudSettingsWrapper.GetRevitConfiguration();
        }

        /// <summary>
        /// Service names passed with the region to pick the endpoint.
        /// </summary>
        internal static readonly string ModelServiceName = "model";
        internal static readonly string GatewayServiceName = "gateway";
        internal static readonly string S3BucketRegionKey = "Region";

        /// <summary>
        /// Get the model service endpoint based on the given GeoRegion.
        /// </summary>
        /// <param name="geoRegion">The GeoRegion.</param>
        /// <returns>The model service endpoint.</returns>
        public EndpointElement GetModelServiceEndpoint(string geoRegion)
        {
            // The getters dereference the wrapper, so Init must be called before any of them.
            return rvtCloudSettingsWrapper.GetServiceEndpoint(geoRegion, ModelServiceName);
        }

        /// <summary>
        /// Get the gateway service endpoint based on the given GeoRegion.
        /// </summary>
        /// <param name="geoRegion">The GeoRegion.</param>
        /// <returns>The gateway service endpoint.</returns>
        public EndpointElement GetGatewayServiceEndpoint(string geoRegion)
        {
            return rvtCloudSettingsWrapper.GetServiceEndpoint(geoRegion, GatewayServiceName);
        }

        public string GetDataStorageProviderName(string geoRegion)
        {
            return rvtCloudSettingsWrapper.GetDataStorageProviderName(geoRegion);
        }

        /// <summary>
        /// Get configuration.
        /// </summary>
        /// <returns>The RevitConfigurationElement.</returns>
        public RevitConfiguration GetConfiguration()
        {
            return rvtCloudSettingsWrapper.GetRevitConfiguration();
        }


        /// <summary>
        /// Get pubnub origin.
        /// </summary>
        /// <returns>The Pubnub origin.</returns>
        public string GetPubnubOrigin()
        {
            return rvtCloudSettingsWrapper.GetPubNubOrigin();
        }

        private static object refreshSyncRoot = new Object();

        /// <summary>
        /// Refreshes the RVT Config Settings so that they make use of the proper
        /// configuration file accessor ( File or Service ) and mitigate the risk
        /// of deadlock or sluggish File I/O.
        /// </summary>
        public void Refresh()
        {
            // Serializes concurrent refreshes so two reloads cannot both dispose and replace the
            // same wrapper.
            lock (refreshSyncRoot)
            {
                // This local shadows the field, so the field is reached through this. below; the
                // new wrapper stays local until its configuration has loaded.
                RevitCloudClientSettingsWrapper rvtCloudSettingsWrapper;

                // Same accessor choice as Init, using the Uri that Init stored, so Refresh relies
                // on Init having run.
                rvtCloudSettingsWrapper = (null == mPacConfigClientSettingsUri) ?
                    new RevitCloudClientSettingsWrapper(RevitCloudClientSettingsWrapper.
                    CreateRevitConfigSettingsFileAccessor(logger))
                    : new RevitCloudClientSettingsWrapper(RevitCloudClientSettingsWrapper.
                    CreateRevitConfigSettingsServiceAccessor(logger, mPacConfigClientSettingsUri));

                rvtCloudSettingsWrapper.GetRevitConfiguration();

                // Switch over only when the reload obtained a configuration; on failure the new
                // wrapper is disposed and the current settings stay in use.
                if (rvtCloudSettingsWrapper.AcquiredRevitConfiguration())
                {
                    if (null != this.rvtCloudSettingsWrapper)
                    {
                        this.rvtCloudSettingsWrapper.Dispose();
                    }

                    // The field is volatile, so other threads see the replacement only after its
                    // configuration has been loaded.
                    this.rvtCloudSettingsWrapper = rvtCloudSettingsWrapper;
                }
                else
                {
                    rvtCloudSettingsWrapper.Dispose();
                }
            }
        }

        #region IDisposable Support

        private bool disposedValue = false;

        /// <summary>
        /// Standard .NET Dispose Pattern.
        /// </summary>
        /// <param name="disposing">Helper flag</param>
        protected virtual void Dispose(bool disposing)
        {
            // Makes repeated Dispose calls dispose the wrapper only once.
            if (!disposedValue)
            {
                if (disposing)
                {
                    rvtCloudSettingsWrapper?.Dispose();
                }

                disposedValue = true;
            }
        }

        /// <summary>
        /// Standard .NET Dispose Pattern.
        /// </summary>
        public void Dispose()
        {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
