/*
 * Client action for an unsecured health probe: it uses HttpHealthBinding, sets Secure to false,
 * and rewrites whatever address the base class resolves so that it uses the plain http scheme.
 */
using System;
using System.ServiceModel;

using Autodesk.Dorvanex.Configuration;
using Autodesk.Revit.RS.Common.ClientServer.Proxy.Bindings;

namespace Autodesk.Revit.RS.Common.ClientServer.Proxy.Actions
{
    #region HttpHealth Action

    public class HttpHealthAction : BaseClientAction
    {
        #region Construction

        private HttpHealthAction(EndpointElement endpoint)
        {
            ActionName = "HttpHealthAction";
            ClientBinding = HttpHealthBinding.Binding;
            Secure = false;
            ActionEndpoint = endpoint;
        }

        public override System.ServiceModel.EndpointAddress GetEndpointAddress(string relativeAddress)
        {
            EndpointAddress baseAddress = base.GetEndpointAddress(relativeAddress);
            // UriBuilder keeps host, path and query from the base address; only the scheme is
            // swapped, so an https address from configuration still goes out over http.
            UriBuilder builder = new UriBuilder(baseAddress.Uri);
            builder.Scheme = "http";
            return new EndpointAddress(builder.Uri);
        }

        public static IClientAction GetAction(EndpointElement endpoint)
        {
            return new HttpHealthAction(endpoint);
        }
        #endregion

    }

    #endregion
}
