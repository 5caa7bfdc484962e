using Autodesk.Dorvanex;
using Autodesk.Extensions;
using Microsoft.Practices.Unity;

namespace Autodesk.C4R.PAC.Core.Application
{
    /// <summary>
    /// Extension helpers that build strategies and the notification proxy from the container, so
    /// callers never construct them directly and always get the dependencies wired by
    /// PacApplication.
    /// </summary>
    public static class Extensions
    {
        /// <summary>
        /// Creates a polling strategy from the dependency container using unity's IoC container.
        /// </summary>
        /// <param name="context"></param>
        /// <returns>An instance of <see cref="IPacStrategy">polling strategy</see> with no associated activities.</returns>
        public static IPacStrategy CreatePollingStrategy(this IExecutionContext context)
        {
            // The polling strategy is registered with a container-controlled lifetime, so every
            // call returns the same shared instance rather than a new one.
            return context.Container.Resolve<IPacStrategy>(PacApplication.PollingStrategyName);
        }

        /// <summary>
        /// Creates an ondemand strategy from the dependency container using unity's IoC container.
        /// </summary>
        /// <param name="context"></param>
        /// <returns>An instance of <see cref="IPacStrategy">ondemand strategy</see> with no associated activities.</returns>
        public static IPacStrategy CreateOndemandStrategy(this IExecutionContext context, string projectGuid, string modelGuid, string majorVersion, string minorVersion, string episodeGuid, string clientModelGuid, string readOption, string region, Maybe<string> versionUrn)
        {
            // Each override name must match a constructor parameter name of the concrete fetcher;
            // a renamed parameter would stop that value from being injected.
            var ondemandFetcher = context.Container.Resolve<IOndemandFetcher>( new ParameterOverrides
            {
                {"projectGuid", projectGuid},
                {"modelGuid", modelGuid},
                {"majorVersion", majorVersion},
                {"minorVersion", minorVersion},
                {"episodeGuid", episodeGuid},
                {"clientModelGuid", clientModelGuid},
                {"readOption", readOption},
                {"region", region},
                {"versionUrn", versionUrn}
            });
            // The fetcher is resolved first and handed in by parameter name, so each on-demand
            // strategy is bound to its own model and version; the transient registration gives a
            // new strategy per call.
            return context.Container.Resolve<IPacStrategy>(PacApplication.OndemandStrategyName,
                    new ParameterOverride("ondemandFetcher", ondemandFetcher));
        }

        /// <summary>
        /// Create the Pubnub proxy client using unity's IoC container
        /// </summary>
        /// <param name="context"></param>
        /// <returns>An instance of <see cref="Pubnub">proxy client</see> with no associated activities.</returns>
        public static Polling.EventSources.PubnubEventSource.IPubnubProxy CreatePubnubProxyClient(this IExecutionContext context, PubnubApi.PNConfiguration pNConfig)
        {
            // The configuration is injected through the "pubnubConfig" constructor parameter, so
            // that parameter name must stay in step with the proxy's constructor.
            return context.Container.Resolve<Polling.EventSources.PubnubEventSource.IPubnubProxy>(
                new ParameterOverride("pubnubConfig", pNConfig));
        }
    }
}
