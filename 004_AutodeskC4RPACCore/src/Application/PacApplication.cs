/*
 * Sets up the PAC services in the execution context's Unity container when the application is
 * initialized. Initialize first prepares notifications. It registers a signer and null credentials
 * as named instances, builds a gateway endpoint for each region from the configuration's geomaps,
 * registers a client application with those endpoints, and maps the Pubnub proxy, the notification
 * client and a shared statistics aggregator. It then maps the on-demand and polling strategies
 * with their fetchers, the active models provider and three named model activity event sources.
 * The type mappings create nothing at this point; instances are built when they are resolved.
 */
using System.Collections.Generic;
using Autodesk.Dorvanex;
using Autodesk.C4R.Client;
using Microsoft.Practices.Unity;
using Autodesk.C4R.PAC.Core.Polling;
using Autodesk.C4R.PAC.Core.Polling.EventSources;
using Autodesk.C4R.PAC.Core.Polling.EventSources.AdjustableIntervalEventSource;
using Autodesk.C4R.PAC.Core.Polling.EventSources.PubnubEventSource;
using Autodesk.Dorvanex.Net;
using Autodesk.Dorvanex.Diagnostics;
using System;


namespace Autodesk.C4R.PAC.Core.Application
{
    public class PacApplication : IApplication
    {
        /// <summary>
        /// Registration names that tell the two IPacStrategy mappings apart; Extensions passes them
        /// to Resolve to pick a strategy.
        /// </summary>
        public const string OndemandStrategyName = "Ondemand";
        public const string PollingStrategyName = "Polling";
        /// <summary>
        /// Container keys under which the signer and credentials instances are registered below.
        /// </summary>
        public const string GatewaySigner = "GatewaySigner";
        public const string GatewayCredentials = "GatewayCredentials";


        public void Initialize(IExecutionContext context, IDictionary<string, object> properties)
        {
            InitializePubnubNotificationClient(context);
            RegisterStrategiesAndFetchers(context);
            RegisterActiveModelsProvider(context);
            RegisterModelActivityEventSources(context);
        }

        private void InitializePubnubNotificationClient(IExecutionContext context)
        {
            IPacConfigClient pacConfigClient = PacConfigClient.Instance;
            // The default region's gateway endpoint, which is later passed to the client
            // application as its single endpoint.
            Dorvanex.Configuration.EndpointElement endpoint = pacConfigClient.GetGatewayServiceEndpoint(PacUtils.DefaultRegion);

            Dictionary<string, Dorvanex.Configuration.EndpointElement> multiRegionEndpoints = new Dictionary<string, Dorvanex.Configuration.EndpointElement>();

            System.Collections.Generic.ICollection<Revit.Config.Client.Geomap> geomaps = pacConfigClient.GetConfiguration().Rcm.Geomap;

            IWebServiceCredentials credentials = new NullCredentials();
            IWebServiceRequestSigner oAuthSigner = new Polling.EventSources.PubnubEventSource.SSOSigner();

            context.Container.RegisterInstance(GatewaySigner, oAuthSigner);
            context.Container.RegisterInstance(GatewayCredentials, credentials);

            foreach (var geomap in geomaps)
            {
                Dorvanex.Configuration.EndpointElement geomapEndpoint = pacConfigClient.GetGatewayServiceEndpoint(geomap.Name);

                // Only Host and Scheme are copied into a new element, so other settings of the
                // configured endpoint do not reach the map.
                Dorvanex.Configuration.EndpointElement geomapEndpointConfig = new Dorvanex.Configuration.EndpointElement()
                {
                    Host = geomapEndpoint.Host,
                    Scheme = geomapEndpoint.Scheme
                };

                // The first geomap with a given name wins and later duplicates are skipped,
                // because Dictionary.Add throws on a repeated key.
                if (!multiRegionEndpoints.ContainsKey(geomap.Name))
                {
                    multiRegionEndpoints.Add(geomap.Name, geomapEndpointConfig);
                }
            }
            
            // Each null-conditional step falls back to an empty string, for example when there is
            // no entry assembly, which makes the tenant "PAC-".
            var assemblyVersion = System.Reflection.Assembly.GetEntryAssembly()?.GetName()?.Version?.ToString() ?? string.Empty;

            Dictionary<string, object> properties = new Dictionary<string, object>()
            {
                {BaseFacet.ConsumerSource, "PAC" },
                {BaseFacet.ContextTenant, $"PAC-{assemblyVersion}" },
                {C4RClientApplication.EndpointProperty, endpoint },
                {C4RClientApplication.MultiRegionEndpointsProperty, multiRegionEndpoints },

            };
            ApplicationServices.Instance.RegisterApplication<C4RClientApplication>(properties);

            context.Container.RegisterType<IPubnubProxy, PubnubProxy>();

            context.Container.RegisterType<IPubnubNotificationClient, PubnubNotificationClient>();

            // With ContainerControlledLifetimeManager every resolution shares one aggregator, so
            // statistics build up across consumers.
            context.Container.RegisterType<IPollingStatisticsAggregator, PollingStatisticsAggregator>(new ContainerControlledLifetimeManager());
        }

        private void RegisterStrategiesAndFetchers(IExecutionContext context)
        {
            context.Container.RegisterType<IOndemandFetcher, OndemandFetcher>();
            // Transient lifetime gives each CreateOndemandStrategy call a fresh strategy for its
            // own fetcher overrides.
            context.Container.RegisterType<IPacStrategy, OndemandStrategy>(
                OndemandStrategyName,
                new TransientLifetimeManager());
            context.Container.RegisterType<IPollingFetcher, PollingFetcher>();
            // The polling strategy is a container singleton, so every CreatePollingStrategy call
            // returns the same instance.
            context.Container.RegisterType<IPacStrategy, PollingStrategy>(
                PollingStrategyName,
                new ContainerControlledLifetimeManager());
        }

        private void RegisterActiveModelsProvider(IExecutionContext context)
        {
            context.Container.RegisterType<IActiveModelsProvider, ActiveModelsProvider>();
        }

        private void RegisterModelActivityEventSources(IExecutionContext context)
        {
            // The names "default", "pubnub" and "statistic" select which event source
            // implementation a named resolve returns.
            context.Container.RegisterType<IModelActivityEventSource, DefaultModelActivityEventSource>("default");
            context.Container.RegisterType<IModelActivityEventSource, PubnubModelActivityEventSource>("pubnub");
            context.Container.RegisterType<IModelActivityEventSource, AdjustableIntervalModelActivityEventSource>("statistic");
        }
    }
}
