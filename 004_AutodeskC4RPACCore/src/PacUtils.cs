using Autodesk.Dorvanex.Configuration;
using Autodesk.Revit.RS.Common.ClientServer.Proxy;
using Autodesk.Revit.RS.Common.ClientServer.Proxy.Actions;
using Autodesk.Revit.RS.Common.ClientServer.ServiceContract.Model;

namespace Autodesk.C4R.PAC.Core
{
    public class PacUtils
    {
        public static readonly string DefaultRegion = "US";

        // The model service is called with HTTP POST, request type 1 of the sign-in service.
        private const int SoapPostRequestType = 1;

        /// <summary>
        /// Method to get the service endpoint
        /// </summary>
        /// <param name="region">region</param>
        /// <returns>service endpoint</returns>
        public static EndpointElement GetEndpoint(string region)
        {
            return PacConfigClient.Instance.GetModelServiceEndpoint(region);
        }

        /// <summary>
        /// Method to build buffered client proxy
        /// </summary>
        /// <param name="region">region</param>
        /// <returns>buffered client proxy</returns>
        public static IClientProxy<IModelService> BuildBufferedClientProxy(string region)
        {
            var endpointElement = GetEndpoint(region);
            var action = BasicHttpBufferAction.GetAction(endpointElement);

            // The OAuth header is set on the endpoint's buffered action before the proxy is
            // requested for that same endpoint.
            PacAuth.Instance.UpdateOAuthHeader(action, SoapPostRequestType);

            return ProxyProvider.Instance.GetBufferedProxy<IModelService>(endpointElement);
        }

        /// <summary>
        /// Method to build streamed client proxy
        /// </summary>
        /// <param name="region">region</param>
        /// <returns>streamed client proxy</returns>
        public static IClientProxy<IModelService> BuildStreamedClientProxy(string region)
        {
            var endpointElement = GetEndpoint(region);
            var action = BasicHttpStreamAction.GetAction(endpointElement);

            // The OAuth header is set on the endpoint's streamed action before the proxy is
            // requested for that same endpoint.
            PacAuth.Instance.UpdateOAuthHeader(action, SoapPostRequestType);

            return ProxyProvider.Instance.GetStreamedProxy<IModelService>(endpointElement);
        }

        /// <summary>
        /// Checks if the Revit Version is earlier than 2021
        /// </summary>
        /// <param name="activityInfo">The Activity Info</param>
        /// <returns>If the Version was 2020 (or earlier)</returns>
        public static bool IsRevitVersionEarlierThan2021(ActivityInfo activityInfo)
        {
            const char contextSplitChar = '|';
            const int revit2019ContextLen = 3;
            const int revit2021ContextLen = 4;
            // A null context counts as zero fields, so each of the three listed activities then
            // reports an older client. An empty string still splits into one field. "a|b|c" gives
            // 3 fields.
            string[] context = activityInfo.ActivityContext?.Split(contextSplitChar);
            int contextLength = context?.Length ?? 0;
            // Each activity has its own minimum field count: 3 for EstablishConnection, 8 for
            // BeginSync and 4 for RequestStream. Fewer fields means an older client.
            switch (activityInfo.Activity)
            {
                case Activity.EstablishConnection:
                    if (contextLength < revit2019ContextLen)
                        return true;
                    break;

                case Activity.BeginSync:
                    const int revit2020ContextLen = 8;
                    if (contextLength < revit2020ContextLen)
                        return true;
                    break;

                case Activity.RequestStream:
                    if (contextLength < revit2021ContextLen)
                        return true;
                    break;

                // Activities other than these three are never treated as coming from an older
                // client.
                default:
                    return false;
            }
            return false;
        }
    }
}
